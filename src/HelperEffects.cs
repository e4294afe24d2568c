/*
 * Shows the alien laser Spine effect for 0.8 s on each call, playing its animation once, and keeps
 * it inactive at all other times.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;

public class HelperEffects : MonoBehaviour
{
    [SerializeField] private SkeletonAnimation lazer;

    private void Start()
    {
        lazer.gameObject.SetActive(false);
    }

    public void EnableAlienLazer()
    {
        StartCoroutine(PlayLazer());
    }

    IEnumerator PlayLazer()
    {
        lazer.gameObject.SetActive(true);
        lazer.AnimationState.SetAnimation(0, "anim_alien_lazer", false);
        yield return new WaitForSeconds(0.8f);
        lazer.gameObject.SetActive(false);
    }
}
