/*
 * Routes command ids from the mod menus to requests in ServerFeatureUI and FeaturePanels, and
 * switches Auto modes on and off by id. It also keeps the set of item template ids chosen for
 * automatic use, and reports each toggle and list change as an info line.
 */
using System.Collections.Generic;

namespace Game1
{
    /// <summary>The mod layer's actions: the main menu's cells, a news entry, the Auto menu's modes and the auto-item list.</summary>
    public class ModFunc : IActionListener
    {
        private static ModFunc instance;
        /// <summary>
        /// These are the Auto menu's command ids and labels. An id found neither in the switch nor
        /// here does nothing.
        /// </summary>
        private static readonly Dictionary<int, string> autoModes = new Dictionary<int, string>
        {
            { 883, "Bản đồ" }, { 45, "Luyện tập" }, { 89, "Nhặt đồ" }, { 16, "Đệ tử" }, { 32, "BOSS" }, { 53, "Khác" }
        };
        private readonly HashSet<int> autoOn = new HashSet<int>();
        private readonly HashSet<short> autoItems = new HashSet<short>();

        public static ModFunc GI()
        {
            if (instance == null) instance = new ModFunc();
            return instance;
        }

        public void perform(int idAction, object p)
        {
            switch (idAction)
            {
                case 9001: ServerFeatureUI.RequestBenefits(); return;
                case 9004: FeaturePanels.OpenInventory(); return;
                case 9010: ServerFeatureUI.RequestSpin(); return;
                case 9020: FeaturePanels.OpenAuto(); return;
                case 9021: ServerFeatureUI.RequestNews(); return;
                case 9023: FeaturePanels.RequestCollection(); return;
                case 9024: FeaturePanels.RequestGem(); return;
                case 9025: FeaturePanels.RequestPrediction(); return;
                // For a news entry, p must hold a boxed int, the entry's index.
                case 9030: ServerFeatureUI.ShowNews((int)p); return;
            }
            string mode;
            if (!autoModes.TryGetValue(idAction, out mode)) return;
            // Add returns false when the mode is already on, so a second call switches it off.
            bool on = autoOn.Add(idAction);
            if (!on) autoOn.Remove(idAction);
            GameScr.info1.addInfo("Auto " + mode + ": " + (on ? "BẬT" : "TẮT"), 0);
        }

        public bool HasAutoItem(Item item) { return item != null && item.template != null && autoItems.Contains(item.template.id); }

        /// <summary>Items that are used rather than worn can be added.</summary>
        public static bool CanAddAutoItem(Item item) { return item != null && item.template != null && !item.isTypeBody(); }

        public void AddOrRemoveAutoItem(Item item, bool add)
        {
            // Only adding is checked against CanAddAutoItem; removal works by template id alone.
            if (add && !CanAddAutoItem(item)) return;
            if (add) autoItems.Add(item.template.id); else autoItems.Remove(item.template.id);
            GameScr.info1.addInfo((add ? "Đã thêm vào Auto: " : "Đã bỏ khỏi Auto: ") + item.template.name, 0);
        }
    }
}
