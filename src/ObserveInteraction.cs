/*
 * On Interact, publishes the room observe-interaction message through the default UniRx broker,
 * with this prop as sender.
 */
using Lean.Common;
using Lean.Touch;
using UniRx;
using UnityEngine;

public class ObserveInteraction : PropBehaviour
{
    public override void Interact()
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_ROOM_OBSERVE_INTERACT));
    }
}
