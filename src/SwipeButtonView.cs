using UnityEngine;

/// <summary>
/// The slot machine's handle: pulled down by a swipe that starts on it. A release at least
/// swipeDistance pixels below the press clicks while it is interactable.
/// </summary>
public class SwipeButtonView : ButtonView
{
    public bool isInteractable = true;

    public float swipeDistance = 100f;

    private Vector3 pressPosition;

    void OnMouseDown()
    {
        pressPosition = Input.mousePosition;
    }

    void OnMouseUp()
    {
        if (isInteractable && pressPosition.y - Input.mousePosition.y >= swipeDistance)
        {
            Click();
        }
    }
}
