/*
 * Keeps one persistent ads object and throttles interstitial calls to one per 120 seconds while
 * the Firebase ads rate is above zero. It grants rewarded videos through app focus.
 * CallShowRewardedVideo stores a sender and callback. HandleRewardBasedVideoOpened records when a
 * video opened. When focus returns more than 15 seconds after that, OnApplicationFocus publishes a
 * message for the sender and calls the callback with true, each once.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using UniRx;

public class ServiceGoogleMobileAds : MonoBehaviour
{

    public static ServiceGoogleMobileAds Instance { get; private set; }

    /// <summary>
    /// Moving average of frame time: each frame moves it 10% toward Time.deltaTime, so 0.02
    /// followed by a 0.03 frame becomes 0.021.
    /// </summary>
    private float deltaTime = 0.0f;
    private Action<bool> rewardedVideoCallback;

    static string outputMessage = string.Empty;

    private MonoBehaviour lastSender;
    private bool noAds;

    /// <summary>
    /// Starts at DateTime.MinValue, so the first CheckUnboxingInterstitial call always clears the
    /// 120-second gap.
    /// </summary>
    public DateTime lastUnboxingInterstitial;
    private bool adStarted;
    private DateTime adStartedDateTime;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    public static string OutputMessage
    {
        set { outputMessage = value; }
    }

    public void Start()
    {
        string appId = "ca-app-pub-XXXXXXXXXXXXXXXX~XXXXXXXXXX";

        RequestInterstitial();
        RequestRewardBasedVideo();
    }

    public void Update()
    {
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    /// <summary>
    /// Overwrites any pending sender and callback with the new pair and returns false. The pair is
    /// used only in OnApplicationFocus, after an opened video has set adStarted.
    /// </summary>
    public bool CallShowRewardedVideo(MonoBehaviour sender, Action<bool> callback = null)
    {
        lastSender = sender;
        rewardedVideoCallback = callback;

        return false;

    }

    public void CallRequestRewardedVideo()
    {
        RequestRewardBasedVideo();
    }

    public void CallShowInterstitial()
    {
    }

    public void CallRequestBanner()
    {
    }

    public void CheckUnboxingInterstitial()
    {
        if (ServiceFirebaseAnalytics.Instance.GetAdsRate() > 0)
        {
            // The time is stored only when the call goes through, so repeated calls within 120
            // seconds do nothing.
            if ((DateTime.Now - lastUnboxingInterstitial).TotalSeconds > 120)
            {
                CallShowInterstitial();
                lastUnboxingInterstitial = DateTime.Now;
            }
        }
    }

    private void RequestBanner()
    {
        string AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
    }

    private void RequestInterstitial()
    {
        string AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
    }

    private void RequestRewardBasedVideo()
    {
        string AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
    }

    private void ShowInterstitial()
    {
    }

    private void ShowRewardBasedVideo()
    {
    }

    public void HandleAdLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLoaded event received");
    }

    public void HandleAdOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdOpened event received");
    }

    public void HandleAdClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdClosed event received");
    }

    public void HandleAdLeftApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLeftApplication event received");
    }

    public void HandleInterstitialLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialLoaded event received");
    }

    public void HandleInterstitialOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialOpened event received");
    }

    public void HandleInterstitialClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialClosed event received");
    }

    public void HandleInterstitialLeftApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialLeftApplication event received");
    }

    public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoLoaded event received");
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoOpened event received");
        // The open time and flag are what OnApplicationFocus measures the 15 seconds from.
        adStartedDateTime = DateTime.Now;
        adStarted = true;
    }

    public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoStarted event received");
    }

    public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoClosed event received");
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoLeftApplication event received");
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        Debug.Log("Focus: " + hasFocus);
        Debug.Log("AdStarted: " + adStarted);
        Debug.Log(adStartedDateTime.ToString());
        Debug.Log((DateTime.Now - adStartedDateTime).TotalSeconds.ToString());
        // If focus returns 15 seconds or less after opening, adStarted stays true, so a later
        // focus gain can still grant the reward.
        if (hasFocus)
        {
            if (adStarted)
            {
                if ((DateTime.Now - adStartedDateTime).TotalSeconds > 15)
                {
                    Debug.Log("ok");
                    if (lastSender != null)
                    {
                        // Sent with the stored sender as payload, which is then cleared so the
                        // message goes out once per grant.
                        MessageBroker.Default.Publish(MessageBase.Create(this, 1038, this.lastSender));
                        this.lastSender = null;
                    }

                    if (rewardedVideoCallback != null)
                    {
                        Debug.Log("ok callback");
                        // Only true is ever passed on this path. The callback is cleared after it
                        // runs, so it fires once.
                        rewardedVideoCallback(true);
                        rewardedVideoCallback = null;
                    }

                    // Reset only after a grant, so one opened video yields at most one reward.
                    adStarted = false;
                }
            }
        }
    }
}
