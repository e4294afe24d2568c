// Stand-in for the Wwise sound engine: events and states are accepted and nothing plays.
public static class AkSoundEngine
{
    public static uint PostEvent(string eventName, UnityEngine.GameObject gameObject)
    {
        return 0;
    }

    public static void SetState(string stateGroup, string state)
    {
    }
}
