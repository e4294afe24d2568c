/*
 * On Interact, publishes the room sitting-interaction message through the default UniRx broker,
 * with this prop as sender.
 */
using Lean.Common;
using Lean.Touch;
using UniRx;
using UnityEngine;

public class SittingInteraction : PropBehaviour
{
    public override void Interact()
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_ROOM_SITTING_INTERACT));
    }
}
