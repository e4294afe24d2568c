/*
 * Drives the character's Animator from the action flags it inherits from AIMotor. AIController
 * calls UpdateAnimator once per frame. That call copies each flag into the Animator bool of the
 * same name and then feeds the walking speed. UpdateState is how an action starts: it sets both
 * the Animator bool and the matching flag, so the next per-frame copy keeps the bool on.
 * IsAnimationPlay lets the movement code wait while the stand-up state plays.
 */
using UnityEngine;

public class AIAnimator : AIMotor
{
    void Start()
    {

    }

    void Update()
    {
    }

    public void UpdateAnimator(float speedAI, float directionAI)
    {
        // With no Animator or a disabled one, nothing is written, including the Speed value.
        if (animator == null || !animator.enabled) return;

        // This runs before the copies below, so while isInteract is set the flags are cleared
        // first and every action bool is then written as false in the same frame.
        InteractAnimation();
        PhoneAnimation();
        JournalAnimation();
        DialogAnimation();
        PlantsAnimation();
        DogAnimation();
        KitchenKnifeAnimation();
        CleaningRoomAnimation();
        KitchenCupAnimation();
        SportAnimation();
        CasinoAnimation();

        LocomotionAnimation(speedAI, directionAI);
    }

    /// <summary>
    /// Each action also sets its flag; otherwise the Update call on the next frame
    /// would reset these bools to false.
    /// </summary>
    protected void UpdateState(string nameAnimation)
    {
        animator.SetBool(nameAnimation, true);

        // Names not listed here, such as "Dialog", only set the Animator bool, and the next
        // UpdateAnimator overwrites it with the current flag.
        switch (nameAnimation)
        {
            case "Journal": isJournal = true; break;
            case "Phone": isPhone = true; break;
            case "Plants": isPlants = true; break;
            case "Dog": isDog = true; break;
            case "KitchenKnife": isKitchenKnife = true; break;
            case "CleaningRoom": isCleaningRoom = true; break;
            case "KitchenCup": isKitchenCup = true; break;
            case "Sport": isSport = true; break;
            case "Casino": isCasino = true; break;
        }
    }

    protected bool IsAnimationPlay()
    {
        // Checks base layer 0 only; Move in AIController halts the agent while this returns true.
        return animator.GetCurrentAnimatorStateInfo(0).IsName("StandUp");
    }

    void InteractAnimation()
    {
        if(isInteract)
        {
            DisableAction();
        }
    }

    void LocomotionAnimation(float speedAI, float directionAI)
    {
        // The 0.1 second damp time eases Speed toward the new value over several frames instead of
        // jumping to it.
        animator.SetFloat("Speed", speedAI, 0.1f, Time.deltaTime);
    }

    void PlantsAnimation()
    {
        animator.SetBool("Plants", isPlants);
    }

    void DogAnimation()
    {
        animator.SetBool("Dog", isDog);
    }


    void KitchenKnifeAnimation()
    {
        animator.SetBool("KitchenKnife", isKitchenKnife);
    }

    void CleaningRoomAnimation()
    {
        animator.SetBool("CleaningRoom", isCleaningRoom);
    }

    void KitchenCupAnimation()
    {
        animator.SetBool("KitchenCup", isKitchenCup);
    }

    void SportAnimation()
    {
        animator.SetBool("Sport", isSport);
    }

    void PhoneAnimation()
    {
        animator.SetBool("Phone", isPhone);
    }

    protected void SetPhoneAnimation()
    {
        // A trigger fires once and resets itself, so no flag is needed to keep it set.
        animator.SetTrigger("PhoneStanding");
    }

    void JournalAnimation()
    {
        animator.SetBool("Journal", isJournal);
    }

    void CasinoAnimation()
    {
        animator.SetBool("Casino", isCasino);
    }

    void DialogAnimation()
    {
        animator.SetBool("Dialog", isDialog);
    }
}
