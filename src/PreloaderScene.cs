/*
 * Keeps one loading screen alive across scenes: Awake keeps the first instance and destroys any
 * later copy. Each load waits until MainRoot reports it can start, then loads the scene
 * asynchronously behind a background and a progress bar. Later loads are wrapped in a box-cover
 * Spine animation: "close" plays before loading, and "open" plays afterwards and raises
 * SceneLoaded. The static isFirstPlay flag chooses the splash screen for the first load and the
 * box screen after it. After a Room/Unboxing switch, an interstitial is shown when the ad rate is
 * positive and more than 120 seconds have passed since the last one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PreloaderScene : MonoBehaviour {
    /// <summary>
    /// This is the scene to load. CustomSceneManager writes it before calling LoadScene or
    /// DateReseted, and Start loads it at launch.
    /// </summary>
    public string nameScene = "Room";
    public Image background;
    [SerializeField]
    private Sprite splashScreen;
    [SerializeField]
    private Sprite boxScreen;
    public SkeletonGraphic boxCover;
    [SerializeField]
    private TextMeshProUGUI version;
    [SerializeField]
    private Slider progressBar;
    [SerializeField]
    private TextMeshProUGUI progressBarText;
    public event EventHandler SceneLoaded;
    public static PreloaderScene Instance { get; private set; }
    public string previousScene;
    public static bool isFirstPlay = true;
    /// <summary>
    /// Set in Start, so the first interstitial can appear only once 120 seconds have passed after
    /// launch.
    /// </summary>
    private DateTime lastInterstitial;

    void Awake () {
        if (Instance != null && Instance != this) {
            Destroy (gameObject);
        } else {
            Instance = this;
            DontDestroyOnLoad (gameObject);
        }
    }

    void Start () {
        version.text = Application.version;
        if (isFirstPlay) {
            background.sprite = splashScreen;
        }
        StartCoroutine (LevelCoroutine (nameScene));
        StartCoroutine (SmoothProgressBar ());
        lastInterstitial = System.DateTime.Now;
    }

    public void UpdateVersion () {
        version.text = Application.version + "\n" + ServiceFirebaseAnalytics.Instance.GetCollectionXmlId ();
    }

    public void ReloadPreloader () {
        background.gameObject.SetActive (true);
        if (isFirstPlay) {
            background.sprite = splashScreen;
        }
        StartCoroutine (LevelCoroutine ("Room"));
        StartCoroutine (SmoothProgressBar ());
    }

    public void DateReseted () {
        StartCoroutine (PlaySpine ("close", ReloadPreloader));
    }

    public void LoadScene () {
        StartCoroutine (PlaySpine ("close", StartLoadingScene));
    }

    public void StartLoadingScene () {
        background.gameObject.SetActive (true);
        StartCoroutine (LevelCoroutine (nameScene));
    }

    IEnumerator SmoothProgressBar () {
        // The bar creeps up by 0.1 each frame, about 990 frames to reach 99, so it looks busy.
        // When LevelCoroutine sets it to 100, this loop also ends.
        while (progressBar.value < 99f) {
            yield return null;
            progressBar.value += 0.1f;
            progressBarText.text = Mathf.RoundToInt (progressBar.value) + "%";
        }
    }

    IEnumerator LevelCoroutine (string levelName) {
        if (!isFirstPlay) {
            // Unboxing - white gradient color
            background.color = Color.white;
            background.sprite = boxScreen;
            progressBar.gameObject.SetActive (false);
        }
        // wait first init
        yield return new WaitUntil (() => {
            bool isFinish = true;
            return MainRoot.Instance.canStart == isFinish;
        });
        // start load main scene
        AsyncOperation async = SceneManager.LoadSceneAsync (levelName);
        async.allowSceneActivation = true;
        while (!async.isDone) {
            // With allowSceneActivation true, progress stops at 0.9 while the scene is being
            // activated, so the bar is jumped straight to 100.
            if (async.progress >= 0.9F) {
                progressBar.value = 100f;
                progressBarText.text = 100 + "%";
            }
            yield return null;
        }
        background.gameObject.SetActive (false);
        progressBar.gameObject.SetActive (false);
        // The first load plays no open animation and raises no SceneLoaded. It only clears the
        // first-play flag, both in the model and in the static field.
        if (!isFirstPlay) {
            StartCoroutine (PlaySpine ("open", OnSceneLoaded));
        } else {
            MainRoot.Instance.mainModel.isFirstPlay = false;
            isFirstPlay = false;
        }
        if (ServiceFirebaseAnalytics.Instance.GetAdsRate () > 0) {
            if ((nameScene == "Room" && previousScene == "Unboxing") ||
                (nameScene == "Unboxing" && previousScene == "Room")) {
                // For example, a switch 90 seconds after the last interstitial shows nothing and
                // leaves the timer as it is.
                if ((System.DateTime.Now - lastInterstitial).TotalSeconds > 120) {
                    ServiceGoogleMobileAds.Instance.CallShowInterstitial ();
                    lastInterstitial = System.DateTime.Now;
                }
            }
        }
    }

    private IEnumerator PlaySpine (string animation, Action callback) {
        boxCover.gameObject.SetActive (true);
        boxCover.AnimationState.SetAnimation (0, animation, false);
        // A "close" animation waits 0.5 s and any other animation waits 0.667 s. The callback runs
        // before the cover is hidden, so the next load starts while the cover is still on screen.
        yield return new WaitForSeconds (animation == "close" ? 0.5f : 0.667f);
        if (callback != null) {
            callback ();
        }
        boxCover.gameObject.SetActive (false);
    }

    public bool isClosing () {
        // PlaySpine activates the cover for the length of an animation, so this shows whether the
        // box cover is currently up.
        return boxCover.gameObject.activeSelf;
    }

    protected virtual void OnSceneLoaded () {
        if (SceneLoaded != null)
            SceneLoaded (this, EventArgs.Empty);
    }
}
