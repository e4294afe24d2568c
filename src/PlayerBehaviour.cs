/*
 * Moves the player on the NavMesh in response to taps and go commands, and starts a prop's
 * interaction once the player is close enough. FingerTap and the MSG_PLAYER_COMMAND_GO
 * subscription both lead to SetTarget, which sets the agent destination, picks stopDistance and
 * restarts the Move coroutine. Each frame, Move feeds the animator's Speed and Angle from the
 * agent. When the target prop is reached, Move calls its Interact and halts the agent. Update
 * fires a StandingIdle trigger once time seconds pass without a reset; OnEnable, SetTarget and
 * every frame of Move reset that timer.
 */
using System.Collections;
using System.Collections.Generic;
using Lean.Touch;
using UniRx;
using UnityEngine;
using UnityEngine.AI;

public class PlayerBehaviour : MonoBehaviour
{
	/// <summary>
	/// Set true in Move when a prop's Interact is called.
	/// </summary>
	private bool interacting = false;

	private InteractObjectPlayer interactObjects;

	[HideInInspector] public NavMeshAgent agent;

	public static Quaternion saveRotationPlayer;
	public static Vector3 savePositionPlayer;
	
	/// <summary>
	/// Seconds without movement before StandingIdle plays; timer counts down from this value.
	/// </summary>
	[Tooltip("Time Start StandingIdle Animation in Player")]
	[SerializeField] private float time = 30;
	private float timer = 10.0f;
	
	[HideInInspector] public Animator animator;

	/// <summary>
	/// Ground-plane distance from point to frontPos at which Move starts a non-baby prop's
	/// interaction; SetTarget sets it to 1 for weapon or dance props and 0.2 for anything else.
	/// </summary>
	public float stopDistance;

	private bool moving = false;

	PropBehaviour interactObject;

	CompositeDisposable disposable;

	[SerializeField] 
	private Transform point;

	/// <summary>
	/// Ramps the agent's speed in Move. It grows by 10 per second, so Lerp(0, 2.8, factorSpeed)
	/// reaches the full 2.8 after 0.1 s; Move sets it back to 0 when it ends.
	/// </summary>
	private float factorSpeed;

	private Vector3 frontPos;

	/// <summary>
	/// Handle of the running Move, so SetTarget can stop it before starting another.
	/// </summary>
	private Coroutine moveRoutine;
	
