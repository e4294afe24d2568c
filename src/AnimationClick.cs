/*
 * Plays click animations on a sibling Animator by hashed state name and tracks a busy flag. Start
 * resolves this instance's basic click state from the type enum, plus the shared rage state.
 * Playing either animation clears the flag, and only an outside SetAvailability(true) raises it
 * again.
 */
using System;
using UnityEngine;

public class AnimationClick : MonoBehaviour
{
    public enum Type
    {
        CLICK_BASIC_ONE,
        CLICK_BASIC_TWO,
        CLICK_BASIC_THREE
    }

    private Animator animator;
    
    public AnimationClick.Type type;

    private int animType;
    
    private int rageType;
    
    private bool isAvailable;

    private void Start()
    {
        this.animator = base.GetComponent<Animator>();
        string text = string.Empty;
        switch (this.type)
        {
            case AnimationClick.Type.CLICK_BASIC_ONE:
                text = "ClickBasicOne";
                break;
            case AnimationClick.Type.CLICK_BASIC_TWO:
                text = "ClickBasicTwo";
                break;
            case AnimationClick.Type.CLICK_BASIC_THREE:
                text = "ClickBasicThree";
                break;
        }
        // Both hashes are computed once here, so PlayBasicClick and PlayClickRage depend on Start
        // having run first.
        this.animType = Animator.StringToHash(text);
        this.rageType = Animator.StringToHash("ClickRage");
    }

    public void PlayBasicClick()
    {
        this.isAvailable = false;
        this.animator.Play(this.animType);
    }

    public void PlayClickRage()
    {
        this.isAvailable = false;
        this.animator.Play(this.rageType);
    }

    public bool IsAvailable()
    {
        return this.isAvailable;
    }

    public void SetAvailability(bool b)
    {
        this.isAvailable = b;
    }
}
