/*
 * Makes a prop tappable: a tap outside the GUI that lands on this object's name while the room is
 * idle publishes 1019 with its front position.
 */
using Lean.Touch;

using UnityEngine;
using UniRx;

public class PropBehaviour : MonoBehaviour
{
    public Transform front;

    protected virtual void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so only enabled props react to taps.
        ServiceShareData.OnFingerTap += OnTap;
    }

    protected virtual void OnDisable()
    {
        ServiceShareData.OnFingerTap -= OnTap;
    }

    protected void OnTap(LeanFinger finger)
    {
        if (finger.IsOverGui) return;

        if (ServiceShareData.gameObjectNameUnderFinger != name) return;

        if (ServiceShareData.roomState != RoomState.nothing) return;

        MessageBroker.Default.Publish(MessageBase.Create(this, 1019, front.position));
    }

    public virtual void Interact() {}
}
