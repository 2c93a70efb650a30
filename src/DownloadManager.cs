/*
 * Fetches two text files from the home page's server as coroutines, each run through
 * StartCoroutine, and keeps the results on the one shared instance. On a network or HTTP error a
 * fetch logs the error and leaves its property as it was, so isValidVideos stays false until a
 * list with at least one line arrives. SendCheckVersion invokes its callback after either outcome,
 * once the request is disposed; the video fetch gives no signal when done.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Lazily created singleton holding what the home page's server answers at launch: the latest
/// version and the ids of the random videos.
/// </summary>
public class DownloadManager
{
    private const string versionUrl = "https://homepage.example/public/version.txt";
    private const string randomVideoListUrl = "https://homepage.example/public/videos.txt";

    private static DownloadManager _instance;

    public static DownloadManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DownloadManager();
            }

            return _instance;
        }
    }

    public string serverVersion { get; private set; }
    public string[] randomVideos { get; private set; }
    public bool isValidVideos => randomVideos != null && randomVideos.Length > 0;

    public IEnumerator SendCheckVersion(Action cb)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(versionUrl))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("バージョン取得失敗: " + www.error);
            }
            else
            {
                serverVersion = www.downloadHandler.text.Trim();
            }
        }

        cb?.Invoke();
    }

    public IEnumerator SendGetRandomVideoList()
    {
        using (UnityWebRequest www = UnityWebRequest.Get(randomVideoListUrl))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("動画リスト取得失敗: " + www.error);
                yield break;
            }

            // One id a line; blank lines are left out.
            randomVideos = www.downloadHandler.text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
    }
}
