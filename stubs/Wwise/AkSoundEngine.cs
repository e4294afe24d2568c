// Stand-in for the Wwise sound engine: events are accepted and nothing plays.
public static class AkSoundEngine
{
    public static uint PostEvent(string eventName, UnityEngine.GameObject gameObject)
    {
        return 0;
    }
}
