/*
 * Runs a UI drone that flies along waypoints every dronePeriod seconds, but only while
 * PresenterUnboxing.state is Tapping. Clicking it either grants soft currency at once, with coin
 * animations, or, on steps of droneSequence marked 1 when an ad is ready, opens a window offering
 * a larger soft reward or a hard reward for a rewarded ad. The step counter persists in
 * MainRoot.Instance.boxSpawnerModel.droneCurrentStep. ShowAd publishes message 1037 and the reward
 * arrives later as message 1038 carrying this component. Subscriptions are built in OnEnable and
 * disposed, along with all coroutines, in OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fabric.Crashlytics;
using Spine.Unity;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
	
public class DroneBehaviour : MonoBehaviour
{
	[SerializeField] private float dronePeriod = 60;
	/// <summary>
	/// Indexed by droneCurrentStep: 0 gives a direct soft reward and 1 gives an ad offer. The
	/// counter wraps to 0 once it reaches Length - 1, which is 15.
	/// </summary>
	private int[] droneSequence = new int[] {0, 0, 1, 0, 1, 0, 0, 1, 0, 1, 0, 0, 1, 0, 0, 1};
	public RectTransform[] waypoints;
	public RectTransform drone;
	public Button droneButton;
	public Button adButton;
	public Button closeButton;
	public Button closeBackgroundButton;
	public GameObject window;
	public RectTransform noAdsPanel;
	public TextMeshProUGUI infoText;
	/// <summary>
	/// Holds the DronePath enumerator so DroneClicked can stop exactly that coroutine. It is only
	/// assigned in StartDrone.
	/// </summary>
	private IEnumerator coroutine;
	/// <summary>
	/// DronePath checks this before each segment and stops flying once it is set.
	/// </summary>
	private bool isDroneClicked;
	public SkeletonGraphic droneAnimation;
	public GameObject coinsRewardPrefab;
	public RectTransform coinsDestination;
	public GameObject coinPrefab;
	private CompositeDisposable disposables;
	/// <summary>
	/// Base soft reward, recomputed at each launch as 20 + 30 * level. The ad offer gives ten times
	/// this.
	/// </summary>
	private int softCurrencyN = 10;
	private int hardCurrencyN = 5;
	/// <summary>
	/// 1 means a soft-currency ad offer and 2 a hard-currency one. It is chosen in DroneClicked and
	/// read by the logging and by AdWatched.
	/// </summary>
	private int type = 1;
	/// <summary>
	/// Reward label objects from CoinsFlight, destroyed by DroneMissionAbort.
	/// </summary>
	private List<GameObject> coins = new List<GameObject>();

	private void OnEnable()
	{
		// A fresh container on each enable, because OnDisable disposes the previous one.
		disposables = new CompositeDisposable();
		// Only id 1038 reaches OnMessage, which then checks that the message targets this drone.
		MessageBroker
			.Default
			.Receive<MessageBase>()
			.Where(msg => msg.id == 1038)
			.Subscribe(msg => OnMessage(msg))
			.AddTo(disposables);
		// Started on each enable, as OnDisable disposes it.
		Observable
			.Timer(TimeSpan.FromSeconds(dronePeriod))
			.RepeatSafe()
			.Subscribe(_ =>
			{
				// Ticks while the state is not Tapping are skipped, not queued, so the next chance
				// to launch comes one period later.
				if(PresenterUnboxing.state == UnboxingState.Tapping) StartDrone();
			})
			.AddTo(disposables);
	}

	private void OnDisable()
	{
		StopAllCoroutines();
		disposables.Dispose();
	}

	private void Start()
	{
		window.SetActive(false);
		// These subscriptions are not added to disposables, so they stay live across disable and
		// enable.
		droneButton
			.OnClickAsObservable()
			.Subscribe(_ => OnClick(droneButton.GetInstanceID()));
		adButton
			.OnClickAsObservable()
			.Subscribe(_ => OnClick(adButton.GetInstanceID()));
		closeButton
			.OnClickAsObservable()
			.Subscribe(_ => OnClick(closeButton.GetInstanceID()));
	}

	/// <summary>
	/// Dispatches by comparing Unity instance IDs. The close branches hide the window and log a
	/// denial according to the current type.
	/// </summary>
	private void OnClick(int buttonId)
	{
		if (buttonId == droneButton.GetInstanceID())
		{
			DroneClicked();
		}
		else if (buttonId == adButton.GetInstanceID())
		{
			ShowAd();
		}
		else if (buttonId == closeButton.GetInstanceID())
		{
			window.SetActive(false);
			ServiceGameAnalytics.Instance.LogWatchAdDrone("DENIED");
			switch (type)
			{
				case 1:
					ServiceFirebaseAnalytics.Instance.LogWatchAdDrone("soft_denied");
					ServiceGameAnalytics.Instance.LogWatchAdDroneSoft("denied");
					Crashlytics.Log("drone_soft denied");
					break;
				case 2:
					ServiceFirebaseAnalytics.Instance.LogWatchAdDrone("hard_denied");
					ServiceGameAnalytics.Instance.LogWatchAdDroneHard("denied");
					Crashlytics.Log("drone_hard denied");
					break;
			}
		}
		else if (buttonId == closeBackgroundButton.GetInstanceID())
		{
			window.SetActive(false);
			ServiceGameAnalytics.Instance.LogWatchAdDrone("DENIED");
			switch (type)
			{
				case 1:
					ServiceFirebaseAnalytics.Instance.LogWatchAdDrone("soft_denied");
					ServiceGameAnalytics.Instance.LogWatchAdDroneSoft("denied");
					Crashlytics.Log("drone_soft denied");
					break;
				case 2:
					ServiceFirebaseAnalytics.Instance.LogWatchAdDrone("denied");
					ServiceGameAnalytics.Instance.LogWatchAdDroneHard("denied");
					Crashlytics.Log("drone_hard denied");
					break;
			}
		}
	}

	private void OnMessage(MessageBase msg)
	{
		// Compares by reference, so only the drone that requested the ad receives the reward.
		if (msg.id == 1038)
			if ((MonoBehaviour) msg.data == this)
			{
				AdWatched();
				ServiceAchievementSystem.Instance.UpdateAchievement("achpresentfromdron");
				ServiceGameAnalytics.Instance.LogRewardedAdsWatched("drone");
				ServiceFirebaseAnalytics.Instance.LogRewardedAdsWatched("drone");
			}
	}

	/// <summary>
	/// Turning off raycasts blocks a second click on the same flight. The reward choice then reads
	/// the current sequence step.
	/// </summary>
	private void DroneClicked()
	{
		drone.GetComponent<Image>().raycastTarget = false;
		isDroneClicked = true;
		StopCoroutine(coroutine);
		StartCoroutine(DroneFlyOff());
		if (droneSequence[MainRoot.Instance.boxSpawnerModel.droneCurrentStep] == 1)
		{
			if (ServiceUnityAds.Instance.IsReady())
			{
				Observable.Timer(TimeSpan.FromSeconds(0.5))
					.Subscribe(_ => { closeButton.interactable = true; });
				window.SetActive(true);
				// The integer Random.Range excludes its upper bound, so type is 1 or 2.
				type = UnityEngine.Random.Range(1, 3);
				if (type == 1)
				{
					// For example, at level 1 softCurrencyN is 50, so the offer reads 500.
					infoText.text = "Get <sprite=2>" + 10 * softCurrencyN + " for free?";
				}
				else if (type == 2)
				{
					infoText.text = "Get <sprite=3>" + hardCurrencyN + " for free?";
				}
				
				// The step advances only when the offer is shown. If no ad is ready, the soft
				// reward is paid and the same ad step is tried on the next flight.
				MainRoot.Instance.boxSpawnerModel.droneCurrentStep++;
			}
			else
			{
				MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(softCurrencyN);
				ServiceGameAnalytics.Instance.SoftCurrencyIncrement(softCurrencyN);
				ServiceAchievementSystem.Instance.UpdateAchievement("achpresentfromdron");
				ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("drone", softCurrencyN);
				StartCoroutine(CoinsFlight());
			}
		}
		else if (droneSequence[MainRoot.Instance.boxSpawnerModel.droneCurrentStep] == 0)
		{
			MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(softCurrencyN);
			ServiceGameAnalytics.Instance.SoftCurrencyIncrement(softCurrencyN);
			ServiceAchievementSystem.Instance.UpdateAchievement("achpresentfromdron");
			StartCoroutine(CoinsFlight());
			MainRoot.Instance.boxSpawnerModel.droneCurrentStep++;
			ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("drone", softCurrencyN);
		}

		// Wraps the counter before it can index past the array.
		if (MainRoot.Instance.boxSpawnerModel.droneCurrentStep >= droneSequence.Length - 1)
		{
			MainRoot.Instance.boxSpawnerModel.droneCurrentStep = 0;
		}
	}

	private void ShowAd()
	{
		// On success the window closes and acceptance is logged. The reward itself waits for
		// message 1038.
		if (ServiceGoogleMobileAds.Instance.CallShowRewardedVideo(this, null))
		{
			MessageBroker.Default.Publish(MessageBase.Create(this, 1037, null));
			window.SetActive(false);
			ServiceGameAnalytics.Instance.LogWatchAdDrone("AGREED");
			switch (type)
			{
				case 1:
					ServiceFirebaseAnalytics.Instance.LogWatchAdDrone("soft_agreed");
					ServiceGameAnalytics.Instance.LogWatchAdDroneSoft("agreed");
					Crashlytics.Log("drone_soft agreed");
					break;
				case 2:
					ServiceFirebaseAnalytics.Instance.LogWatchAdDrone("hard_agreed");
					ServiceGameAnalytics.Instance.LogWatchAdDroneHard("agreed");
					Crashlytics.Log("drone_hard agreed");
					break;
			}
		}
		else
		{
			// With no ad available, a panel slides to y = -180 over 0.5 s and is hidden after 3 s.
			// The timer is tied to this object's lifetime.
			noAdsPanel.gameObject.SetActive(true);
			noAdsPanel.DOAnchorPos(-180 * Vector2.up, 0.5f);

			Observable.Timer(TimeSpan.FromSeconds(3))
				.Subscribe(_ =>
				{
					noAdsPanel.DOAnchorPos(-500 * Vector2.up, 0.5f);
					noAdsPanel.gameObject.SetActive(false);
				})
				.AddTo(this);
		}
	}

	/// <summary>
	/// The soft reward goes through MainRoot so quest and achievement progress update. The hard
	/// reward is added straight to mainModel.hardCurrency.
	/// </summary>
	private void AdWatched()
	{
		switch (type)
		{
			case 1:
				MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(10 * softCurrencyN);
				ServiceGameAnalytics.Instance.SoftCurrencyIncrement(10 * softCurrencyN);
				ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("drone_ad", 10 * softCurrencyN);
				break;
			case 2:
				MainRoot.Instance.mainModel.hardCurrency += hardCurrencyN;
				ServiceGameAnalytics.Instance.HardCurrencyIncrement(hardCurrencyN);
				ServiceFirebaseAnalytics.Instance.LogEarnHardCurrency("drone_ad", hardCurrencyN);
				break;
		}
	}

	private void StartDrone()
	{
		// For example, level 2 gives 20 + 60 = 80 coins per flight.
		softCurrencyN = 20 + 30 * MainRoot.Instance.mainModel.level;
		drone.GetComponent<Image>().raycastTarget = true;
		// Resets position and scale, because a previous flight leaves the drone at scale zero.
		drone.GetComponent<RectTransform>().anchoredPosition = waypoints[0].anchoredPosition;
		drone.transform.localScale = Vector3.one;
		isDroneClicked = false;
		coroutine = DronePath();
		StartCoroutine(coroutine);
		droneAnimation.AnimationState.SetAnimation(0, "Fly", false);
	}
		
	/// <summary>
	/// For each pair of neighbouring waypoints, tweens along a CatmullRom curve through their
	/// midpoint lowered by 75 units, taking 2 s, and mirrors the sprite on even indices. The two
	/// waits add up to 2 s: with a Drop length of 0.5 they are 1.7 s and 0.3 s, so Stop starts 0.3
	/// s before arrival.
	/// </summary>
	private IEnumerator DronePath()
	{
		for (var i = 1; i < waypoints.Length; i++)
		{
			if (i % 2 == 0)
			{
				droneAnimation.transform.localScale = new Vector3(-0.45f, 0.45f, 1f);
			}
			else
			{
				droneAnimation.transform.localScale = new Vector3(0.45f, 0.45f, 1f);
			}

			if (!isDroneClicked)
			{
				var lastPos = new Vector3(waypoints[i - 1].anchoredPosition.x,
					waypoints[i - 1].anchoredPosition.y, waypoints[i-1].transform.localPosition.z);
				var destination = new Vector3(waypoints[i].anchoredPosition.x, waypoints[i].anchoredPosition.y, waypoints[i-1].transform.localPosition.z);
				var intermediate = Vector3.Lerp(lastPos, destination, 0.5f);
				intermediate.y -= 75f;
				var path = new[] {lastPos, intermediate, destination};
				droneAnimation.AnimationState.SetAnimation(0, "Fly", false);
				drone.transform.DOLocalPath(path, 2f, PathType.CatmullRom);
				yield return new WaitForSeconds(2
				                                - droneAnimation.skeletonDataAsset.GetSkeletonData(true)
					                                .FindAnimation("Drop").duration + 0.2f);
				droneAnimation.AnimationState.SetAnimation(0, "Stop", false);
				yield return new WaitForSeconds(droneAnimation.skeletonDataAsset.GetSkeletonData(true)
					                                .FindAnimation("Drop").duration - 0.2f);
			}
			else
			{
				break;
			}
		}

		// Reached only when the path finishes without a click, because a click stops this
		// coroutine. StopAllCoroutines also halts any other coroutine on this component.
		drone.transform.localScale = Vector3.zero;
		StopAllCoroutines();
	}

	/// <summary>
	/// Plays Drop, then Fly_noBox, then tweens the drone up to y = 5000 over 10 s and hides it with
	/// zero scale.
	/// </summary>
	IEnumerator DroneFlyOff()
	{
		droneAnimation.AnimationState.SetAnimation(0, "Drop", false);
		yield return new WaitForSeconds(droneAnimation.skeletonDataAsset.GetSkeletonData(true)
			                                .FindAnimation("Drop").duration - 0.1f);
		droneAnimation.AnimationState.SetAnimation(0, "Fly_noBox", false);
		drone.DOAnchorPos(new Vector2(drone.anchoredPosition.x, 5000f), 10).
			OnComplete(() =>
			{
				drone.transform.localScale = Vector3.zero;
			});
	}

	/// <summary>
	/// Waits for the Stop animation, then shows a label with the reward near the drone, launches
	/// the coin sprites and counts the label down in fifths.
	/// </summary>
	IEnumerator CoinsFlight()
	{
		yield return new WaitForSeconds(droneAnimation.skeletonDataAsset.GetSkeletonData(true)
			                                .FindAnimation("Stop").duration - 0.1f);
		AkSoundEngine.PostEvent("CashFly", this.gameObject);
		var temp = Instantiate(coinsRewardPrefab, drone.transform.parent);
		temp.transform.localPosition = drone.transform.localPosition - 10 * Vector3.down;
		temp.transform.localRotation = Quaternion.identity;
		temp.transform.localScale = 0.45f * Vector3.one;
		temp.GetComponentInChildren<TextMeshProUGUI>().text = softCurrencyN.ToString();
		coins.Add(temp);
		StartCoroutine(FlySoftCurrency(coinPrefab, drone, coinsDestination.transform));
		var coinsAmoumtInOneIteration = softCurrencyN / 5;
		// For example, with 50 the step is 10, so the label shows 50, 40, 30, 20 and 10, each for
		// 0.17 s. The remainder by 5 keeps the loop at five passes.
		for (var i = 0; i < softCurrencyN - (softCurrencyN % 5); i += coinsAmoumtInOneIteration)
		{
			temp.GetComponentInChildren<TextMeshProUGUI>().text = (softCurrencyN - i).ToString();
			temp.transform.DOPunchScale(0.1f * Vector3.one, 0.025f, 10);
			yield return new WaitForSeconds(0.17f);
		}

		yield return new WaitForSeconds(0.1f);
		Destroy(temp);
	}

	/// <summary>
	/// Spawns three invisible coins at the drone. Each fades in while popping left, launched at 0,
	/// 0.13 and 0.21 s, then flies to endPos over 0.57 s, fading out in the last 0.06 s. All three
	/// are destroyed 1 s after the last launch. This local list hides the coins field.
	/// </summary>
	IEnumerator FlySoftCurrency(GameObject currency, Transform startPos, Transform endPos)
	{
		yield return new WaitForSeconds(0.04f);
		var coins = new List<GameObject>();

		for (var i = 0; i < 3; i++)
		{
			var tempCurrency = Instantiate(currency, startPos.parent);
			tempCurrency.GetComponent<Image>().color = new Color(1,1,1,0);
			tempCurrency.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
			tempCurrency.transform.position = startPos.position;
			coins.Add(tempCurrency);
		}

		coins[2].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
		coins[2].transform
			.DOLocalMove(
				new Vector3(coins[2].transform.localPosition.x - 120, coins[2].transform.localPosition.y + 5,
					coins[2].transform.localPosition.z), 0.17f)
			.SetEase(Ease.OutCubic);
		coins[2].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic)
			.OnComplete(() =>
			{
				coins[2].transform.DOMove(endPos.position, 0.57f).SetEase(Ease.InCubic);
				coins[2].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f)
					.SetEase(Ease.OutCubic);
				coins[2].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
				coins[2].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
			});

		yield return new WaitForSeconds(0.13f);
		coins[1].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
		coins[1].transform.DOLocalMove(
			new Vector3(coins[1].transform.localPosition.x - 115,
				coins[1].transform.localPosition.y + 15, coins[1].transform.localPosition.z),
			0.17f).SetEase(Ease.OutCubic);
		coins[1].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic)
			.OnComplete(() =>
			{
				coins[1].transform.DOMove(endPos.position, 0.57f).SetEase(Ease.InCubic);
				coins[1].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f)
					.SetEase(Ease.OutCubic);
				coins[1].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
				coins[1].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
			});

		yield return new WaitForSeconds(0.08f);
		coins[0].transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).SetEase(Ease.OutCubic);
		coins[0].transform.DOLocalMove(
			new Vector3(coins[0].transform.localPosition.x - 159,
				coins[0].transform.localPosition.y + 25, coins[0].transform.localPosition.z),
			0.17f).SetEase(Ease.OutCubic);
		coins[0].GetComponent<Image>().DOColor(Color.white, 0.2f).SetEase(Ease.OutCubic)
			.OnComplete(() =>
			{
				coins[0].transform.DOMove(endPos.position, 0.57f).SetEase(Ease.InCubic);
				coins[0].GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), 0.06f).SetDelay(0.54f)
					.SetEase(Ease.OutCubic);
				coins[0].transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.InCubic);
				coins[0].transform.DOScale(new Vector3(0.7f, 0.7f, 0.7f), 0.2f).SetDelay(0.4f).SetEase(Ease.OutCubic);
			});
		yield return new WaitForSeconds(1f);
		foreach (var t in coins)
		{
			Destroy(t);
		}

		coins.Clear();
	}

	public void DroneMissionAbort()
	{
		// Only a drone that is away from the first waypoint flies back there over 0.5 s and is
		// then hidden. Reward labels are destroyed in either case.
		if (Vector2.Distance(drone.anchoredPosition, waypoints[0].anchoredPosition) > 0.1f)
		{
			StopAllCoroutines();
			droneAnimation.transform.localScale = new Vector3(-0.45f, 0.45f, 1f);
			drone.DOAnchorPos(waypoints[0].anchoredPosition, 0.5f).OnComplete(() =>
			{
				drone.transform.localScale = Vector3.zero;
			});
		}
		foreach (var t in coins)
		{
			Destroy(t);
		}
	}
}
