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
        Crashlytics.Log("rate_us later");
    }

    void Never()
    {
        ClosePanel();
        Crashlytics.Log("rate_us never");
    }

    void Rate()
    {
        // The market: scheme opens the Google Play app page directly, which works only where a
        // store app handles that scheme.
        Application.OpenURL(ANDROID_RATE_URL);
        ClosePanel();
        Crashlytics.Log("rate_us rate");
    }
}
