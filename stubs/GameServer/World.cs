// Stand-in for the games' server: one game's state, read from data.json, and the replies to
// each request, in the formats that the client reads. The state changes only where a reply must
// show that a request took effect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
    public class World
    {
        const short SilverCoin = 1567, GoldBar = 457, SpareKey = 1778;
        readonly WorldData d;
        readonly bool viewer;
        readonly DateTime roundStart = DateTime.UtcNow;
        readonly Random random = new Random();
        readonly HashSet<int> wagered = new HashSet<int>();

        /// <summary>viewer: the game shows another player's character (Game2) when a player arrives.</summary>
        public World(string dataFile, bool viewer)
        {
            d = JsonSerializer.Deserialize<WorldData>(File.ReadAllText(dataFile), new JsonSerializerOptions { IncludeFields = true });
            this.viewer = viewer;
        }

        public WorldData Data { get { return d; } }

        static Message Reply(sbyte command, Action<myWriter> write)
        {
            Message m = new Message(command);
            write(m.writer());
            return new Message(command, m.getData());
        }

        string Name(short id) { return d.items.TryGetValue(id, out ItemInfo info) ? info.name : "Item " + id; }
        Message Info(string text) { return Reply(Cmd.SERVER_MESSAGE, w => w.writeUTF(text)); }

        static void WriteOptions(myWriter w, ItemData item)
        {
            w.writeByte(item.options.Count);
            foreach (OptionData o in item.options) { w.writeByte(o.id); w.writeInt(o.param); }
        }

        static void WriteItems(myWriter w, ItemData[] items)
        {
            w.writeByte(items.Length);
            foreach (ItemData item in items)
            {
                w.writeShort(item == null ? -1 : item.id);
                if (item == null) continue;
                w.writeInt(item.quantity);
                WriteOptions(w, item);
            }
        }

        /// <summary>Id, quantity, info, content and options, as rewards and wheel slots are written.</summary>
        void WriteReward(myWriter w, ItemData item, string info)
        {
            w.writeShort(item.id); w.writeInt(item.quantity); w.writeUTF(info); w.writeUTF(Name(item.id));
            WriteOptions(w, item);
        }

        public List<Message> Welcome()
        {
            List<Message> replies = new List<Message> { MyChar() };
            if (!viewer) return replies;
            replies.Add(Reply(Cmd.VIEW_INFO, w => WriteItems(w, d.viewedBody)));
            replies.Add(Reply(Cmd.ITEM_PLAYER, w =>
            {
                w.writeByte(d.viewedDetail.index); w.writeInt(d.viewedDetail.saleCoinLock); w.writeByte(d.viewedDetail.sys);
                foreach (OptionData o in d.viewedDetail.options) { w.writeByte(o.id); w.writeShort(o.param); }
            }));
            return replies;
        }

        Message MyChar()
        {
            CharacterData c = d.character;
            return Reply(Cmd.ME_CHAR, w =>
            {
                w.writeUTF(c.name); w.writeLong(c.power); w.writeLong(c.xu); w.writeInt(c.luong); w.writeInt(c.luongKhoa);
                w.writeBoolean(c.havePet); w.writeUTF(c.clan);
                foreach (long v in new[] { c.hp, c.hpFull, c.mp, c.mpFull, c.damage, c.defence }) w.writeLong(v);
                w.writeInt(c.critical); w.writeInt(c.dodge);
                WriteItems(w, c.body); WriteItems(w, c.bag); WriteItems(w, c.box);
            });
        }

        int Count(short id) { return d.character.bag.Where(i => i != null && i.id == id).Sum(i => i.quantity); }
        int FreeSlots() { return d.character.bag.Count(i => i == null); }

        /// <summary>Stacks on an item of the same id with no options, else takes an empty slot; false when the bag is full.</summary>
        bool Give(ItemData item)
        {
            ItemData[] bag = d.character.bag;
            ItemData stack = item.options.Count == 0 ? bag.FirstOrDefault(i => i != null && i.id == item.id && i.options.Count == 0) : null;
            if (stack != null) { stack.quantity += item.quantity; return true; }
            int free = Array.IndexOf(bag, null);
            if (free < 0) return false;
            bag[free] = new ItemData { id = item.id, quantity = item.quantity, options = item.options.ToList() };
            return true;
        }

        /// <summary>Takes count of the id from the bag's stacks, first stack first.</summary>
        void Take(short id, int count)
        {
            ItemData[] bag = d.character.bag;
            for (int i = 0; i < bag.Length && count > 0; i++)
            {
                if (bag[i] == null || bag[i].id != id) continue;
                int taken = Math.Min(count, bag[i].quantity);
                bag[i].quantity -= taken; count -= taken;
                if (bag[i].quantity == 0) bag[i] = null;
            }
        }

        /// <summary>How many empty slots these rewards need beyond the stacks they join.</summary>
        int SlotsNeeded(IEnumerable<ItemData> items)
        {
            // As Give stacks: an item with options takes a slot of its own, others one slot per new id.
            return items.Count(i => i.options.Count > 0) + items.Where(i => i.options.Count == 0 && Count(i.id) == 0).Select(i => i.id).Distinct().Count();
        }

        public List<Message> Handle(Message request)
        {
            lock (this)
            {
                myReader r = request.reader();
                switch (request.command)
                {
                    case Cmd.GET_ITEM: return GetItem(r.readByte(), r.readByte());
                    case Cmd.USE_ITEM: return UseItem(r.readByte(), r.readByte(), r.readByte());
                    case Cmd.BENEFIT: return new List<Message> { Benefits() };
                    case Cmd.NEWS: return new List<Message> { News() };
                    case Cmd.BENEFIT_CLAIM: return ClaimBenefit(r.readInt());
                    case Cmd.SPIN_OPEN: return new List<Message> { WheelSlots(), WheelPoints(Cmd.SPIN_OPEN) };
                    case Cmd.SPIN: return r.readByte() == 1 ? Spin(r.readInt()) : ClaimMilestone(r.readInt());
                    case Cmd.GEM: return Gem(r.readByte(), r.readByte());
                    case Cmd.COLLECTION: return Collection(r);
                    case Cmd.PREDICTION: return Prediction(r.readByte());
                }
                return new List<Message>();
            }
        }

        List<Message> GetItem(sbyte type, sbyte index)
        {
            CharacterData c = d.character;
            ItemData[] from = type == 0 ? c.box : type == 5 ? c.body : c.bag;
            if (index < 0 || index >= from.Length || from[index] == null) return new List<Message> { Info("Không có vật phẩm ở ô này"), MyChar() };
            ItemData item = from[index];
            string text;
            if (type == 4)
            {
                int slot = d.items.TryGetValue(item.id, out ItemInfo info) ? info.slot : -1;
                if (slot < 0 || slot >= c.body.Length) return new List<Message> { Info("Không thể mặc " + Name(item.id)) };
                from[index] = c.body[slot]; c.body[slot] = item; text = "Đã mặc " + Name(item.id);
            }
            else if (type == 6)
            {
                if (!c.havePet) return new List<Message> { Info("Bạn chưa có đệ tử") };
                from[index] = null; text = "Đã cho đệ tử " + Name(item.id);
            }
            else
            {
                ItemData[] to = type == 1 ? c.box : c.bag;
                int free = Array.IndexOf(to, null);
                if (free < 0) return new List<Message> { Info(type == 1 ? "Rương đồ đã đầy" : "Hành trang đã đầy") };
                to[free] = item; from[index] = null;
                text = (type == 0 ? "Đã lấy ra " : type == 1 ? "Đã cất vào rương " : "Đã tháo ") + Name(item.id);
            }
            return new List<Message> { MyChar(), Info(text) };
        }

        List<Message> UseItem(sbyte type, sbyte where, sbyte index)
        {
            ItemData[] bag = d.character.bag;
            if (where != 1 || index < 0 || index >= bag.Length || bag[index] == null) return new List<Message> { Info("Không có vật phẩm ở ô này") };
            ItemData item = bag[index];
            if (type == 1) bag[index] = null;
            else if (--item.quantity == 0) bag[index] = null;
            return new List<Message> { MyChar(), Info((type == 1 ? "Đã vứt " : "Đã sử dụng ") + Name(item.id)) };
        }

        Message Benefits()
        {
            return Reply(Cmd.BENEFIT, w =>
            {
                w.writeByte(1); w.writeByte(d.benefitTabs.Count);
                foreach (TabData tab in d.benefitTabs)
                {
                    w.writeUTF(tab.name); w.writeInt(0); w.writeInt(tab.id); w.writeUTF(tab.info); w.writeInt(0); w.writeUTF("");
                    // Every tab carries the whole row list, so a row's place is its claim index; the client
                    // keeps the rows whose tab id is this tab's.
                    w.writeByte(d.benefitRows.Count);
                    foreach (RowData row in d.benefitRows)
                    {
                        w.writeInt(row.received ? 1 : 0); w.writeInt(row.tab); w.writeInt(0); w.writeInt(0);
                        w.writeUTF(row.name); w.writeInt(row.need); w.writeByte(0); w.writeInt(row.current);
                        w.writeInt(row.rewards.Count);
                        foreach (ItemData reward in row.rewards) WriteReward(w, reward, row.info);
                    }
                }
            });
        }

        List<Message> ClaimBenefit(int index)
        {
            if (index < 0 || index >= d.benefitRows.Count) return new List<Message> { Info("Mốc Phúc lợi không tồn tại") };
            RowData row = d.benefitRows[index];
            if (row.received) return new List<Message> { Info("Bạn đã nhận mốc này rồi") };
            if (row.current < row.need) return new List<Message> { Info("Chưa đủ điều kiện nhận " + row.name) };
            int needed = SlotsNeeded(row.rewards);
            if (FreeSlots() < needed) return new List<Message> { Info("Hành trang cần ít nhất " + needed + " ô trống") };
            foreach (ItemData reward in row.rewards) Give(reward);
            row.received = true;
            return new List<Message> { Benefits(), MyChar(), Info("Nhận thành công " + row.name) };
        }

        Message News()
        {
            return Reply(Cmd.NEWS, w =>
            {
                w.writeByte(1); w.writeByte(d.news.Count);
                for (int i = 0; i < d.news.Count; i++) { w.writeInt(i); w.writeUTF(d.news[i].title); w.writeUTF(d.news[i].content); }
            });
        }

        Message WheelSlots()
        {
            return Reply(Cmd.SPIN_OPEN, w =>
            {
                w.writeByte(0); w.writeByte(0); w.writeShort(d.wheel.keyId); w.writeShort(0); w.writeByte(d.wheel.slots.Count);
                foreach (ItemData slot in d.wheel.slots) { w.writeByte(0); WriteReward(w, slot, ""); }
            });
        }

        Message WheelPoints(sbyte command)
        {
            return Reply(command, w =>
            {
                w.writeByte(1); w.writeInt(d.wheel.points); w.writeByte(d.wheel.milestones.Count);
                foreach (MilestoneData m in d.wheel.milestones)
                {
                    w.writeInt(m.received ? 1 : 0); w.writeShort(m.reward.id); w.writeInt(m.reward.quantity);
                    w.writeUTF("Mốc " + m.need + " điểm"); w.writeUTF(Name(m.reward.id)); w.writeInt(0); w.writeInt(m.need);
                    WriteOptions(w, m.reward);
                }
            });
        }

        /// <summary>Takes the wheel's keys (else spare keys), rolls each turn and gives what the slots hold.</summary>
        List<Message> Spin(int count)
        {
            if (count != 1 && count != 10 && count != 100) return new List<Message> { Info("Số lượt quay không hợp lệ") };
            short key = Count(d.wheel.keyId) >= count ? d.wheel.keyId : SpareKey;
            if (Count(key) < count) return new List<Message> { Info("Bạn cần " + count + " chìa để quay. Hiện có " + Count(d.wheel.keyId) + " chìa") };
            int[] times = new int[d.wheel.slots.Count];
            for (int i = 0; i < count; i++) times[random.Next(times.Length)]++;
            List<ItemData> won = d.wheel.slots.Where((slot, i) => times[i] > 0).ToList();
            int needed = Math.Max(1, SlotsNeeded(won));
            if (FreeSlots() < needed) return new List<Message> { Info("Hành trang cần ít nhất " + needed + " ô trống") };
            Take(key, count);
            string text = "Nhận được:";
            for (int i = 0; i < times.Length; i++)
            {
                if (times[i] == 0) continue;
                ItemData slot = d.wheel.slots[i];
                Give(new ItemData { id = slot.id, quantity = slot.quantity * times[i], options = slot.options });
                text += " x" + slot.quantity * times[i] + " " + Name(slot.id) + ",";
            }
            d.wheel.points += count;
            // The bag goes first, so the result's notice counts the keys that are left.
            return new List<Message>
            {
                MyChar(), Reply(Cmd.SPIN, w => { w.writeByte(2); w.writeByte(times.Length); foreach (int t in times) w.writeInt(t); }),
                WheelPoints(Cmd.SPIN), Reply(Cmd.BIG_MESSAGE, w => { w.writeShort(d.wheel.avatar); w.writeUTF(text.TrimEnd(',')); })
            };
        }

        List<Message> ClaimMilestone(int index)
        {
            if (index < 0 || index >= d.wheel.milestones.Count) return new List<Message> { Info("Mốc thưởng không tồn tại") };
            MilestoneData m = d.wheel.milestones[index];
            if (m.received) return new List<Message> { Info("Bạn đã nhận mốc này rồi") };
            if (d.wheel.points < m.need) return new List<Message> { Info("Chưa đủ " + m.need + " điểm") };
            if (FreeSlots() < SlotsNeeded(new[] { m.reward })) return new List<Message> { Info("Hành trang cần ít nhất 1 ô trống") };
            Give(m.reward);
            m.received = true;
            return new List<Message> { WheelPoints(Cmd.SPIN), MyChar(), Info("Đã nhận quà mốc " + m.need + " điểm") };
        }

        Message GemState()
        {
            return Reply(Cmd.GEM, w =>
            {
                w.writeByte(1); w.writeBoolean(d.gems.active); w.writeByte(d.gems.gems.Count);
                foreach (GemData gem in d.gems.gems) { w.writeInt(gem.id); w.writeInt(gem.level); }
            });
        }

        List<Message> Gem(sbyte action, sbyte value)
        {
            if (action == 0)
                return new List<Message> { Reply(Cmd.GEM, w =>
                {
                    w.writeByte(0); w.writeByte(0); w.writeByte(d.gems.gems.Count);
                    foreach (GemData gem in d.gems.gems)
                    {
                        w.writeInt(gem.id); w.writeByte(gem.tiers.Count);
                        foreach (TierData t in gem.tiers) { w.writeInt(t.level); w.writeInt(t.item); w.writeInt(t.amount); w.writeInt(t.option); w.writeInt(t.param); }
                    }
                }) };
            if (action == 2) d.gems.active = value != 0;
            if (action != 3) return new List<Message> { GemState() };
            if (value < 0 || value >= d.gems.gems.Count) return new List<Message> { Info("Ngọc không tồn tại") };
            GemData chosen = d.gems.gems[value];
            TierData next = chosen.tiers.FirstOrDefault(t => t.level == chosen.level + 1);
            if (next == null) return new List<Message> { Info("Ngọc đã đạt cấp tối đa") };
            if (Count((short)next.item) < next.amount) return new List<Message> { Info("Cần " + next.amount + " " + Name((short)next.item) + " để nâng cấp") };
            Take((short)next.item, next.amount);
            chosen.level = next.level;
            return new List<Message> { GemState(), MyChar(), Info("Nâng cấp thành công: cấp " + (chosen.level + 1)) };
        }

        Message Catalog()
        {
            return Reply(Cmd.COLLECTION, w =>
            {
                w.writeByte(0); w.writeByte(0); w.writeBoolean(d.collection.active); w.writeInt(d.collection.catalog.Count);
                for (int i = 0; i < 5; i++) w.writeInt(0);
                foreach (RuleData rule in d.collection.catalog) { w.writeInt(0); w.writeByte(rule.category); w.writeShort(rule.id); w.writeByte(rule.option); w.writeInt(rule.param); }
            });
        }

        Message Stored(int category)
        {
            return Reply(Cmd.COLLECTION, w =>
            {
                List<short> stored = d.collection.stored[category];
                w.writeByte(category + 1); w.writeByte(stored.Count);
                foreach (short id in stored) { w.writeShort(id); w.writeInt(1); w.writeUTF(""); w.writeUTF(Name(id)); w.writeByte(0); }
            });
        }

        List<Message> Collection(myReader r)
        {
            int action = r.readByte();
            if (action == 0) return new List<Message> { Catalog() };
            if (action >= 1 && action <= 5) return new List<Message> { Stored(action - 1) };
            if (action != 6) return new List<Message>();
            int flag = r.readByte();
            if (flag == 3) { d.collection.active = r.readByte() != 0; return new List<Message> { Catalog() }; }
            int category = r.readByte();
            short id = (short)r.readInt();
            if (category < 0 || category >= 5) return new List<Message> { Info("Loại sưu tầm không tồn tại") };
            List<short> stored = d.collection.stored[category];
            if (flag == 1)
            {
                if (!stored.Contains(id)) return new List<Message> { Info("Vật phẩm chưa được gán") };
                if (!Give(new ItemData { id = id, quantity = 1 })) return new List<Message> { Info("Hành trang cần ít nhất 1 ô trống") };
                stored.Remove(id);
                return new List<Message> { Stored(category), MyChar(), Info("Đã lấy ra " + Name(id)) };
            }
            if (stored.Contains(id) || Count(id) == 0 || !d.collection.catalog.Any(rule => rule.category == category && rule.id == id))
                return new List<Message> { Info("Không thể gán " + Name(id)) };
            Take(id, 1);
            stored.Add(id);
            return new List<Message> { Stored(category), MyChar(), Info("Đã gán " + Name(id) + " vào Sổ sưu tầm") };
        }

        long SecondsLeft() { return Math.Max(0L, d.prediction.seconds - (long)(DateTime.UtcNow - roundStart).TotalSeconds); }

        Message PredictionState()
        {
            PredictionData p = d.prediction;
            return Reply(Cmd.PREDICTION, w =>
            {
                w.writeByte(0); w.writeBoolean(p.enabled); w.writeLong(SecondsLeft()); w.writeInt(p.round);
                w.writeInt(p.largePlayers); w.writeInt(p.smallPlayers); w.writeLong(p.largeTotal); w.writeLong(p.smallTotal);
                foreach (int die in p.dice) w.writeInt(die);
                w.writeBoolean(p.rolling); w.writeBoolean(p.result);
                w.writeInt(p.history.Count); foreach (int h in p.history) w.writeInt(h);
                w.writeInt(p.chat.Count); foreach (string line in p.chat) w.writeUTF(line);
                w.writeInt(p.goldLargePlayers); w.writeInt(p.goldSmallPlayers); w.writeLong(p.goldLargeTotal); w.writeLong(p.goldSmallTotal);
                w.writeInt(p.silverRate); w.writeInt(p.goldRate);
                w.writeLong(p.silverOwnLarge); w.writeLong(p.silverOwnSmall); w.writeLong(p.goldOwnLarge); w.writeLong(p.goldOwnSmall);
                w.writeInt(p.pendingRewards);
            });
        }

        /// <summary>0 the state, 3 the chat notice, 1/2 a silver wager on large/small, 4/5 a gold one.</summary>
        List<Message> Prediction(sbyte action)
        {
            PredictionData p = d.prediction;
            if (action == 3) return new List<Message> { Reply(Cmd.PREDICTION, w => { w.writeByte(4); w.writeUTF(p.notice); }) };
            if (action != 1 && action != 2 && action != 4 && action != 5) return new List<Message> { PredictionState() };
            if (!p.enabled || p.rolling || SecondsLeft() == 0) return new List<Message> { Info("Phiên đã khóa, hãy chờ phiên tiếp theo"), PredictionState() };
            bool gold = action > 3, large = action == 1 || action == 4;
            short currency = gold ? GoldBar : SilverCoin;
            if (Count(currency) < p.stake) return new List<Message> { Info("Không đủ " + p.stake + " " + Name(currency) + " để đặt") };
            Take(currency, p.stake);
            bool first = wagered.Add(action);
            if (gold && large) { p.goldLargeTotal += p.stake; p.goldOwnLarge += p.stake; if (first) p.goldLargePlayers++; }
            else if (gold) { p.goldSmallTotal += p.stake; p.goldOwnSmall += p.stake; if (first) p.goldSmallPlayers++; }
            else if (large) { p.largeTotal += p.stake; p.silverOwnLarge += p.stake; if (first) p.largePlayers++; }
            else { p.smallTotal += p.stake; p.silverOwnSmall += p.stake; if (first) p.smallPlayers++; }
            return new List<Message> { PredictionState(), MyChar(), Info("Đã đặt " + p.stake + " " + Name(currency) + " cửa " + (large ? "Lớn" : "Nhỏ")) };
        }
    }
}
