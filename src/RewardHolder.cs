/*
 * Places one reward object per holder in the room. Each holder registers with RewardPresenter in
 * Start. Load waits for the model's saved scene objects and places the reward saved under this
 * holder's name, or the first entry of rewardsInfoList. Failing both, it subscribes to 1017 so
 * that a later claimed collection can fill the holder through InitReward. MakeInstance replaces
 * the current object and publishes 1051, which PresenterMenu answers by applying its outline
 * material, and Save records a reward id under the holder's name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UnityEngine.AI;

/// <summary>
/// Plain data tying a reward id to its prefab, preview sprite and location name.
/// </summary>
public struct RewardInfo {
    public string id;
    public GameObject prefab;
    public Sprite preview;
	public string location_name;

    public RewardInfo(string id, GameObject prefab, Sprite preview, string loc_name) {
        this.id = id;
        this.prefab = prefab;
        this.preview = preview;
		this.location_name = loc_name;
    }

    public override string ToString() {
        return "id: " + id + " prefab: " + prefab + " preview: " + preview + " location_name " + location_name;
    }
}

public class RewardHolder : MonoBehaviour {
    public GameObject current;

    public List<string> relevanteCollectionsIDs = new List<string>();

    public List<RewardInfo> rewardsInfoList { get; private set; }

    private const string prefabsPath = "Prefabs/";
    private const string previewsPath = "Sprites/";

    private void Start() {
        // Created in Start, so rewardsInfoList is null until Start has run.
        rewardsInfoList = new List<RewardInfo>();
        RewardPresenter.AddRewardHolder(this);
    }

    /// <summary>
    /// Fires on clicks on this holder's collider, which Load disables while the holder is empty;
    /// for holders whose name contains girl it stops the placed character's move coroutine, so the
    /// placed object needs an AIController.
    /// </summary>
    private void OnMouseDown() {
        if (current != null && gameObject.name.Contains("girl"))
        {
            AIController cur = current.GetComponent<AIController>();
            if (cur.moveCoroutine != null)
            {
                cur.StopCoroutine(cur.moveCoroutine);
            }

        }
    }

    /// <summary>
    /// The message carries the claimed collections; the first listed in relevanteCollectionsIDs is
    /// placed. An occupied holder ignores it.
    /// </summary>
    private void InitReward(MessageBase msg) {
        if (current) {
            return;
        }

        // Find takes the first collection, in the message's own list order, whose id appears in
        // relevanteCollectionsIDs.
        var col = ((List<Collection>)msg.data).Find(c => relevanteCollectionsIDs.Contains(c.id));
        if (col == null) {
            return;
        }

        // MakeInstance destroys the previous current each time, so with rewardId [a, b], a is
        // placed and then replaced, and only b remains.
        foreach (string rewardId in col.rewardId) {
            Reward rew = ServiceXml.Instance.GetReward(rewardId);
            var tempPrefab = ServiceResources.Load(prefabsPath + rew.prefab) as GameObject;
            MakeInstance(tempPrefab, rewardId);
        }
    }

    private IEnumerator Load() {
        MainModel model = MainRoot.Instance.mainModel;

        yield return new WaitWhile(() => model.currentObjectsOnScene == null);

        if (current == null) {
            GetComponent<Collider>().enabled = false;
        }

        if (GetComponent<NavMeshObstacle>() != null && current == null) {
            GetComponent<NavMeshObstacle>().enabled = false;
        }
        ServiceXml service = ServiceXml.Instance;

        // Example: if currentObjectsOnScene maps this holder's name to r5, r5 is used; without an
        // entry, the first rewardsInfoList id is used if there is one.
        Reward tempReward = service.GetReward(model.currentObjectsOnScene != null &&
                                              model.currentObjectsOnScene.ContainsKey(name) ?
                                              model.currentObjectsOnScene[name] :
                                              rewardsInfoList.Count > 0 ?
                                              rewardsInfoList[0].id : string.Empty);

        // If no reward or no prefab is found, the else branch runs and leaves the holder waiting
        // for 1017.
        GameObject tempPrefab = tempReward != null ? ServiceResources.Load(prefabsPath + tempReward.prefab) as GameObject : null;

        if (tempPrefab) {
            MakeInstance(tempPrefab, tempReward.id);            
            tempPrefab = null;
        } else {
            MessageBroker.Default.Receive<MessageBase>()
                   .Where(msg => msg.id == 1017)
                .Subscribe(msg => InitReward(msg))
                .AddTo(this);
        }
    }

    private void Save(string id) {
        var model = MainRoot.Instance.mainModel;

        var objScene = model.currentObjectsOnScene;

        // Overwrites the existing entry for this holder's GameObject name or adds a new one.
        if (objScene.ContainsKey(name)) {
            objScene[name] = id;
        } else {
            objScene.Add(name, id);
        }
    }

    public void MakeInstance(GameObject newPrefab, string newRewardID) {
        if (current != null) {
            Destroy(current);
        }
        current = Instantiate(newPrefab, transform.position, transform.rotation);

		// Girlfriend prefabs get a fixed 1.1 scale and a -40 degree turn around Y, while others
		// copy the holder's local scale; parenting afterwards keeps the world transform just set.
		if(newPrefab.name.Contains("girlfriend1") || newPrefab.name.Contains("girlfriend2")){//different
            current.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

            current.transform.Rotate(0, -40, 0);

        } else {

            current.transform.localScale = transform.localScale;
        }

        current.transform.parent = transform;
        // Renaming drops the (Clone) suffix, so name checks such as those in
        // ChangeMaterialOnObject match the prefab name.
        current.name = newPrefab.name;


        // PresenterMenu handles 1051 by applying its outline material to this new object.
        MessageBroker.Default.Publish(MessageBase.Create(this, 1051, current));

    }
}
