/// <summary>
/// A player's request for an item, which friends can fulfil. An open request has a requestID;
/// dateCreation and dateCooldownReady are epoch seconds.
/// </summary>
public class ItemRequest
{
    public string requestID;
    public string itemID;
    public string playerID;
    public string helperID;
    public int level;
    public bool isRewarded;
    public bool isClaimed;
    public long dateCreation;
    public long timeLeft;
    public long dateCooldownReady;
}
