/*
 * Drives Spine boost effects by hiding and showing each skeleton through its local scale, with one
 * for visible and zero for hidden, rather than by activating objects. Each public effect method
 * starts a coroutine that sets scales, starts Spine tracks, waits and then hides again. Dynamite,
 * hammer and smoke run on fixed delays. Rage and jackhammer hold their looping phase until the
 * matching boost cooldown in MainRoot's unboxing model turns positive. StopAllAnimations ends
 * every running effect coroutine and hides all pieces, and Start calls it so the effects begin
 * hidden.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class BoostVfxManager : MonoBehaviour
{
    public SkeletonAnimation dynamiteGroundSpot;
    public SkeletonAnimation dynamiteWaveLight;
    public SkeletonAnimation hammerWaveLight;
    public SkeletonAnimation jackHammerGroundWave;
    public SkeletonAnimation rageGroundCrackStart;
    public SkeletonAnimation rageGroundCrackEnd;
    public SkeletonAnimation rageGround;
    public GameObject rageGroundCrackStatic;
    public SkeletonGraphic dynamiteExplosion;
    public SkeletonGraphic hammer;
    public SkeletonGraphic jackHammer;
    public SkeletonGraphic ragePulsing;
    public SkeletonGraphic rageFist;
    public SkeletonGraphic randomSmoke;

    /// <summary>
    /// Assigned in Start; an effect coroutine started before Start would scale with the default
    /// zero vector and so stay hidden.
    /// </summary>
    private Vector3 vectorOne;
    private Vector3 vectorZero;

    private void Start()
    {
        vectorOne = Vector3.one;
        vectorZero = Vector3.zero;

        // Emptying and then clearing track 0 leaves the explosion graphic with no animation until
        // DynamiteCoroutine sets one.
        dynamiteExplosion.AnimationState.SetEmptyAnimation(0, 0);
        dynamiteExplosion.AnimationState.ClearTrack(0);
        StopAllAnimations();
    }

    /// <summary>
    /// Effects are not queued: calling again while one runs starts a second coroutine on the same
    /// skeletons, and the first coroutine's timed hide steps still apply to them.
    /// </summary>
    public void DynamiteEffect()
    {
        StartCoroutine(DynamiteCoroutine());
    }

    public void HammerEffect()
    {
        StartCoroutine(HammerCoroutine());
    }

    public void JackHammerEffect()
    {
        StartCoroutine(JackHammerCoroutine());
    }

    public void RageEffect()
    {
        StartCoroutine(RageCoroutine());
    }

    public void RandomSmoke()
    {
        StartCoroutine(RandomSmokeCoroutine());
    }

    IEnumerator DynamiteCoroutine()
    {
        // Timeline: the wave light is hidden at 0.5 s and the ground spot and explosion at 1.0 s.
        // The explosion track is then emptied and cleared, as in Start, so the next run starts
        // from a reset graphic.
        dynamiteGroundSpot.transform.localScale = 0.8f * vectorOne;
        dynamiteExplosion.transform.localScale = vectorOne;
        dynamiteGroundSpot.AnimationState.SetAnimation(0, "anim_boostDynamite_groundSpot", false);
        dynamiteExplosion.AnimationState.SetAnimation(0, "anim_boostDynamite_explosion", false);
        dynamiteWaveLight.transform.localScale = vectorOne;
        dynamiteWaveLight.AnimationState.SetAnimation(0, "anim_boostDynamite_waveLight", false);
        yield return new WaitForSeconds(0.5f);
        dynamiteWaveLight.transform.localScale = vectorZero;
        yield return new WaitForSeconds(0.5f);
        dynamiteGroundSpot.transform.localScale = vectorZero;
        dynamiteExplosion.transform.localScale = vectorZero;
        dynamiteExplosion.AnimationState.SetEmptyAnimation(0, 0);
        dynamiteExplosion.AnimationState.ClearTrack(0);
    }

    IEnumerator RageCoroutine()
    {
        rageFist.transform.localScale = vectorOne;
        ragePulsing.transform.localScale = vectorOne;
        rageGroundCrackStart.transform.localScale = vectorOne;
        rageFist.AnimationState.SetAnimation(0, "anim_boostRage_fist", false);
        ragePulsing.AnimationState.SetAnimation(0, "begin", false);
        rageGroundCrackStart.AnimationState.SetAnimation(0, "anim_boostRage_groundCrack", false);
        // After the 1.5 s intro, the fist and the start crack are hidden, and the static crack,
        // looping ground and looping pulse take over.
        yield return new WaitForSeconds(1.5f);
        rageFist.transform.localScale = vectorZero;
        rageGroundCrackStart.transform.localScale = vectorZero;
        rageGroundCrackStatic.transform.localScale = vectorOne;
        rageGround.transform.localScale = vectorOne;
        rageGround.AnimationState.SetAnimation(0, "anim_boostRage_ground", true);
        ragePulsing.AnimationState.SetAnimation(0, "pulsing", true);
        // WaitWhile checks every frame and holds while the rage cooldown is zero or below, so the
        // loop ends on the first frame the cooldown is positive. The key must exist in
        // boostsCooldowns, or the dictionary indexer throws.
        yield return new WaitWhile(() => MainRoot.Instance.unboxingModel.boostsCooldowns["rage"].Value <= 0);
        rageGroundCrackStatic.transform.localScale = vectorZero;
        rageGround.transform.localScale = vectorZero;
        ragePulsing.AnimationState.SetAnimation(0, "end", false);
        rageGroundCrackEnd.transform.localScale = vectorOne;
        rageGroundCrackEnd.AnimationState.SetAnimation(0, "anim_boostRage_groundCrack_end", false);
        // The 0.7 s wait lets the end pulse and end crack play before they are hidden.
        yield return new WaitForSeconds(0.7f);
        ragePulsing.transform.localScale = vectorZero;
        rageGroundCrackEnd.transform.localScale = vectorZero;
    }

    IEnumerator HammerCoroutine()
    {
        hammer.transform.localScale = vectorOne;
        hammerWaveLight.transform.localScale = vectorOne;
        hammer.AnimationState.SetAnimation(0, "anim_boostHammer", false);
        hammerWaveLight.AnimationState.SetAnimation(0, "anim_boostHammer_waveLight", false);
        // The wave light is hidden at 1 s and the hammer at 1.6 s in total.
        yield return new WaitForSeconds(1f);
        hammerWaveLight.transform.localScale = vectorZero;
        yield return new WaitForSeconds(0.6f);
        hammer.transform.localScale = vectorZero;
    }

    IEnumerator JackHammerCoroutine()
    {
        jackHammerGroundWave.transform.localScale = vectorOne;
        jackHammer.transform.localScale = vectorOne;
        jackHammerGroundWave.AnimationState.SetAnimation(0, "anim_boostJackHammer_groundWave", true);
        jackHammer.AnimationState.SetAnimation(0, "anim_boostJackHammer", true);
        // Same rule as rage: both looping animations run until the jackhammer cooldown becomes
        // positive.
        yield return new WaitWhile(() => MainRoot.Instance.unboxingModel.boostsCooldowns["jackhammer"].Value <= 0);
        jackHammerGroundWave.transform.localScale = vectorZero;
        // Clearing the track stops the looping hammer animation. The ground wave keeps its looping
        // track and is only scaled to zero.
        jackHammer.AnimationState.ClearTrack(0);
        jackHammer.transform.localScale = vectorZero;
    }

    IEnumerator RandomSmokeCoroutine()
    {
        randomSmoke.transform.localScale = vectorOne;
        randomSmoke.AnimationState.SetAnimation(0, "anim_randomSmoke", false);
        yield return new WaitForSeconds(0.4f);
        randomSmoke.AnimationState.SetEmptyAnimation(0, 0);
        randomSmoke.AnimationState.ClearTrack(0);
        randomSmoke.transform.localScale = vectorZero;
    }

    public void StopAllAnimations()
    {
        // Stopping the coroutines first keeps any pending show or hide step from running after
        // everything is hidden. Spine tracks are not touched here; they are only scaled to zero.
        StopAllCoroutines();
        dynamiteGroundSpot.transform.localScale = vectorZero;
        dynamiteWaveLight.transform.localScale = vectorZero;
        hammerWaveLight.transform.localScale = vectorZero;
        jackHammerGroundWave.transform.localScale = vectorZero;
        rageGroundCrackStart.transform.localScale = vectorZero;
        rageGroundCrackEnd.transform.localScale = vectorZero;
        rageGround.transform.localScale = vectorZero;
        rageGroundCrackStatic.transform.localScale = vectorZero;
        dynamiteExplosion.transform.localScale = vectorZero;
        hammer.transform.localScale = vectorZero;
        jackHammer.transform.localScale = vectorZero;
        ragePulsing.transform.localScale = vectorZero;
        rageFist.transform.localScale = vectorZero;
        randomSmoke.transform.localScale = vectorZero;
    }
}
