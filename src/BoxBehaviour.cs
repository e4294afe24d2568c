/*
 * Forwards box clicks and box opening to the box Animator, a sound event and click particles. The
 * animator's health parameter is the box's remaining health as a whole percentage of the total in
 * ModelUnboxing.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class BoxBehaviour : MonoBehaviour
{
    public Box box;
        
    [HideInInspector]
    public SkinnedMeshRenderer boxSkinnedMesh;
    public Animator boxAnimator;

    [SerializeField]
    ParticleSystem[] particleClick;

    public void OnClick(ModelUnboxing model)
    {
        if(boxAnimator == null)
        {
            return;
        }

        boxAnimator.SetTrigger("click");
        TakeDamage(model);
        PlayParticleClick();
    }

    public void TakeDamage(ModelUnboxing model)
    {
        // Example: 37.4 health out of 100 gives 37.4, which rounds to 37. Callers must ensure
        // boxAnimator is set; OnClick checks this before calling.
        boxAnimator.SetInteger("health", Mathf.RoundToInt((model.boxHealth.Value / model.boxHealthTotal) * 100));   
    }

    public void OnOpen()
    {        
        AkSoundEngine.PostEvent("ItemCelebration", gameObject);
        // The open trigger fires 10 update frames after the sound. AddTo(this) disposes the timer
        // if this object is destroyed first, and the null check covers an animator that is gone by
        // then.
        Observable.TimerFrame(10, FrameCountType.Update).Subscribe(_ =>
        {
            if(boxAnimator != null)
            {    
                boxAnimator.SetTrigger("open");            
            }
        }).AddTo(this);
    }

    public void PlayParticleClick()
    {        
        if(particleClick != null && particleClick.Length > 0)
        {
            for(int i = 0; i < particleClick.Length; i ++)
            {
                // Only stopped systems are started, so clicks during a burst leave it running.
                if(!particleClick[i].isPlaying)
                {
                    particleClick[i].Play();
                }
            }
        }

    }
}
