/// <summary>
/// A Facebook friend's game data as read by ServiceGameSparks.GetFriendFB.
/// </summary>
public class Friend
{
    public MainModel model;
}