	private void OnEnable()
	{
		interacting = false;
		moving = false;
		
		timer = time;
		
		animator = GetComponent<Animator>();
		interactObjects = GetComponent<InteractObjectPlayer>();
		agent = GetComponent<NavMeshAgent>();
		
		ServiceShareData.OnFingerTap += FingerTap;
		disposable = new CompositeDisposable();
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_PLAYER_COMMAND_GO)
			.Subscribe(a =>
			{
				// SetTarget runs first and clears interactObject, so the sender and the
				// destination are stored after it returns; Move reads them only after its first
				// yield.
				if (!InteractObjectPlayer.isInteractionObjects)
				{
					SetTarget((Vector3) a.data);
					interactObject = a.sender as PropBehaviour;
					frontPos = (Vector3) a.data;
				}
			
			})
			.AddTo(disposable);
	}

	private void OnDisable()
	{
		ServiceShareData.OnFingerTap -= FingerTap;
		disposable.Dispose();
	}

	private void Update()
	{
		timer -= Time.deltaTime;
		if (timer <= 0.0f)
		{
			// Idle is held back while the Weapon state plays or WeaponInteraction is set; the
			// timer then stays at or below zero and the check runs again every frame.
			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Weapon") && !animator.GetBool("WeaponInteraction"))
			{
				animator.SetTrigger("StandingIdle");
				animator.SetBool("Walk", false);
				timer = time;
			}
		}
	}

	/// <summary>
	/// Clears every action flag and sets Walk, so starting a walk ends any sit, drink or dress-up
	/// pose.
	/// </summary>
	public void DisableAction()
	{
		animator.SetBool("Dancing",false); 
		animator.SetBool("Drinking",false);
		animator.SetBool("Eat",false);
		animator.SetBool("Sit",false);
		animator.SetBool("DressUpTop",false);
		animator.SetBool("DressUpBottom",false);
		animator.SetBool("Walk",true);
	}
	
	IEnumerator Move()
	{
		DisableAction();
		animator.SetBool("Walk", true);
		moving = true;

		float angle = 0;
		float speed = 0;

		if (agent.speed == 0)
		{
			speed = 0;
		}
		else
		{
			speed = agent.speed;
		}
			
		// StartCoroutine runs Move up to this point at once, inside SetTarget. Waiting one frame
		// lets the go-command handler assign interactObject and frontPos before they are read
		// below.
		yield return null;

		RewardTransformation reward = null;
		BabeBehaviour baby = null;

		if (interactObject != null && interactObject.GetComponent<RewardTransformation>() != null)
		{
			reward = interactObject.GetComponent<RewardTransformation>();
		}
		
		// Compares the prop with its own BabeBehaviour component, so baby is set only when the
		// prop is that component.
		if (interactObject != null && interactObject == interactObject.GetComponent<BabeBehaviour>())
		{
			baby = interactObject.GetComponent<BabeBehaviour>();
		}

		if (baby != null)
		{
			RewardPresenter.isGirlCommunication = true;
		}
		else
		{
			RewardPresenter.isGirlCommunication = false;
		}
		
		while (moving)
		{
			timer = time;
			// && binds before ||, so walking goes on for a reward prop that is not in active
			// transformation, for no prop at all, or for a baby. Any other prop ends the walk in
			// the else branch.
			if ((reward != null && !reward.isActiveTransformation || interactObject == null) || baby != null)
			{
				if (interactObject != null)
				{
					// Non-baby props are reached within stopDistance of frontPos; babies use the
					// check below instead, within 2 units of the prop's own position.
					if (Distance(point.position, frontPos) < stopDistance && baby == null)
					{
						if (interactObject)
						{
							interacting = true;
							interactObject.Interact();

							// The prop is cleared after Interact, and the agent halts because its
							// destination becomes its current position.
							interactObject = null;
							
							agent.updatePosition = true;
							
							Vector3 targetDir = agent.steeringTarget - transform.position;
							float OurSumAngle = targetDir.normalized.x * transform.forward.z - targetDir.normalized.z * transform.forward.x;
							
							animator.SetFloat("Speed", 0);
							animator.SetFloat("Angle", 0);
							agent.destination = transform.position;
						}
						else
						{
							agent.updatePosition = true;
							agent.updateRotation = true;
							animator.SetFloat("Speed", 0);
							animator.SetFloat("Angle", 0);
							agent.destination = transform.position;
							interacting = false;
						}

						break;
					}

					if (Distance(point.position, interactObject.transform.position) < 2f && baby != null)
					{
						if (interactObject)
						{
							Debug.Log("Log");
							interacting = true;
							interactObject.Interact();

							interactObject = null;
							
							agent.updatePosition = true;
							
							Vector3 targetDir = agent.steeringTarget - transform.position;
							float OurSumAngle = targetDir.normalized.x * transform.forward.z - targetDir.normalized.z * transform.forward.x;
							
							animator.SetFloat("Speed", 0);
							animator.SetFloat("Angle", 0);
							agent.destination = transform.position;
						}
						else
						{
							agent.updatePosition = true;
							agent.updateRotation = true;
							animator.SetFloat("Speed", 0);
							animator.SetFloat("Angle", 0);
							agent.destination = transform.position;
							interacting = false;
						}

						break;
					}
				}

				factorSpeed +=  Time.deltaTime * 10;
				
				// Walking turns back on the collider that the InteractObjectPlayer handlers switch
				// off.
				GetComponent<Collider>().enabled = true;
		
				Vector3 direction = agent.steeringTarget - transform.position;
		
				float currentSpeed = Vector3.Project(agent.desiredVelocity,transform.forward).magnitude;    
				// speed eases toward half of the forward part of the agent's desired velocity, and
				// the animator gets 1.5 times speed. At a steady 2.8 forward, speed settles at 1.4
				// and the animator receives 2.1.
				speed = Mathf.Lerp(speed, currentSpeed / 2f, Time.deltaTime * 5f);
			
				// While StandUp, Dancing or Weapon plays, the agent does not rotate and its speed
				// is set to -2; otherwise speed ramps with factorSpeed.
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("StandUp") && !animator.GetCurrentAnimatorStateInfo(0).IsName("Dancing") && !animator.GetCurrentAnimatorStateInfo(0).IsName("Weapon"))
				{
					agent.speed = Mathf.Lerp(0,2.8f,factorSpeed);
					agent.updateRotation = true;
				}
				else
				{
					agent.updateRotation = false;
					agent.speed = -2f;	
				}
			
				// Animation parameters	
				var angleFactor = direction.normalized.x * transform.forward.z - direction.normalized.z * transform.forward.x;
				// angleFactor is the y part of Cross(forward, direction). With forward (0,0,1), a
				// target straight to the right, direction (1,0,0), gives 1, and one to the left
				// gives -1. angle moves toward it by deltaTime/300 per frame, about 0.00006 at 60
				// fps.
				angle = Mathf.Lerp(angle, angleFactor, Time.deltaTime / 300f);			
				animator.SetFloat("Speed", speed * 1.5f);			
				animator.SetFloat("Angle", angle);
			
				// Beyond 0.5, about 30 degrees for a level direction, the transform is also turned
				// directly.
				if (Mathf.Abs(angleFactor) > 0.5f)
				{
					transform.Rotate(0, Mathf.Lerp(angle, angleFactor, Time.deltaTime / 300f), 0.0f);	 
				}
			
				yield return null;
			}
			else
			{
				// A prop that is neither an idle reward nor a baby stops the walk at once.
				agent.updateRotation = false;
				agent.speed = -2f; 
				animator.SetFloat("Speed", 0);
				break;
			}

			// Ends the loop on arrival. While the path is not computed yet remainingDistance can
			// read 0, so a pending path does not end it.
			if (!agent.pathPending && agent.remainingDistance == 0)
			{
				break;
			}
		}
			
		animator.SetFloat("Speed", 0);
		agent.speed = -2f;
		factorSpeed = 0;
		moving = false;
	}
	
	private void FingerTap(LeanFinger finger) 
	{
		// A tap on a reward prop not in active transformation also publishes
		// MSG_ROOM_GAME_INTERACT naming the Slots or BubbleUp scene, before the floor checks
		// below.
		if (ServiceShareData.gameObjectUnderFinger != null && ServiceShareData.gameObjectUnderFinger.GetComponent<RewardTransformation>() != null && !ServiceShareData.gameObjectUnderFinger.GetComponent<RewardTransformation>().isActiveTransformation)
		{

			if (ServiceShareData.gameObjectUnderFinger.GetComponent<SlotsInteraction>() != null)
			{
				MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_GAME_INTERACT, 
					"Slots"));
			}

			if (ServiceShareData.gameObjectUnderFinger.GetComponent<BubbleUpInteraction>() != null)
			{
				MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_GAME_INTERACT, 
					"BubbleUp"));
			}
		}
		
		RewardPresenter.isGirlCommunication = false;
		
		if (animator != null)
		{
			animator.SetFloat("Speed",0);
		}
		// Unity's equality reports a destroyed component as null, so a handler still left on the
		// static event removes itself here.
		if (this == null)
		{
			ServiceShareData.OnFingerTap -= FingerTap;
			return;
		}
		
		// Moves only on floor or Carpet hits in the room's free state, and never through UI.
		if (finger.IsOverGui == true || ServiceShareData.roomState != RoomState.nothing || (!ServiceShareData.gameObjectNameUnderFinger.Contains("floor") && !ServiceShareData.gameObjectTagUnderFinger.Contains("Carpet")))
			return;

		if (!ServiceShareData.gameObjectTagUnderFinger.Contains("Girl"))
		{
			RewardPresenter.isGirlCommunication = false;
		}
		else
		{
			agent.stoppingDistance = 0;
		}

		if (!InteractObjectPlayer.isInteractionObjects)
		{
			SetTarget(ServiceShareData.pointUnderFinger);	
		}

		// Published on every tap that passes the floor check, even when isInteractionObjects
		// blocked the move.
		MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_PLAYER_CANCEL_INTERACTION, null));
	}

	void SetTarget(Vector3 target)
	{
		agent.updatePosition = true;
		agent.updateRotation = true;

		animator.SetBool("Dialogs", false);
		InteractObjectPlayer.isSitting = false;

		if (ServiceShareData.gameObjectTagUnderFinger.Contains("Girl"))
		{
			agent.stoppingDistance = 0;
		}
		else
		{
			agent.stoppingDistance = 0.5f;
		}
		
		// While the weapon animation holds, the destination stays unchanged and MSG_PLAYER_MOVE is
		// not published below, so the weapon stays out.
		if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Weapon") && !animator.GetBool("WeaponInteraction"))
		{
			agent.destination = target;
		}
		
		if (ServiceShareData.gameObjectUnderFinger.GetComponent<WeaponInteration>() != null || ServiceShareData.gameObjectUnderFinger.GetComponent<DanceInteraction>())
		{
			stopDistance = 1;
		}
		else
		{
			stopDistance = 0.2f;
		}

		interactObject = null;
		moving = false;
		
		// Stopping any running Move first means one coroutine at a time drives the agent; moving
		// was just cleared, so a new Move always starts.
		if (moveRoutine != null) StopCoroutine(moveRoutine);
		if (!moving) moveRoutine = StartCoroutine(Move());

		timer = time;
		
		if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Weapon") && !animator.GetBool("WeaponInteraction"))
		{
			MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_PLAYER_MOVE));	
		}
		
	}

	float Distance(Vector3 a, Vector3 b)
	{
		float distance = 0;
		// Height is ignored: (0,5,0) and (3,0,4) are 5 apart.
		distance = Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));
		
		return distance;
	}
}
