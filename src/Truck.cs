/*
 * Drives a truck's Animator through three parameters: an "open" bool, an "idle" bool and a "move"
 * trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class Truck : MonoBehaviour
{
    [Header("Animation Controller : ")]
    public Animator animator;

    public Transform pourOutPlace;
    public bool isOpening;
    private List<Transform> boxes;
    private Animation anim;

    public void Open(bool value)
    {
        animator.SetBool("open", value);
    }
    public void Move()
    {
        // Move clears isOpening before firing the trigger; Open does not change this flag.
        isOpening = false;
        animator.SetTrigger("move");
    }
    public void SetIdle(bool isIdle)
    {
        animator.SetBool("idle", isIdle);
    }
}
