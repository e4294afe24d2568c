/*
 * Waits timeLoad seconds after start, then loads the Preloader scene.
 */
using GameSparks.Api;
using GameSparks.Core;
using GameSparks.Api.Messages;

using UnityEngine.SceneManagement;


using UnityEngine;

public class SplashScreen : MonoBehaviour
{
    [Header("Time delay load scene")]
    [SerializeField] private float timeLoad;

    private void Start()
    {
        // Invoke finds LoadScene by its name, so renaming that method breaks this call.
        Invoke("LoadScene", timeLoad);
    }

    private void Update()
    {
    }

    private void LoadScene()
    {
        SceneManager.LoadScene("Preloader");
    }
}
