/*
 * Keeps one persistent instance that, on its first Awake, makes the app window transparent,
 * frameless, always on top and click-through, then starts the version check and random video list
 * downloads as coroutines on itself.
 */
using UnityEngine;
using TorteDor.AppWindowUtility;

public class SystemManager : MonoBehaviour {
    public bool isNewVersion { get; private set; }

    public static SystemManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A duplicate is destroyed before Initialize, so window setup and downloads run only
            // once.
            Destroy(gameObject);
            return;
        }

        Initialize();
    }

    private void Initialize()
    {
        AppWindowUtility.Transparent = true;
        AppWindowUtility.FrameVisibility = false;
        AppWindowUtility.AlwaysOnTop = true;
        AppWindowUtility.ClickThrough = true;

        StartCoroutine(DownloadManager.instance.SendCheckVersion(null));
        StartCoroutine(DownloadManager.instance.SendGetRandomVideoList());
    }

    private void OnDestroy() {}
}
