// Stand-in for the Wwise sound engine: events and states are accepted and nothing plays; each
// event posted is written to the log with UnityEngine.Debug.Log.
public static class AkSoundEngine
{
    public static uint PostEvent(string eventName, UnityEngine.GameObject gameObject)
    {
        UnityEngine.Debug.Log("Wwise: event " + eventName);
        return 0;
    }

    public static void SetState(string stateGroup, string state)
    {
    }
}
