/*
 * Runs a timed fortune wheel that players spin after watching a rewarded ad. Broker messages drive
 * it: an open message sets level-scaled prize amounts and asks the view to pick the prize, an
 * ad-watched message aimed at this instance animates the spin and then pays soft currency, hard
 * currency or a random item box, and a close message sends out any collections claimed and
 * level-ups. The chosen prize in `reward`, the `hasLeveledUp` flag and `claimedCollections` carry
 * state across these messages. The open message must come before the ad-watched one so that
 * `reward` holds a key.
 */
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class PresenterWheel : MonoBehaviour
{
	public ViewWheel view;
	/// <summary>
	/// Relative pick weights. From Start they add up to 112: 80 across the eight Soft keys, 30
	/// across the six Hard keys and 2 across the two Box keys.
	/// </summary>
	private Dictionary<string, int> wheelElementWeights = new Dictionary<string, int>();
	private Dictionary<string, int> wheelElementsValues = new Dictionary<string, int>();
	private string itemGift;
	private GameObject itemGiftPrefab;
	private bool hasLeveledUp;
	private List<Collection> claimedCollections = new List<Collection>();
	private CompositeDisposable disposables;
	/// <summary>
	/// Counted in hours and compared with the hours since the last spin, which is stored as a
	/// string on the main model.
	/// </summary>
	private double wheelPeriod = 18;
	private string reward;

	private void OnEnable()
	{
		// A new container is made on every enable because Dispose in OnDisable leaves the old one
		// unusable.
		disposables = new CompositeDisposable();
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_WHEEL_OF_FORTUNE).Subscribe(msg => OnMessage(msg)).AddTo(disposables);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_CLOSE_WHEEL).Subscribe(msg => OnMessage(msg)).AddTo(disposables);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_OPEN_WHEEL_WINDOW).Subscribe(msg => OnMessage(msg)).AddTo(disposables);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_AD_WATCHED).Subscribe(msg => OnMessage(msg)).AddTo(disposables);
	}

	private void OnDisable()
	{
		disposables.Dispose();
	}

	private void Start()
	{
		// Soft prizes grow with player level. At level 3, Soft0 is 20 + 30 = 50 and Soft1 is 120 +
		// 300 = 420. Hard and Box values stay fixed.
		wheelElementsValues.Add("Soft0", 20 + 10 * MainRoot.Instance.mainModel.level);
		wheelElementsValues.Add("Soft1", 120 + 100 * MainRoot.Instance.mainModel.level);
		wheelElementsValues.Add("Soft2", 240 + 100 * MainRoot.Instance.mainModel.level);
		wheelElementsValues.Add("Soft3", 480 + 100 * MainRoot.Instance.mainModel.level);
		wheelElementsValues.Add("Soft4", 560 + 100 * MainRoot.Instance.mainModel.level);
		wheelElementsValues.Add("Soft5", 680 + 100 * MainRoot.Instance.mainModel.level);
		wheelElementsValues.Add("Soft6", 740 + 100 * MainRoot.Instance.mainModel.level);
		wheelElementsValues.Add("Soft7", 880 + 100 * MainRoot.Instance.mainModel.level);
		wheelElementsValues.Add("Hard0", 7);
		wheelElementsValues.Add("Hard1", 8);
		wheelElementsValues.Add("Hard2", 9);
		wheelElementsValues.Add("Hard3", 10);
		wheelElementsValues.Add("Hard4", 15);
		wheelElementsValues.Add("Hard5", 20);
		wheelElementsValues.Add("Box", 0);
		wheelElementsValues.Add("Box1", 0);

		wheelElementWeights.Add("Soft0", 10);
		wheelElementWeights.Add("Soft1", 10);
		wheelElementWeights.Add("Soft2", 10);
		wheelElementWeights.Add("Soft3", 10);
		wheelElementWeights.Add("Soft4", 10);
		wheelElementWeights.Add("Soft5", 10);
		wheelElementWeights.Add("Soft6", 10);
		wheelElementWeights.Add("Soft7", 10);
		wheelElementWeights.Add("Hard0", 5);
		wheelElementWeights.Add("Hard1", 5);
		wheelElementWeights.Add("Hard2", 5);
		wheelElementWeights.Add("Hard3", 5);
		wheelElementWeights.Add("Hard4", 5);
		wheelElementWeights.Add("Hard5", 5);
		wheelElementWeights.Add("Box", 1);
		wheelElementWeights.Add("Box1", 1);

		// Parses with the current culture. This matches the `DateTime.Now.ToString()` written
		// after a spin only while the culture stays the same, and a string that does not parse
		// throws here.
		var lastSpinDateTime = System.DateTime.Parse(MainRoot.Instance.mainModel.lastWheelSpinDate);
		var hourTimeSpan = System.DateTime.Now.Subtract(lastSpinDateTime).TotalHours;
		// The spin button shows only once at least 18 hours have passed. For example, 17.9 hours
		// keeps it hidden.
		if (hourTimeSpan >= wheelPeriod)
		{
			view.ShowButton();
		}
		else
		{
			view.HideButton();
		}
	}

	private void OnMessage(MessageBase msg)
	{
		if (msg.id == ServiceShareData.MSG_WHEEL_OF_FORTUNE)
		{
			// Soft amounts are worked out again on each open so that levels gained since Start
			// change the prizes. The Hard lines only set the same constants again.
			wheelElementsValues["Soft0"] = 20 + 10 * MainRoot.Instance.mainModel.level;
			wheelElementsValues["Soft1"] = 120 + 100 * MainRoot.Instance.mainModel.level;
			wheelElementsValues["Soft2"] = 240 + 100 * MainRoot.Instance.mainModel.level;
			wheelElementsValues["Soft3"] = 480 + 100 * MainRoot.Instance.mainModel.level;
			wheelElementsValues["Soft4"] = 560 + 100 * MainRoot.Instance.mainModel.level;
			wheelElementsValues["Soft5"] = 680 + 100 * MainRoot.Instance.mainModel.level;
			wheelElementsValues["Soft6"] = 740 + 100 * MainRoot.Instance.mainModel.level;
			wheelElementsValues["Soft7"] = 880 + 100 * MainRoot.Instance.mainModel.level;
			wheelElementsValues["Hard0"] = 7;
			wheelElementsValues["Hard1"] = 8;
			wheelElementsValues["Hard2"] = 9;
			wheelElementsValues["Hard3"] = 10;
			wheelElementsValues["Hard4"] = 15;
			wheelElementsValues["Hard5"] = 20;
			// The view picks the prize key from the values and weights before any animation. Spin
			// later pays exactly this key, so the wheel motion only shows a result that is already
			// fixed.
			reward = view.InitWheel(wheelElementsValues, wheelElementWeights);
			view.wheelCanvas.SetActive(true);
			view.ShowOfferWindow();
			view.ToggleCloseWheelButton(false);
			// Starts the light effect as a coroutine on this component, so disabling this object
			// stops it.
			StartCoroutine(view.LightsEffect());
		}
		else if (msg.id == ServiceShareData.MSG_AD_WATCHED)
		{
			// The ad message carries the presenter that asked for the ad in its data. Only that
			// instance spins, which keeps other listeners from paying out the same ad.
			var presenter = msg.data as PresenterWheel;
			if (presenter == this)
			{
				view.CloseOfferWindow();
				Spin(reward);
				ServiceGameAnalytics.Instance.LogRewardedAdsWatched("wheel");
				ServiceFirebaseAnalytics.Instance.LogRewardedAdsWatched("wheel");
			}
		}
		else if (msg.id == ServiceShareData.MSG_CLOSE_WHEEL)
		{
			if (claimedCollections.Count > 0)
			{
				// Subscribers receive the list object itself. A new list is assigned below instead
				// of clearing this one, so the published list is not emptied under them.
				MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_COLLECTION_CLAIMED, claimedCollections));
				claimedCollections = new List<Collection>();
				// A level-up together with claimed collections sends the full level-up message. A
				// level-up alone sends the preview message instead.
				if (hasLeveledUp)
				{
					hasLeveledUp = false;
					MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_UP, null));
				}
			}
			else if (hasLeveledUp)
			{
				hasLeveledUp = false;
				MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_UP_PREVIEW, null));
			}
			view.CloseWheel();
		}
	}

	private void Spin(string itemId)
	{
		AkSoundEngine.PostEvent("WheelSpin", gameObject);
		// Moves the wheel to anchored Y 3190 over 5 seconds with an OutQuart ease. All payout
		// happens in OnComplete, so disabling or killing the tween early grants nothing and leaves
		// the spin date unchanged.
		view.wheel.GetComponent<RectTransform>().DOAnchorPosY(3190, 5).SetEase(Ease.OutQuart).OnComplete(() =>
		{
			// The key is matched by substring, checked in the order Soft, Hard, Box, so both "Box"
			// and "Box1" reach the box branch.
			if (itemId.Contains("Soft"))
			{
				MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(wheelElementsValues[itemId]);
				ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("wheel", wheelElementsValues[itemId]);
				view.ToggleCloseWheelButton(true);
				view.ShowSoftCurrencyFlyOff();
			}
			else if (itemId.Contains("Hard"))
			{
				MainRoot.Instance.mainModel.hardCurrency += wheelElementsValues[itemId];
				ServiceGameAnalytics.Instance.HardCurrencyIncrement(wheelElementsValues[itemId]);
				ServiceFirebaseAnalytics.Instance.LogEarnHardCurrency("wheel", wheelElementsValues[itemId]);
				view.ToggleCloseWheelButton(true);
				view.ShowHardCurrencyFlyOff();
			}
			else if (itemId.Contains("Box"))
			{
				GenerateBoxItems();
			}
			view.HideButton();
			// The spin time is saved only after the animation finishes, so the 18-hour wait counts
			// from the payout.
			MainRoot.Instance.mainModel.lastWheelSpinDate = System.DateTime.Now.ToString();
			AkSoundEngine.PostEvent("WheelWin", gameObject);
		});
	}

	private void GenerateBoxItems()
	{
		var storeBox = ServiceXml.Instance.GetStoreBoxByLevelAndType(1, 3);
		// The int overload of Random.Range excludes its upper bound, so the +1 makes SoftMax a
		// possible result.
		int softAmount = Random.Range(storeBox.SoftMin, storeBox.SoftMax + 1);
		var itemsInBox = new List<Item>();
		int rareAmount = UnityEngine.Random.Range(storeBox.RareMin, storeBox.RareMax + 1);
		int experience = 0;
		// Common items fill the slots left after the rare ones. With itemAmount 5 and rareAmount
		// 2, three common items are made. If rareAmount is larger than itemAmount, this loop runs
		// zero times.
		for (int i = 0; i < storeBox.itemAmount - rareAmount; i++)
		{
			var playerCollections = ServiceXml.Instance.GetCollections(MainRoot.Instance.mainModel.level, "common");
			var random = ServiceWeightedRandom.From(playerCollections).TakeOne();
			var priceWeights = ServiceXml.Instance.GetCollectionItems(random);
			var playerItem = ServiceWeightedRandom.From(priceWeights).TakeOne();
			Item item = ServiceXml.Instance.GetItemById(playerItem);
			itemsInBox.Add(item);
			// Each item goes into storage at once, so the completion check below already counts
			// this box's items.
			MainRoot.Instance.mainModel.itemStorage.Add(playerItem);
			experience += item.exp;
		}
		for (int i = 0; i < rareAmount; i++)
		{
			var playerCollections = ServiceXml.Instance.GetCollections(MainRoot.Instance.mainModel.level, "rare");
			var random = ServiceWeightedRandom.From(playerCollections).TakeOne();
			var priceWeights = ServiceXml.Instance.GetCollectionItems(random);
			var playerItem = ServiceWeightedRandom.From(priceWeights).TakeOne();
			Item item = ServiceXml.Instance.GetItemById(playerItem);
			// The upper bound is excluded, so a rare item is never placed last in a non-empty
			// list. On an empty list, Range(0, 0) gives index 0.
			itemsInBox.Insert(Random.Range(0, itemsInBox.Count), item);
			MainRoot.Instance.mainModel.itemStorage.Add(playerItem);
			experience += item.exp;
		}
		// Experience is granted once for the whole box. The result sets the flag that is later
		// read when the wheel closes.
		hasLeveledUp = MainRoot.Instance.AddExperience(experience);
		MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(softAmount);
		ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("boxes", softAmount);
		view.ShowItems(itemsInBox, softAmount);
		for (int i = 0; i < itemsInBox.Count; i++)
		{
			Collection playerCollection = ServiceXml.Instance.GetCollectionById(itemsInBox[i].collectionId);
			bool collectionIsCompleted = false;
            // Only collections that are held but not yet claimed are checked. If the item list is
            // empty, the flag stays false.
            if (!MainRoot.Instance.mainModel.collectionClaimed.Contains(playerCollection.id) && MainRoot.Instance.mainModel.collectionStorage.Contains(playerCollection.id))
            {
                List<Item> items = ServiceXml.Instance.GetItemsByCollectionId(playerCollection.id);
                foreach (Item item in items)
                {
                    if (!MainRoot.Instance.mainModel.itemStorage.Contains(item.id))
                    {
                        collectionIsCompleted = false;
                        break;
                    }
                    else
                    {
                        collectionIsCompleted = true;
                    }
                }
            }
            if (collectionIsCompleted)
            {
                // The first level-up is kept: once the flag is true, later claims are not allowed
                // to reset it to false.
                if (!hasLeveledUp)
                {
                    hasLeveledUp = MainRoot.Instance.CollectionClaimed(playerCollection);
                }
                else
                {
                    MainRoot.Instance.CollectionClaimed(playerCollection);
                }
                claimedCollections.Add(playerCollection);
            }
		}
	}
}
