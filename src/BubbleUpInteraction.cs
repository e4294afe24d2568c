/*
 * Prop behaviour whose Interact override takes no action when called.
 */
using Lean.Touch;
using UniRx;
using UnityEngine;

public class BubbleUpInteraction : PropBehaviour
{
    public override void Interact()
    {
    }
}
