using UniRx;

/// <summary>
/// The girlfriend in the room: a prop the player walks up to and talks with. Reaching her starts
/// the dialogue (1020), with her as the sender so the player turns to her front.
/// </summary>
public class BabeBehaviour : PropBehaviour
{
    public override void Interact()
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_DIALOGUE));
    }
}
