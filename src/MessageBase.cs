using UnityEngine;

/// <summary>
/// What views, presenters and services publish on MessageBroker.Default: receivers filter by id
/// (the numbers in ServiceShareData's MSG_TYPES), sender is the behaviour that published it, and
/// data carries the payload, if any.
/// </summary>
public class MessageBase
{
    public MonoBehaviour sender;
    public int id;
    public object data;

    public static MessageBase Create(MonoBehaviour sender, int id, object data = null)
    {
        return new MessageBase { sender = sender, id = id, data = data };
    }
}
