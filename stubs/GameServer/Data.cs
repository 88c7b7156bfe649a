// Stand-in for the games' server: the shape of its plain data file, data.json.
using System.Collections.Generic;

namespace GameServer
{
    public class OptionData { public int id, param; }

    public class ItemData
    {
        public short id;
        public int quantity;
        public List<OptionData> options = new List<OptionData>();
    }

    /// <summary>slot is the body slot the item is worn in, -1 when it is not worn.</summary>
    public class ItemInfo { public string name; public int slot = -1; }

    public class CharacterData
    {
        public string name, clan = "";
        public long power, xu, hp, hpFull, mp, mpFull, damage, defence;
        public int luong, luongKhoa, critical, dodge;
        public bool havePet;
        public ItemData[] body, bag, box;
    }

    public class TabData { public int id; public string name, info = ""; }

    public class RowData
    {
        public int tab, need, current;
        public bool received;
        public string name, info = "";
        public List<ItemData> rewards = new List<ItemData>();
    }

    public class NewsData { public string title, content; }

    public class MilestoneData { public int need; public bool received; public ItemData reward; }

    public class WheelData
    {
        public short keyId, avatar;
        public int points;
        public List<ItemData> slots;
        public List<MilestoneData> milestones;
    }

    public class RuleData { public int category, option, param; public short id; }

    public class CollectionData { public bool active; public List<RuleData> catalog; public List<List<short>> stored; }

    public class TierData { public int level, item, amount, option, param; }

    public class GemData { public int id, level; public List<TierData> tiers; }

    public class GemsData { public bool active; public List<GemData> gems; }

    public class PredictionData
    {
        public bool enabled, rolling, result;
        public long seconds, largeTotal, smallTotal, goldLargeTotal, goldSmallTotal, silverOwnLarge, silverOwnSmall, goldOwnLarge, goldOwnSmall;
        public int round, largePlayers, smallPlayers, stake, silverRate, goldRate, goldLargePlayers, goldSmallPlayers, pendingRewards;
        public int[] dice;
        public List<int> history;
        public List<string> chat;
        public string notice;
    }

    public class DetailData { public int index, saleCoinLock; public sbyte sys; public List<OptionData> options; }

    public class WorldData
    {
        public Dictionary<short, ItemInfo> items;
        public CharacterData character;
        public List<TabData> benefitTabs;
        public List<RowData> benefitRows;
        public List<NewsData> news;
        public WheelData wheel;
        public CollectionData collection;
        public GemsData gems;
        public PredictionData prediction;
        public ItemData[] viewedBody;
        public DetailData viewedDetail;
    }
}
