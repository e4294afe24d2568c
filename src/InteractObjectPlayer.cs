/*
 * Drives the player's reactions to room interactions. OnEnable subscribes to one MessageBroker
 * message per interaction kind, and each handler stores the sending PropBehaviour and turns the
 * player toward that prop's front child. Dance, drink, weapons and observe share one pattern:
 * switch off the player's collider, fade Speed to zero over two seconds, turn over half a second,
 * and start the animation when the turn completes. The weapon shown for a weapons interaction is
 * tracked by indexWeapon and hidden again on MSG_PLAYER_MOVE. OnDisable drops every subscription
 * and saves the pose into static fields, which OnEnable restores after a bubble-up load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using UniRx;
using UnityEngine.Events;

public class InteractObjectPlayer : MonoBehaviour
{
	/// <summary>
	/// Fetched in OnEnable; every handler below writes its parameters.
	/// </summary>
	Animator animator;
	
	/// <summary>
	/// Static so the pose outlives a scene switch. OnDisable keeps the pose the room is left with,
	/// and OnEnable copies it back only when ViewPresenterBubbleUp.isBubbleUpLoad is set.
	/// </summary>
	public static Quaternion saveRotationPlayer;
	public static Vector3 savePositionPlayer;

	/// <summary>
	/// PlayerBehaviour skips go commands and tap movement while this is true; OnEnable clears it.
	/// </summary>
	public static bool isInteractionObjects;
	/// <summary>
	/// Set by InteractSitting and cleared by PlayerBehaviour.SetTarget when the player is sent
	/// somewhere new.
	/// </summary>
	public static bool isSitting;

	[HideInInspector] 
	[SerializeField] 
	private Camera cam;

	CompositeDisposable disposable;

	/// <summary>
	/// Last prop that sent an interaction message; InteractWeapons picks its weapon by this prop's
	/// name.
	/// </summary>
	PropBehaviour interactObject;

	[SerializeField] 
	private List<GameObject> listWeapons;

	/// <summary>
	/// Index into listWeapons of the weapon shown now, or -1 when none is shown.
	/// </summary>
	private int indexWeapon = -1;

	/// <summary>
	/// Wraps the animator's Speed float so DOTween.To can tween it through a setter.
	/// </summary>
	private float SpeedAnimator
	{
		get { return animator.GetFloat("Speed"); }
		set { animator.SetFloat("Speed",value); }
	}
	
	private float AngleAnimator
	{
		get { return animator.GetFloat("Angle"); }
		set { animator.SetFloat("Angle",value); }
	}
	
	private void OnEnable()
	{
		isInteractionObjects = false;
		isSitting = false;
		// Weapons.onWeaponAnimationExit is a static event, so OnDisable removes this handler
		// again; otherwise the event would keep calling into this component.
		Weapons.onWeaponAnimationExit += SetEnableWeapons;
		animator = GetComponent<Animator>();
		
		// On return from the bubble-up scene, puts the player and the camera back where they stood
		// when the room was left.
		if (ViewPresenterBubbleUp.isBubbleUpLoad)
		{
			transform.position = savePositionPlayer;
			transform.rotation = saveRotationPlayer;
			cam.transform.position = CameraBehaviour.cameraPos;
			cam.transform.rotation = CameraBehaviour.cameraRot;
		
		}
		// A new container for each enable; disposing it in OnDisable ends every subscription below
		// at once.
		disposable = new CompositeDisposable();
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_ROOM_SITTING_INTERACT)
			.Subscribe(a =>
			{
				// Each handler keeps the sender and uses its front child as the facing reference.
				interactObject = a.sender as PropBehaviour;
				InteractSitting(interactObject.front.gameObject);
			})
			.AddTo(disposable);
		
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_ROOM_OBSERVE_INTERACT)
			.Subscribe(a =>
			{
				interactObject = a.sender as PropBehaviour;
				InteractObserve(interactObject.front.gameObject);
			})
			.AddTo(disposable);
		
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_ROOM_DRINK_INTERACT)
			.Subscribe(a =>
			{
				interactObject = a.sender as PropBehaviour;
				InteractDrink(interactObject.front.gameObject);
			})
			.AddTo(disposable);
		
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_ROOM_WEAPONS_INTERACT)
			.Subscribe(a =>
			{
				interactObject = a.sender as PropBehaviour;
				// Here data carries a GameObject, which is passed on as the second argument.
				var currentInteractObject = a.data as GameObject;
				InteractWeapons(interactObject.front.gameObject,currentInteractObject);
			})
			.AddTo(disposable);
		
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_ROOM_DANCE_INTERACT)
			.Subscribe(a =>
			{
				interactObject = a.sender as PropBehaviour;
				InteractDance(interactObject.front.gameObject);
			})
			.AddTo(disposable);
		
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_ROOM_DIALOGUE)
			.Subscribe(a =>
			{
				interactObject = a.sender as PropBehaviour;
				InteractGirl(interactObject.front.gameObject);
			})
			.AddTo(disposable);
		
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_ROOM_BUBBLE_UP_INTERACT)
			.Subscribe(a =>
			{
				interactObject = a.sender as PropBehaviour;
				InteractBubbleUp();
			})
			.AddTo(disposable);
		
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_ROOM_SLOTS_INTERACT)
			.Subscribe(a =>
			{
				interactObject = a.sender as PropBehaviour;
				InteractSlots();
			})
			.AddTo(disposable);

		// Any move hides the weapon shown by InteractWeapons. SetEnableWeapons publishes this same
		// message when the weapon animation exits, so both paths end here.
		MessageBroker.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == (int) ServiceShareData.MSG_PLAYER_MOVE)
			.Subscribe(_ =>
			{
				if (indexWeapon != -1)
				{
					listWeapons[indexWeapon].SetActive(false);
					indexWeapon = -1;
				}
			})
			.AddTo(disposable);
	}
	
	private RaycastHit[] hits;

	private void Update()
	{
		// Casts along forward for up to 2 units, starting 1 unit up at the player's x and z, and
		// keeps every hit from this frame.
		hits = Physics.RaycastAll(new Vector3 (transform.position.x,1,transform.position.z), transform.forward, 2f);
	}

	private void OnDisable()
	{
		disposable.Dispose();
		Weapons.onWeaponAnimationExit -= SetEnableWeapons; 
		// Saved here so that OnEnable can put the player back after a bubble-up load.
		savePositionPlayer = transform.position;
		saveRotationPlayer = transform.rotation;
	}

	public void InteractSitting(GameObject interactObj)
	{
		animator.SetBool("Walk", false);
		animator.SetBool("Sit", true);
		animator.SetFloat("Speed", 0);
		
		// Speed is zeroed at once here; the player then turns over 0.5 s to the orientation of the
		// prop's front.
		transform.DORotate(interactObj.transform.eulerAngles, 0.5f).SetEase(Ease.Linear);
		isSitting = true;
	}
	
	public void InteractBubbleUp()
	{
		animator.SetFloat("Speed", 0);
		MainRoot.Instance.SwitchScene("BubbleUp");
	}
	public void InteractSlots()
	{
		animator.SetFloat("Speed", 0);
		MainRoot.Instance.SwitchScene("Slots");
	}

	public void InteractDance(GameObject interactObj) 
	{
		// The collider stays off until PlayerBehaviour.Move turns it back on during the next walk.
		gameObject.GetComponent<Collider>().enabled = false;
		
		animator.SetBool("Walk", false);

		// Speed fades to 0 over 2 s while the turn takes 0.5 s; the Dancing trigger fires when the
		// turn ends.
		DOTween.To(x => SpeedAnimator = x, animator.GetFloat("Speed"), 0, 2f).SetEase(Ease.Linear);
		transform.DORotate(interactObj.transform.eulerAngles, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
		{
			animator.SetTrigger("Dancing");
			animator.SetFloat("Speed", 0);
		});
	}
	
	public void InteractGirl(GameObject interactObj)
	{
		LookAtYAxis(transform.position,interactObj.transform.position);
		// Dialogs stays on until PlayerBehaviour.SetTarget clears it.
		animator.SetBool("Dialogs",true);
	}
	
	/// <summary>
	/// Turns only around y because the height difference is dropped. Example: a player at (0,0,0)
	/// and a target at (3,2,4) give look (3,0,4) and a yaw of about 36.9 degrees, reached over 0.5
	/// s.
	/// </summary>
	public void LookAtYAxis(Vector3 thisPos, Vector3 targetPos)
	{
		Vector3 look = targetPos - thisPos;
		look.y = 0;
 
		Quaternion rotation = Quaternion.LookRotation(look);
		transform.DORotate(rotation.eulerAngles, 0.5f).SetEase(Ease.Linear);
	}

	public void InteractDrink(GameObject interactObj)
	{
		gameObject.GetComponent<Collider>().enabled = false;
		animator.SetBool("Walk",false);
		
		DOTween.To(x => SpeedAnimator = x, animator.GetFloat("Speed"), 0, 2f).SetEase(Ease.Linear);
		transform.DORotate(interactObj.transform.eulerAngles, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
		{
			animator.SetBool("Drinking", true);
			animator.SetFloat("Speed", 0);
		});
	}

	public void InteractWeapons(GameObject interactObj, GameObject currentInteractObject)
	{
		gameObject.GetComponent<Collider>().enabled = false;
		
		animator.SetBool("Walk",false);

		DOTween.To(x => SpeedAnimator = x, animator.GetFloat("Speed"), 0, 2f).SetEase(Ease.Linear);
		// Only the yaw comes from the prop's front; the player's own x and z angles are kept.
		transform.DORotate(new Vector3(transform.eulerAngles.x,interactObj.transform.eulerAngles.y,transform.eulerAngles.z), 0.5f).SetEase(Ease.Linear).OnComplete(() =>
		{
			animator.SetTrigger("Weapons");
			animator.SetFloat("Speed", 0);
		});
		
		// Every weapon is hidden first, so at most one is active afterwards.
		foreach (var g in listWeapons)
		{
			g.SetActive(false);
		}

		// The weapon is picked by the sender prop's name, not by currentInteractObject;
		// indexWeapon then lets the MSG_PLAYER_MOVE handler hide it later.
		indexWeapon = listWeapons.FindIndex(x => x.name == interactObject.name);
		listWeapons[indexWeapon].SetActive(true);
	}

	private void SetEnableWeapons()
	{
		MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_PLAYER_MOVE, null));
	}

	public void InteractObserve(GameObject interactObj)
	{
		gameObject.GetComponent<Collider>().enabled = false;
		
		animator.SetBool("Walk",false);

		DOTween.To(x => SpeedAnimator = x, animator.GetFloat("Speed"), 0, 2f).SetEase(Ease.Linear);
		// Same pattern as InteractDrink, ending in the Observe flag.
		transform.DORotate(interactObj.transform.eulerAngles, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
		{
			animator.SetBool("Observe", true);
			animator.SetFloat("Speed", 0);
		});
	}

}
