using UnityEngine;
using UniRx;

/// <summary>
/// A plain tap button (close, info, bet, lines): a tap released over it clicks while it is
/// interactable.
/// </summary>
public class DefaultButtonView : ButtonView
{
    public ReactiveProperty<bool> isInteractable = new ReactiveProperty<bool>(true);

    void OnMouseUpAsButton()
    {
        if (isInteractable.Value)
        {
            Click();
        }
    }
}
