using UnityEngine;
using UniRx;

/// <summary>
/// A button of the slot machine cabinet: a 3D object with a BoxCollider, tapped through the
/// engine's mouse messages. A click sets isClicked true and at once back to false, so each click
/// reaches the subscribers that wait for true.
/// </summary>
public class ButtonView : MonoBehaviour
{
    public ReactiveProperty<bool> isClicked = new ReactiveProperty<bool>(false);

    protected void Click()
    {
        isClicked.Value = true;
        isClicked.Value = false;
    }
}
