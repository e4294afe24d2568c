/*
 * On Interact, publishes the weapons-interaction message with this prop's GameObject as data and
 * hides the object. While enabled it listens for finger taps and for the player-move message,
 * which shows it again.
 */
using Lean.Common;
using Lean.Touch;
using System;
using UniRx;
using UnityEngine;

public class WeaponInteration : PropBehaviour
{
    public override void Interact()
    {
        MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_ROOM_WEAPONS_INTERACT, gameObject));
        gameObject.SetActive(false);
    }

    protected override void OnEnable()
    {
        ServiceShareData.OnFingerTap += OnTap;


        // AddTo ties this subscription to destruction, not disabling, so it still fires after
        // Interact hides the object.
        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == (int)ServiceShareData.MSG_PLAYER_MOVE)
            .Subscribe(_ =>
            {
                gameObject.SetActive(true);

            })
            .AddTo(this);
    }

    protected override void OnDisable()
    {
        ServiceShareData.OnFingerTap -= OnTap;
    }
}
