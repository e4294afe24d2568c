/*
 * On Interact, publishes the room dance-interaction message on the default UniRx broker, with this
 * prop as sender.
 */
using Lean.Common;
using Lean.Touch;
using UniRx;
using UnityEngine;

public class DanceInteraction : PropBehaviour
{
    public override void Interact()
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_ROOM_DANCE_INTERACT));
    }
}
