/*
 * Keeps item templates in a static map keyed by id, filled at start and read when items arrive. A
 * template whose id is already present replaces the earlier one, and get returns null for an
 * unknown id.
 */
using System.Collections.Generic;

namespace Game1
{
    /// <summary>The game's item templates by id, from its data file.</summary>
    public class ItemTemplates
    {
        private static readonly Dictionary<short, ItemTemplate> templates = new Dictionary<short, ItemTemplate>();

        public static void add(ItemTemplate template) { templates[template.id] = template; }

        public static ItemTemplate get(short id)
        {
            ItemTemplate template;
            return templates.TryGetValue(id, out template) ? template : null;
        }
    }
}
