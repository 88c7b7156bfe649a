using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemTemplate
{
    public short id;
    /// <summary>Types 0–9 are worn: the body has a slot for each.</summary>
    public sbyte type;
    public short iconID;
    public long strRequire;
    public string name, description;

    /// <summary>
    /// Reads a template file from Assets/Resources: one template a line, tab-separated id, type,
    /// icon, power required, name and description. Lines starting with '#' are skipped.
    /// </summary>
    public static List<ItemTemplate> load(string resource)
    {
        List<ItemTemplate> templates = new List<ItemTemplate>();
        foreach (string[] f in ReadTable(resource))
            templates.Add(new ItemTemplate { id = short.Parse(f[0]), type = sbyte.Parse(f[1]), iconID = short.Parse(f[2]), strRequire = long.Parse(f[3]), name = f[4], description = f[5] });
        return templates;
    }

    internal static IEnumerable<string[]> ReadTable(string resource)
    {
        TextAsset asset = Resources.Load<TextAsset>(resource);
        if (asset == null) throw new InvalidOperationException("Missing data file: " + resource);
        foreach (string line in System.Text.Encoding.UTF8.GetString(asset.bytes).Split('\n'))
        {
            string row = line.TrimEnd('\r');
            if (row.Length > 0 && row[0] != '#') yield return row.Split('\t');
        }
    }
}

public class ItemOptionTemplate
{
    public int id;
    /// <summary>The option's text; '#' stands for its value.</summary>
    public string name;

    /// <summary>Reads an option file (tab-separated id and name) into an array indexed by id.</summary>
    public static ItemOptionTemplate[] load(string resource)
    {
        List<ItemOptionTemplate> read = new List<ItemOptionTemplate>();
        int size = 0;
        foreach (string[] f in ItemTemplate.ReadTable(resource))
        {
            ItemOptionTemplate option = new ItemOptionTemplate { id = int.Parse(f[0]), name = f[1] };
            read.Add(option); size = Math.Max(size, option.id + 1);
        }
        ItemOptionTemplate[] table = new ItemOptionTemplate[size];
        foreach (ItemOptionTemplate option in read) table[option.id] = option;
        return table;
    }
}

public class ItemOption
{
    /// <summary>
    /// The option table of the game whose frame is running. Each game sets it before it handles
    /// its messages, so an option built while reading takes its own game's template.
    /// </summary>
    public static ItemOptionTemplate[] optionTemplates;

    public ItemOptionTemplate optionTemplate;
    public int param;

    public ItemOption(int id, int param)
    {
        // An unknown id leaves optionTemplate null; the panels skip such options.
        if (optionTemplates != null && id >= 0 && id < optionTemplates.Length) optionTemplate = optionTemplates[id];
        this.param = param;
    }

    public string getOptionString() { return NinjaUtil.Replace(optionTemplate.name, "#", param.ToString()); }
}

public class Item
{
    public ItemTemplate template;
    public int quantity;
    public ItemOption[] itemOption;
    public MyVector options;
    public int saleCoinLock;
    public sbyte sys;

    public bool isTypeBody() { return template != null && template.type >= 0 && template.type < 10; }

    /// <summary>
    /// A count, then each slot: template id (-1 empty), quantity and options (id, value). A slot
    /// whose template the game does not know stays empty.
    /// </summary>
    public static Item[] readItems(myReader r, Func<short, ItemTemplate> templates)
    {
        Item[] items = new Item[r.readUnsignedByte()];
        for (int i = 0; i < items.Length; i++)
        {
            short id = r.readShort();
            if (id < 0) continue;
            int quantity = r.readInt();
            ItemOption[] options = new ItemOption[r.readUnsignedByte()];
            for (int o = 0; o < options.Length; o++) options[o] = new ItemOption(r.readUnsignedByte(), r.readInt());
            ItemTemplate template = templates(id);
            if (template != null) items[i] = new Item { template = template, quantity = quantity, itemOption = options };
        }
        return items;
    }
}
