/*
 * Holds the shared state for a navigating character: the components found by Init, the current
 * target, the action points and one flag per action. PointActions pairs an animation name with the
 * transforms where it can be played. DisableAction and IsActions clear and query those flags. The
 * helpers below report the box overlap used as the seeing check, the distance to the target on the
 * ground plane, and whether the NavMeshAgent has arrived.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[System.Serializable]
public class PointActions
{
    /// <summary>
    /// Must match both an Animator parameter and a case in UpdateState for the action to stick.
    /// </summary>
    public string nameAnimation;
    public List<Transform> targetPosition = new List<Transform>();
}

public class AIMotor : MonoBehaviour
{
    public float speedRotation;
    public float delaySitAnim;

    [Tooltip("Max Distance to detect the Player with FOV")]
    public float maxDetectDistance = 10f;
    [Tooltip("Min Distance to noticed the Player without FOV")]
    public float minDetectDistance = 4f;

    

    protected List<PointActions> actionPoints;

    protected Animator animator;
    protected NavMeshAgent agent;
    protected Transform target;
    protected float fovAngle;

    protected Collider colliderTarget;
    protected BoxCollider centerStartPoint;
    protected Transform centerEndPoint;

    /// <summary>
    /// Only bit 9 is set, so CheckBox considers colliders on layer 9 alone.
    /// </summary>
    private LayerMask mask = (1 << 9);

    protected bool isPlants;
    protected bool isDog;
    protected bool isKitchenKnife;
    protected bool isCleaningRoom;
    protected bool isKitchenCup;
    protected bool isSport;
    protected bool isPhone;
    protected bool isPhoneStanding;
    protected bool isJournal;
    protected bool isCasino;
    protected bool isInteract;
    protected bool isDialog;

    /// <summary>
    /// Counts isDialog and isPhoneStanding but not isInteract.
    /// </summary>
    public bool IsActions
    {
        get{  return isPlants || isDog || isKitchenKnife || isCleaningRoom || isKitchenCup
                || isSport || isPhone || isJournal || isCasino || isDialog || isPhoneStanding; }
    }

    /// <summary>
    /// isInteract and isDialog are left as they are, so callers manage those two separately.
    /// </summary>
    public void DisableAction()
    {
        isPlants = false;
        isDog = false;
        isKitchenKnife = false;
        isCleaningRoom = false;
        isKitchenCup = false;
        isSport = false;
        isPhone = false;
        isJournal = false;
        isCasino = false;
        isPhoneStanding = false;
    }

    public void Init()
    {
        animator = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();

        // Setting parent to null makes this a root object and keeps its world position.
        transform.parent = null;

        // Both named children must exist, and CenterStartPoint must carry a BoxCollider; otherwise
        // this line throws.
        centerStartPoint = transform.Find("CenterStartPoint").GetComponent<BoxCollider>();
        centerEndPoint = transform.Find("CenterEndPoint");
    }

    //calc FOV Angle
    public bool OnFovAngle()
    {

        Quaternion rotTarget = Quaternion.LookRotation(target.position - transform.position, Vector3.up);
        Vector3 euler = rotTarget.eulerAngles - transform.eulerAngles;

        fovAngle = euler.normalized.y;
        return true;
    }

    public bool CanSeeTarget()
    {
        // A missing target returns false even if the box overlaps something.
        if (target == null) return false;

        // The box uses the child's position and rotation, with half the collider size as its
        // extents.
        if (Physics.CheckBox(centerStartPoint.transform.position, centerStartPoint.size / 2, centerStartPoint.transform.rotation , mask))
        {
            return true;
        }

        return false;
    }

    public float TargetDistance
    {
        get
        {
            if (target != null)
            {
                // Heights are dropped, so (0,0,0) to (3,5,4) gives 5.
                return Vector3.Distance(new Vector3(transform.position.x, 0, transform.position.z), new Vector3(target.position.x, 0, target.transform.position.z));
            }
            return Mathf.Infinity;
        }
    }
    //return true if Agent is close to the target position
    public bool AgentDone()
    {
        // A disabled agent counts as done, which sends ControlLocomotion to its idle branch.
        if (!agent.enabled)
        {
            return true;
        }

        // While a path is still being computed, remainingDistance is not yet valid, so arrival
        // waits for it.
        return !agent.pathPending && AgentStopping();
    }
    //return true if Agent wants to stop
    public bool AgentStopping()
    {

        if (!agent.enabled || !agent.isOnNavMesh)
        {
            return true;
        }

        return agent.remainingDistance <= agent.stoppingDistance;
    }
}
