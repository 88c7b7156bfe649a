/*
 * Keeps objects in insertion order behind Java-style accessors, and pairs a command's caption,
 * action id and parameter with the listener that receives them.
 */
using System.Collections.Generic;

public class MyVector
{
    private readonly List<object> elements = new List<object>();

    public void addElement(object o) { elements.Add(o); }
    /// <summary>
    /// Indexes the list directly, so an index below zero or at size() or beyond throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public object elementAt(int index) { return elements[index]; }
    public int size() { return elements.Count; }
}

public interface IActionListener
{
    void perform(int idAction, object p);
}

/// <summary>A captioned action: performing it hands the id and parameter to its listener.</summary>
public class Command
{
    public string caption;
    public IActionListener actionListener;
    public int idAction;
    public object p;
    public int x, y;

    public Command(string caption, IActionListener actionListener, int action, object p)
    {
        this.caption = caption;
        this.actionListener = actionListener;
        idAction = action;
        this.p = p;
    }

    public void performAction()
    {
        // A command without a listener does nothing instead of throwing.
        if (actionListener != null) actionListener.perform(idAction, p);
    }
}
