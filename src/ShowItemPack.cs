/*
 * Bundles a queue of ShowItemEntry values with an optional message id and payload; each
 * constructor starts a new queue and enqueues entries in the order given.
 */
using System.Collections.Generic;

public class ShowItemPack
{
    public Queue<ShowItemEntry> items;
    public int MSG;
    public object data;

    public ShowItemPack()
    {
        items = new Queue<ShowItemEntry>();
    }

    /// <summary>
    /// Adds one entry per id in list order; an empty list gives an empty queue, and duplicate ids
    /// give duplicate entries.
    /// </summary>
    public ShowItemPack(ShowItemEntry.ShowItemType type, List<string> itemIds, int MSG = 0, object data = null)
    {
        items = new Queue<ShowItemEntry>();

        foreach (string itemId in itemIds)
        {
            items.Enqueue(new ShowItemEntry(type, itemId));
        }

        this.MSG = MSG;
        this.data = data;
    }

    public ShowItemPack(ShowItemEntry.ShowItemType type, string itemId, int MSG = 0, object data = null)
    {
        items = new Queue<ShowItemEntry>();
        items.Enqueue(new ShowItemEntry(type, itemId));
        this.MSG = MSG;
        this.data = data;
    }

    /// <summary>
    /// Holds a single count-based entry, so its itemId stays null.
    /// </summary>
    public ShowItemPack(ShowItemEntry.ShowItemType type, int count, int MSG = 0, object data = null)
    {
        items = new Queue<ShowItemEntry>();
        items.Enqueue(new ShowItemEntry(type, count));
        this.MSG = MSG;
        this.data = data;
    }
}
