/*
 * On Interact, publishes the room drink-interaction message on the default UniRx broker, sender
 * being this prop.
 */
using UniRx;
using UnityEngine;

public class DrinkInteraction : PropBehaviour
{
    public override void Interact()
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_ROOM_DRINK_INTERACT));
    }
}
