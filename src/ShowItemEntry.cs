/// <summary>
/// Describes one thing to display: its kind plus either an item id or a count; each constructor
/// sets only one of these, and neither sets message.
/// </summary>
public class ShowItemEntry
{
    public ShowItemType showItemType;
    public string itemId;
    public string message;
    public int count;

    public ShowItemEntry(ShowItemType type, string itemId)
    {
        this.itemId = itemId;
        this.showItemType = type;
    }

    public ShowItemEntry(ShowItemType type, int count)
    {
        this.showItemType = type;
        this.count = count;
    }

    public enum ShowItemType
    {
        Reward,
        Item,
        SoftCurrency,
        HardCurrency,
        Helper
    }
}
