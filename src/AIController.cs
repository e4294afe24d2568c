/*
 * Makes a character wander between action points and play the animation tied to each point.
 * OnEnable starts a repeating 20-second timer. Once the "Girlfriend" tutorial entry is true, each
 * tick reloads the points and restarts the Move coroutine. Move walks the NavMeshAgent to a random
 * point with rising speed, hands the transform over from the agent, starts the action and turns to
 * match the point. Each frame, Update feeds the animator. Dialogue messages freeze all actions and
 * turn the character to face the Player until the main-room message arrives.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UniRx;
using DG.Tweening;
using System;

public class AIController : AIAnimator
{
    /// <summary>
    /// Holds the timer subscription. OnDisable clears it so that re-enabling the object does not
    /// leave two timers running.
    /// </summary>
    CompositeDisposable setUpTargetDisposable = new CompositeDisposable();
    // Read by RewardHolder, which stops the walk when a girl's holder is clicked.
    internal Coroutine moveCoroutine;
    
    void Start ()
    {
        Init();

        // AddTo(this) ends both subscriptions when this GameObject is destroyed.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_ROOM_DIALOGUE).Subscribe(msg =>
        {
            SetDialog();
        }).AddTo(this);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_ROOM_MAIN).Subscribe(msg =>
        {
            EndDialog();
        }).AddTo(this);
    }
	
	void Update ()
    {
        ControlLocomotion();

        // Clearing the flags every frame keeps any action from resuming for as long as the
        // dialogue lasts.
        if (isDialog)
        {
            DisableAction();
        }
	}

    void OnEnable()
    {
        SetUpTarget();
    }

    void OnDisable()
    {
        setUpTargetDisposable.Clear();
    }

    void EndDialog()
    {
        isDialog = false;
    }

    void SetDialog()
    {
        isDialog = true;
        DisableAction();

        // An object named "Player" must exist in the scene when the dialogue message arrives.
        LookAtYAxis(transform.position, GameObject.Find("Player").transform.position);
    }

    void LookAtYAxis(Vector3 thisPos, Vector3 targetPos)
    {
        Vector3 vectorToPosition = targetPos - thisPos;

        // Zeroing y limits the turn to yaw, so the character never tilts up or down toward the
        // Player.
        vectorToPosition.y = 0;

        Quaternion rotationToPosition = Quaternion.LookRotation(vectorToPosition);
        transform.DORotate(rotationToPosition.eulerAngles, 0.5f).SetEase(Ease.Linear);
    }

    void AddActionPoints()
    {
        PointsActionsAnimations.RemoveListActions();
        // The last assignment makes actionPoints refer to the same list object as
        // PointsActionsAnimations.pointActionsAI.
        actionPoints = new System.Collections.Generic.List<PointActions>();
        actionPoints.Clear();
        actionPoints = PointsActionsAnimations.pointActionsAI;
    }

    void ControlLocomotion()
    {
        // The walking branch runs only while the agent has not arrived and no interaction or
        // dialogue is active.
        if (!AgentDone() && (!isInteract && !isDialog))
        {
            var lookAtRotationOnlyY = 0f;
            var targetLocation = agent.steeringTarget - transform.position;//vektoriu skirtumas
            // The part of the desired velocity along facing. For example, velocity (3,0,4) with
            // forward (0,0,1) gives speed 4.
            var speedAI = Vector3.Project(agent.desiredVelocity, transform.forward).magnitude;
            // Negated y of the cross product, giving the side of the target. For example, forward
            // (0,0,1) and target direction (1,0,0) give 1, so positive means the target is to the
            // right.
            var directionAI = targetLocation.normalized.x * transform.forward.z - targetLocation.normalized.z * transform.forward.x;
            
            // The start value is 0 on every frame, so this is directionAI times deltaTime*3; at 60
            // fps that is 0.05 of it.
            lookAtRotationOnlyY = Mathf.Lerp(lookAtRotationOnlyY, directionAI, Time.deltaTime * 3);

            UpdateAnimator(speedAI, lookAtRotationOnlyY);
        }
        else
        {
            // On arrival, or during an interaction or dialogue, the agent speed is zeroed and the
            // animator is driven to idle.
            agent.speed = 0f;
            UpdateAnimator(0f, 0f);
            StopCoroutine(Move());
        }
    }

    void SetUpTarget()
    {
        // The first tick comes after 20 seconds and then one every 20 seconds. Each tick restarts
        // Move, even when a walk is still under way.
        Observable.Timer(System.TimeSpan.FromSeconds(20))
            .RepeatSafe()
            .Subscribe(_ =>
            {
                if (MainRoot.Instance.mainModel.tutorialProgress["Girlfriend"])
                {
                    AddActionPoints();
                    // Stopping the previous walk first keeps two coroutines from steering the same
                    // agent.
                    if (moveCoroutine != null)
                    {
                        StopCoroutine(moveCoroutine);
                    }
                    moveCoroutine = StartCoroutine(Move());
                }
            })
            .AddTo(setUpTargetDisposable);
    }

    IEnumerator Idle()
    {
        yield return null;
    }

    public IEnumerator Move()
    {
        DisableAction();

        // Range(0, 2) on ints returns 0 or 1, so there is an even chance of the standing phone
        // trigger.
        isPhoneStanding = Convert.ToBoolean(UnityEngine.Random.Range(0, 2));

        if(isPhoneStanding)
        {
            SetPhoneAnimation();
        }

        if (!isInteract && !isDialog && actionPoints.Count > 0)
        {
            agent.updateRotation = true;
            agent.updatePosition = true;

            int action = UnityEngine.Random.Range(0, actionPoints.Count);
            int randomPoint = UnityEngine.Random.Range(0, actionPoints[action].targetPosition.Count);

            // With an empty point list, Range(0, 0) returns 0 and this check skips the walk.
            if (actionPoints.Count > 0 && actionPoints[action].targetPosition.Count > 0)
            {
                target = actionPoints[action].targetPosition[randomPoint];
                float speed = 0f;

                RewardTransformation reward = null;


                if (target != null && target.parent != null && target.parent.GetComponent<RewardTransformation>() != null)
                {
                    reward = target.parent.GetComponent<RewardTransformation>();
                }
                    
                // The loop continues while the flat distance exceeds 0.2 and no interaction or
                // dialogue has started. An attached reward must also not be in its transformation.
                while (TargetDistance > 0.2f && (!isInteract && !isDialog && ((reward != null && !reward.isActiveTransformation) || reward == null)))
                {
                    // Yielding first makes every step run on a later frame.
                    yield return null;

                    // Speed rises by 0.1 per frame and stops near 4.0, about 40 frames from rest.
                    // The destination is reassigned every frame, so a moving target is followed.
                    if (!IsAnimationPlay() && target != null && !CanSeeTarget())
                    {
                        if (speed <= 3.9f)
                        {
                            speed += 0.1f;
                        }

                        agent.destination = target.position;
                        agent.speed = speed;
                    }
                    else
                    {
                        // While stand-up plays or the box check finds something, the agent holds
                        // still and any action is dropped.
                        DisableAction();
                        agent.speed = 0f;
                    }
                }

                if (reward != null && !reward.isActiveTransformation && target != null || reward == null && target != null)
                {
                    
                    // Turning off agent updates lets the action animation and the rotation tween
                    // drive the transform without the agent pulling it back.
                    agent.updateRotation = false;
                    agent.updatePosition = false;

                    SetAction(action);

                    if (reward == null)
                    {
                        transform.DORotate(target.eulerAngles, speedRotation).SetEase(Ease.Linear);
                    }
                    else
                    {
                        // When a reward is present, the turn waits delaySitAnim seconds.
                        transform.DORotate(target.eulerAngles, speedRotation).SetEase(Ease.Linear).SetDelay((delaySitAnim));
                    }
                }
            }
        }
    }

    void SetAction(int action)
    {

        // The action is started only when the agent is enabled and on the NavMesh.
        if (agent.enabled && agent.isOnNavMesh)
        {
            string nameAnimation = actionPoints[action].nameAnimation;

            UpdateState(nameAnimation);
        }
    }
}
