/*
 * Runs the store screen. While enabled, it listens on the global message broker for store messages
 * and sends each one to a handler: rare-collection purchase, gold-box opening, buying the next
 * house, page turns, the back button or the currency animation. Handlers read and change the
 * shared main model through MainRoot.Instance, publish follow-up messages such as
 * collection-claimed, level-up and room-model-changed, and ask the view to redraw. Rare
 * collections on offer are shown two per page. Collections completed by opening a box are held
 * until the box-close message publishes them.
 */
using GameSparks.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


public class PresenterStore : MonoBehaviour
{
	public ViewStore view;
	/// <summary>
	/// Rare collections at the player's level that are neither claimed nor in storage, rebuilt by
	/// Init. Pages index into it two entries at a time.
	/// </summary>
	List<Collection> rareCollections;

	/// <summary>
	/// Holds the message subscriptions. It is recreated in each OnEnable and disposed in OnDisable,
	/// so store messages are ignored while the component is disabled.
	/// </summary>
	CompositeDisposable disposable;

	/// <summary>
	/// Zero-based page index that ShowPageNumber clamps to the pages that exist.
	/// </summary>
	int currentPageNumber;

	/// <summary>
	/// Collections completed while a box was opened, waiting for the box-close message.
	/// </summary>
	List<Collection> claimedCollections = new List<Collection>();
	/// <summary>
	/// Set by BuyBox from the experience and claim results; read and reset when the box closes.
	/// </summary>
	bool hasLeveledUp;

