/*
 * Shows a rewarded video ad when a MSG_START_AD message arrives on the UniRx MessageBroker. It
 * answers with MSG_AD_WATCHED only when the ad is finished. OnEnable subscribes and OnDisable
 * disposes the subscription, so requests sent while the object is disabled are dropped. The
 * requesting sender is stored in lastSender and handed back in the watched message, and every
 * outcome is logged.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UniRx;

public class ServiceUnityAds : MonoBehaviour
{
    public static ServiceUnityAds Instance { get; private set; }

    private CompositeDisposable disposable;
    private MonoBehaviour lastSender;

    #region MONO
    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
  
    }

    void OnEnable()
    {
        // A new CompositeDisposable is needed on each enable, because OnDisable disposed the
        // previous one and a disposed CompositeDisposable cannot take new subscriptions.
        disposable = new CompositeDisposable();

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == ServiceShareData.MSG_START_AD).Subscribe(msg => { Show(msg.sender); }).AddTo(disposable);
    }

    void OnDisable()
    {
        if (disposable != null)
        {
            disposable.Dispose();
            disposable = null;
        }
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                ServiceGameAnalytics.Instance.LogWatchAd("FINISHED");
                Fabric.Crashlytics.Crashlytics.Log("ads_result finished");
                // Only a finished ad publishes a message. Skipped and failed results are only
                // logged, so the requester hears nothing back.
                MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_AD_WATCHED, lastSender));
                break;
            case ShowResult.Skipped:
                ServiceGameAnalytics.Instance.LogWatchAd("SKIPPED");
                Fabric.Crashlytics.Crashlytics.Log("ads_result skipped");
                break;
            case ShowResult.Failed:
                ServiceGameAnalytics.Instance.LogWatchAd("FAILED");
                Fabric.Crashlytics.Crashlytics.Log("ads_result failed");
                break;
        }
    }

    #endregion

    #region INTERNAL_METHODS
    private void Show(MonoBehaviour sender)
    {
        // If the placement is not ready, nothing is shown, stored or published.
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
            lastSender = sender;
            ServiceGameAnalytics.Instance.LogWatchAd("STARTED");
        }
    } 
    #endregion

    public bool IsReady()
    {
        return Advertisement.IsReady("rewardedVideo");
    }
}
