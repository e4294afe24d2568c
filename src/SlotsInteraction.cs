/*
 * Prop behaviour whose Interact override takes no action when called.
 */
using UnityEngine;
using Lean.Common;
using Lean.Touch;
using UniRx;

public class SlotsInteraction : PropBehaviour
{ 
    public override void Interact()
    {
    }
}