	void OnEnable()
	{
		disposable = new CompositeDisposable();
		// Each subscription filters one message id and forwards it to OnMessage; the repeated
		// Where calls keep ids outside this list from reaching the switch.
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_CHOSE_COLLECTION_PAGE).Subscribe(msg => OnMessage(msg)).AddTo(disposable);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_COLLECTION_BUY).Subscribe(msg => OnMessage(msg)).AddTo(disposable);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_STORE_BUY_GOLDBOX).Subscribe(msg => OnMessage(msg)).AddTo(disposable);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_BUY_NEW_HOUSE).Subscribe(msg => OnMessage(msg)).AddTo(disposable);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_SCROLL_TO_POSITION).Subscribe(msg => OnMessage(msg)).AddTo(disposable);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_HARDWARE_BACK).Subscribe(msg => OnMessage(msg)).AddTo(disposable);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_STORE_HARD_CURRENCY_ADDED).Subscribe(msg => OnMessage(msg)).AddTo(disposable);
		MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_STORE_CLOSE_GOLDBOX).Subscribe(msg => OnMessage(msg)).AddTo(disposable);
	}

	void Start()
	{
		currentPageNumber = 0;

		Init();

		// The panel-open watcher is bound to this component's lifetime, so it survives disable
		// and re-enable and is released when the object is destroyed.
		view.mainStorePanel.ObserveEveryValueChanged(panel => panel.activeSelf)
										.Subscribe(state =>
										{
											if (state)
											{
												// Moves the panel's first grandchild back to its
												// origin so the store reopens at its starting scroll
												// position, then rebuilds the rare list and redraws
												// the saved page.
												view.mainStorePanel.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
												Init();
												view.InititalizePanels();
												ShowPageNumber(currentPageNumber);
												view.HideConfirmationPanel();
											}
										}).AddTo(this);
	}

	void OnDisable()
	{
		disposable.Dispose();
	}

	/// <summary>
	/// Casts msg.data differently for each id, so a payload of the wrong type throws at the cast.
	/// </summary>
	void OnMessage(MessageBase msg)
	{
		switch (msg.id)
		{
			case ServiceShareData.MSG_SCROLL_TO_POSITION:
				// The payload is a string naming the position that the view scrolls to.
				var neededPosition = (string)msg.data;
				view.ScrollToPosition(neededPosition);
				break;
			case ServiceShareData.MSG_STORE_BUY_GOLDBOX:
				ServiceAchievementSystem.Instance.UpdateAchievement("achcontaineroftypegold");
				view.HideConfirmationPanel();
				// The payload is the box type. The box is opened after the confirmation panel is
				// hidden, and the room-changed message goes out once the box's items and currency
				// are added.
				BuyBox((int)msg.data);
				MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_MODEL_VALUES_CHANGED, null));
				break;
			case ServiceShareData.MSG_COLLECTION_BUY:
				var collection = (Collection)msg.data;
				BuyCollection(collection);
				break;
			case ServiceShareData.MSG_CHOSE_COLLECTION_PAGE:
				// The payload is a page delta that is added to the current page, and
				// ShowPageNumber clamps the result. For example, with 5 rare collections there are
				// 3 pages, so page 2 plus 1 stays on page 2.
				currentPageNumber += (int)msg.data;
				ShowPageNumber(currentPageNumber);
				break;
			case ServiceShareData.MSG_BUY_NEW_HOUSE:
				BuyHouse();
				break;
			case ServiceShareData.MSG_HARDWARE_BACK:
				// Closes the innermost open layer first: the not-available panel, then the
				// confirmation panel, then the store. It does nothing if none of them is open.
				if (view.notAvailablePanel.activeSelf)
				{
					view.notAvailablePanel.SetActive(false);
				}
				else if (view.mainStorePanel.activeSelf)
				{
					if (view.confirmationPanel.activeSelf)
					{
						view.HideConfirmationPanel();
					}
					else
					{
						view.HideStore();
					}
				}
				break;
			case ServiceShareData.MSG_STORE_HARD_CURRENCY_ADDED:
				view.FlyHardCurrency((int)msg.data);
				break;
			case ServiceShareData.MSG_STORE_CLOSE_GOLDBOX:
				// With claims pending, publishes the list and then a full level-up. With no
				// claims, only a level-up preview is sent. A fresh list is assigned rather than
				// cleared, so the list that receivers were handed is not emptied afterward.
				if (claimedCollections.Count > 0)
				{
					MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_COLLECTION_CLAIMED, claimedCollections));
					claimedCollections = new List<Collection>();
					if (hasLeveledUp)
					{
						hasLeveledUp = false;
						MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_UP));
					}
				}
				else
				{
					if (hasLeveledUp)
					{
						hasLeveledUp = false;
						MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_UP_PREVIEW));
					}
				}
				break;
		}
	}

	void Init()
	{
		// Keeps collections whose rareness is "rare" and whose id is in neither the claimed list
		// nor the storage list.
		rareCollections = ServiceXml.Instance.GetStoreCollections(MainRoot.Instance.mainModel.level).FindAll((q) => q.rareness == "rare" && !(MainRoot.Instance.mainModel.collectionClaimed.Contains(q.id) || MainRoot.Instance.mainModel.collectionStorage.Contains(q.id)));
		view.InititalizePanels();
	}

	void BuyHouse()
	{
		// Charges the price of the next house (index currentNumberHouse + 1) and then advances the
		// number. The analytics call below reads the price at the new number, which is the same
		// entry. For example, from house 0 the player pays houseValue[1] and "house_1" is logged.
		MainRoot.Instance.mainModel.softCurrency -= MainRoot.Instance.mainModel.houseValue[MainRoot.Instance.mainModel.currentNumberHouse + 1];
		MainRoot.Instance.mainModel.currentNumberHouse++;

		// Iterates a ToList copy because items are removed from saveReward inside the loop. Only
		// placements whose name starts with "girlfriend" are carried over to the new house.
		foreach (var i in MainRoot.Instance.mainModel.saveReward.ToList())
		{
			if (!i.GetName.StartsWith("girlfriend"))
			{
				MainRoot.Instance.mainModel.saveReward.Remove(i);
			}
		}

		// Resets the room item count before SetDefaultItems adds the new house's default pieces to
		// it.
		MainRoot.Instance.mainModel.currentCountItemsRoom = 0;

		MainRoot.Instance.ReloadScene();
		view.HideConfirmationPanel();
		view.InititalizePanels();
		SetDefaultItems();

		ServiceFirebaseAnalytics.Instance.LogSpendSoftCurrency("house_" + MainRoot.Instance.mainModel.currentNumberHouse, MainRoot.Instance.mainModel.houseValue[MainRoot.Instance.mainModel.currentNumberHouse]);
	}

	private void SetDefaultItems()
	{
		// Adds fixed placements for the new house number and raises the room item count by as many
		// as were added: 3, 5, 5 and 6 for houses 1 to 4. Any other house number adds nothing.
		switch (MainRoot.Instance.mainModel.currentNumberHouse)
		{
			case 1:
				var defaultItem = new SaveReward("room_D1_bookshelf1", new Vector3(2.79f, 2.025187f, -10.35752f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D1_bookshelf2", new Vector3(-10.73395f, 1.44476f, -10.35754f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D1_refrigerator", new Vector3(17.95732f, 2.122198f, -2.06309f), new Vector3(0, -60, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				MainRoot.Instance.mainModel.currentCountItemsRoom += 3;
				break;
			case 2:
				defaultItem = new SaveReward("room_D2_bookshelf1", new Vector3(-0.84f, 2.317137f, -10.35689f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D2_bookshelf2", new Vector3(-4.734679f, 1.056684f, -10.35177f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D2_bookshelf3", new Vector3(-8.650001f, 2.317137f, -10.3569f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D2_refrigerator", new Vector3(24.43f, 2.122198f, -1.38f), new Vector3(0, -60, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D2_shelf1", new Vector3(12.963f, 2.74f, -10.859f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				MainRoot.Instance.mainModel.currentCountItemsRoom += 5;
				break;
			case 3:
				defaultItem = new SaveReward("room_D3_bookshelf1", new Vector3(-15.93f, 2.519685f, -10.41935f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D3_bookshelf2", new Vector3(-21.61f, 1.92215f, -10.41935f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D3_trashbin", new Vector3(16.94f, 0.679256f, -10.244f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D3_refrigerator", new Vector3(29.6f, 2.122198f, -2.09f), new Vector3(0, -60, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D3_washingmachine", new Vector3(18.6f, 0.9803f, -10.09f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				MainRoot.Instance.mainModel.currentCountItemsRoom += 5;
				break;
			case 4:
				defaultItem = new SaveReward("room_D4_bookshelf1", new Vector3(19.34f, 2.65f, -9.85f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D4_bookshelf3", new Vector3(-11.46f, 2.31f, -9.85f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D4_bookshelf4", new Vector3(-17.38f, 2.31f, -9.85f), new Vector3(0, 0, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D4_piano", new Vector3(-27.06f, 2.01f, -6.62f), new Vector3(0, 45, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D4_pianostool", new Vector3(-24.65f, 0.48f, -4.57f), new Vector3(0, -60, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				defaultItem = new SaveReward("room_D4_refrigerator", new Vector3(33.54f, 2.122198f, -1.92f), new Vector3(0, -60, 0), Vector3.one);
				MainRoot.Instance.mainModel.saveReward.Add(defaultItem);

				MainRoot.Instance.mainModel.currentCountItemsRoom += 6;
				break;
		}
	}

	void BuyCollection(Collection collection)
	{
		// Does nothing unless the soft currency covers the price and the collection is not already
		// in storage, so a repeated buy message is ignored.
		if (MainRoot.Instance.mainModel.softCurrency >= collection.price && !MainRoot.Instance.mainModel.collectionStorage.Contains(collection.id))
		{
			MainRoot.Instance.mainModel.collectionStorage.Insert(0, collection.id);

			MainRoot.Instance.mainModel.softCurrency -= collection.price;
			// Removing the entry here takes it off the pages, and ShowPageNumber below redraws
			// them without it.
			rareCollections.Remove(collection);
			view.HideConfirmationPanel();

			// flag ends true only if every item of the collection is in itemStorage. An empty item
			// list leaves it false. For example, with items A, B and C and only A and B owned, the
			// loop breaks at C with flag false.
			bool flag = false;
			var items = ServiceXml.Instance.GetItemsByCollectionId(collection.id);
			for (int i = 0; i < items.Count; i++)
			{
				if (!MainRoot.Instance.mainModel.itemStorage.Contains(items[i].id))
				{
					flag = false;
					break;
				}

				flag = true;
			}

			if (flag)
			{
				var tempList = new List<Collection>();
				tempList.Add(collection);
				// CollectionClaimed returns true when the claim caused a level-up. It comes first, as
				// on the other claims, so the receivers of the message find the collection claimed.
				bool leveledUp = MainRoot.Instance.CollectionClaimed(collection);
				MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_COLLECTION_CLAIMED, tempList));
				if (leveledUp)
				{
					MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_LEVEL_UP));
				}
			}

			ShowPageNumber(currentPageNumber);
			MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_ROOM_MODEL_VALUES_CHANGED));
			MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_STORE_ACTIVE_BUTTONS));
			ServiceFirebaseAnalytics.Instance.LogRareCollectionBought(collection.id);
			ServiceFirebaseAnalytics.Instance.LogSpendSoftCurrency("rare_collection", collection.price);

			// Counts rare collections at this level that are claimed or stored, which is the
			// opposite of the Init filter and includes the one just bought.
			var rareCollectionsCount = ServiceXml.Instance.GetStoreCollections(MainRoot.Instance.mainModel.level).FindAll((q) => q.rareness == "rare" && (MainRoot.Instance.mainModel.collectionClaimed.Contains(q.id) || MainRoot.Instance.mainModel.collectionStorage.Contains(q.id))).Count;
			ServiceGameAnalytics.Instance.LogRareCollectionBought(rareCollectionsCount);
			Fabric.Crashlytics.Crashlytics.Log("rare_collection_bought " + collection.id);
		}
	}

	void ShowPageNumber(int number)
	{
		// The division is already an integer division, and adding the remainder rounds up. For
		// example, 5 collections give 2 + 1 = 3 pages.
		int count = Mathf.FloorToInt(rareCollections.Count / 2);
		count += rareCollections.Count % 2;

		currentPageNumber = number;

		// The lower clamp runs first and the upper clamp second. With an empty list, count is 0
		// and the page becomes -1, but the empty branch below never indexes with it.
		if (currentPageNumber <= 0)
		{
			currentPageNumber = 0;
			view.leftArrow.interactable = false;
		}
		else
		{
			view.leftArrow.interactable = true;
		}

		if (currentPageNumber >= count - 1)
		{
			currentPageNumber = count - 1;
			view.rightArrow.interactable = false;
		}
		else
		{
			view.rightArrow.interactable = true;
		}

		if (rareCollections == null)
		{
			view.RareCollections(false);
		}
		else if (rareCollections.Count == 0)
		{
			view.RareCollections(false);
		}
		else
		{
			view.RareCollections(true);

			// The top slot shows index 2*page and the bottom slot shows 2*page+1. For example,
			// with 5 collections on page 2 the top shows index 4 and the bottom gets null.
			if (2 * currentPageNumber < rareCollections.Count)
			{
				view.ShowTopCollection(rareCollections[2 * currentPageNumber]);
			}
			else
			{
				view.ShowTopCollection(null);
			}

			if (2 * currentPageNumber + 1 < rareCollections.Count)
			{
				view.ShowBottomCollection(rareCollections[2 * currentPageNumber + 1]);
			}
			else
			{
				view.ShowBottomCollection(null);
			}
		}
	}

	void BuyBox(int type)
	{
		// The box definition is looked up with level argument 1 and the requested type.
		var storeBox = ServiceXml.Instance.GetStoreBoxByLevelAndType(1, type);
		// The integer Random.Range excludes its upper bound, so the + 1 makes SoftMax, and RareMax
		// below, possible results.
		var softAmount = UnityEngine.Random.Range(storeBox.SoftMin, storeBox.SoftMax + 1);
		var items = new List<Item>();

		var rareAmount = UnityEngine.Random.Range(storeBox.RareMin, storeBox.RareMax + 1);

		int exp = 0;
		// Common draws fill the item count minus the rare draws. Each draw picks a weighted
		// collection, then a weighted item from it, adds the item to storage and adds its
		// experience.
		for (int i = 0; i < storeBox.itemAmount - rareAmount; i++)
		{
			var collections = ServiceXml.Instance.GetCollections(MainRoot.Instance.mainModel.level, "common");
			var collectionId = ServiceWeightedRandom.From(collections).TakeOne();
			var collectionItems = ServiceXml.Instance.GetCollectionItems(collectionId);
			var itemId = ServiceWeightedRandom.From(collectionItems).TakeOne();
			var item = ServiceXml.Instance.GetItemById(itemId);
			items.Add(item);
			MainRoot.Instance.mainModel.itemStorage.Add(itemId);
			exp += item.exp;
		}

		for (int i = 0; i < rareAmount; i++)
		{
			var collections = ServiceXml.Instance.GetCollections(MainRoot.Instance.mainModel.level, "rare");
			var collectionId = ServiceWeightedRandom.From(collections).TakeOne();
			var collectionItems = ServiceXml.Instance.GetCollectionItems(collectionId);
			var itemId = ServiceWeightedRandom.From(collectionItems).TakeOne();
			var item = ServiceXml.Instance.GetItemById(itemId);
			// Each rare item is inserted at a random index below items.Count, so it goes among the
			// items already drawn. For example, with 2 common items the index is 0 or 1.
			items.Insert(UnityEngine.Random.Range(0, items.Count), item);
			MainRoot.Instance.mainModel.itemStorage.Add(itemId);
			exp += item.exp;
		}

		// Kept for the box-close message, which decides between a level-up and a preview.
		hasLeveledUp = MainRoot.Instance.AddExperience(exp);
		MainRoot.Instance.AddSoftCurrencyWithQuestAndAchievementProgress(softAmount);

		ServiceFirebaseAnalytics.Instance.LogEarnSoftCurrency("boxes", softAmount);

		view.ShowItems(items, softAmount, type);


		// A collection is claimed only when it is bought (in collectionStorage), not yet claimed,
		// and all of its items are now owned.
		for (int i = 0; i < items.Count; i++)
		{
			var collection = ServiceXml.Instance.GetCollectionById(items[i].collectionId);

			var flag = false;
			if (!MainRoot.Instance.mainModel.collectionClaimed.Contains(collection.id) && MainRoot.Instance.mainModel.collectionStorage.Contains(collection.id))
			{
				var gameItems = ServiceXml.Instance.GetItemsByCollectionId(collection.id);
				for (int j = 0; j < gameItems.Count; j++)
				{
					if (!MainRoot.Instance.mainModel.itemStorage.Contains(gameItems[j].id))
					{
						flag = false;
						break;
					}

					flag = true;
				}
			}

			if (flag)
			{
				// Once a level-up has been recorded, later claims are still made but cannot clear
				// the flag.
				if (!hasLeveledUp)
				{
					hasLeveledUp = MainRoot.Instance.CollectionClaimed(collection);
				}
				else
				{
					MainRoot.Instance.CollectionClaimed(collection);
				}
				claimedCollections.Add(collection);
			}
		}

		// Redraws the rare pages after the box has changed storage.
		ShowPageNumber(currentPageNumber);
	}
}
