using UnityEngine;
using UnityEngine.UI;
using Fabric.Crashlytics;

public class RateUs : MonoBehaviour {

    [SerializeField]
    private GameObject panel;

    [SerializeField]
    private Button laterBtn;

    [SerializeField]
    private Button neverBtn;

    [SerializeField]
    private Button rateBtn;

    private const string ANDROID_RATE_URL = "market://details?id=kz.zalritix.taptounbox";

    /// <summary>
    /// PlayerPrefs key of the player's last answer: "later", "never" or "rate".
    /// </summary>
    private const string ANSWER_KEY = "rate_us";

    /// <summary>
    /// The prompt shows when the room first loads in a run of the game (the preloader's
    /// isFirstPlay), though not in the player's very first run, and never again once the player has
    /// rated or answered never; after "later" it asks again in a later run.
    /// </summary>
    private void Start()
    {
        string answer = PlayerPrefs.GetString(ANSWER_KEY);
        if (PreloaderScene.isFirstPlay && !MainRoot.Instance.mainModel.isFirstPlay && answer != "never" && answer != "rate")
        {
            panel.SetActive(true);
        }
    }

    /// <summary>
    /// Listeners are added on each enable and all removed on disable, so re-showing the panel never
    /// stacks duplicate handlers.
    /// </summary>
    private void OnEnable()
    {
        laterBtn.onClick.AddListener(Later);
        neverBtn.onClick.AddListener(Never);
        rateBtn.onClick.AddListener(Rate);
    }

    private void OnDisable()
    {
        laterBtn.onClick.RemoveAllListeners();
        neverBtn.onClick.RemoveAllListeners();
        rateBtn.onClick.RemoveAllListeners();
    }

    void ClosePanel()
    {
        panel.SetActive(false);
    }

    void Later()
    {
        ClosePanel();
        PlayerPrefs.SetString(ANSWER_KEY, "later");
        ServiceGameAnalytics.Instance.LogRateUs(ServiceGameAnalytics.RATE_US_REMIND);
        Crashlytics.Log("rate_us later");
    }

    void Never()
    {
        ClosePanel();
        PlayerPrefs.SetString(ANSWER_KEY, "never");
        ServiceGameAnalytics.Instance.LogRateUs(ServiceGameAnalytics.RATE_US_DECLINED);
        Crashlytics.Log("rate_us never");
    }

    void Rate()
    {
        // The market: scheme opens the Google Play app page directly, which works only where a
        // store app handles that scheme.
        Application.OpenURL(ANDROID_RATE_URL);
        ClosePanel();
        PlayerPrefs.SetString(ANSWER_KEY, "rate");
        ServiceGameAnalytics.Instance.LogRateUs(ServiceGameAnalytics.RATE_US_RATED);
        Crashlytics.Log("rate_us rate");
    }
}
