using UnityEngine;
using UniRx;

/// <summary>
/// A reel's hold button: a tap clicks while it is interactable; its light shows while the reel is
/// held (isFixed).
/// </summary>
public class HoldButtonView : ButtonView
{
    public GameObject holdLight;

    public ReactiveProperty<bool> isFixed = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> isInteractable = new ReactiveProperty<bool>(true);

    void Start()
    {
        isFixed.Subscribe(x =>
        {
            holdLight.SetActive(x);
        }).AddTo(this);
    }

    void OnMouseUpAsButton()
    {
        if (isInteractable.Value)
        {
            Click();
        }
    }
}
