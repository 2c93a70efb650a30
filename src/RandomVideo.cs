/*
 * Video slot that picks a random ID from the DownloadManager list, fetches that video's info XML,
 * reads the thumbnail URL from it, then downloads and shows the image and enables the animator to
 * open. Nothing happens until LoadThumbnail is called. Any failure along the way destroys the
 * slot, and the callback runs only after the image is shown. The video button opens the watch page
 * for the same chosen ID.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Xml;
using UnityEngine.UI;
using System;

public class RandomVideo : MonoBehaviour
{
    private const string thumbnailUrl = "https://ext.nicovideo.jp/api/getthumbinfo/";
    private const string videoUrl = "https://www.nicovideo.jp/watch/";
    [SerializeField] private RawImage thumbnailImage;
    [SerializeField] private Animator animator;

    /// <summary>
    /// Set in LoadThumbnail and used both for the info request and the watch page.
    /// </summary>
    private string videoId;

    void Start()
    {
        thumbnailImage.gameObject.SetActive(false);
        // Kept disabled so the open animation waits until the image is ready.
        animator.enabled = false;
    }

    public void LoadThumbnail(Action cb)
    {
        if (!DownloadManager.instance.isValidVideos)
        {
            // 取得の結果ビデオが一つも無い場合は
            // このビデオ枠は不要なので削除する
            Destroy(gameObject);
            return;
        }

        string[] videos = DownloadManager.instance.randomVideos;

        // The integer overload of Range excludes its upper bound, so the index stays within the
        // array.
        videoId = videos[UnityEngine.Random.Range(0, videos.Length)];

        StartCoroutine(LoadNicoThumbnail(cb));
    }

    IEnumerator LoadNicoThumbnail(Action cb)
    {
        string url = thumbnailUrl + videoId;

        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("API取得失敗: " + www.error);
                Destroy(gameObject);
                yield break;
            }

            string xmlText = www.downloadHandler.text;
            string imageUrl = ParseThumbnailUrl(xmlText);

            if (string.IsNullOrEmpty(imageUrl))
            {
                Debug.LogError("サムネイルURLが見つかりませんでした");
                Destroy(gameObject);
                yield break;
            }

            using (UnityWebRequest www_img = UnityWebRequestTexture.GetTexture(imageUrl))
            {
                yield return www_img.SendWebRequest();

                if (www_img.isNetworkError || www_img.isHttpError)
                {
                    Debug.LogError("画像取得失敗: " + www_img.error);
                    Destroy(gameObject);
                    yield break;
                }

                Texture2D tex = DownloadHandlerTexture.GetContent(www_img);

                thumbnailImage.gameObject.SetActive(true);
                thumbnailImage.texture = tex;

                PlayOpenAnimation();

                cb?.Invoke();
            }
        }
    }

    string ParseThumbnailUrl(string xmlText)
    {
        XmlDocument doc = new XmlDocument();
        // With no resolver, external resources referenced by the XML are not fetched during
        // parsing.
        doc.XmlResolver = null;
        doc.LoadXml(xmlText);
        // The leading // searches the whole document and returns the first match, or null if none.
        XmlNode node = doc.SelectSingleNode("//thumbnail_url");
        return node?.InnerText;
    }

    public void OnVideoButton()
    {
        Application.OpenURL(videoUrl + videoId);
    }

    public void OnCloseButton()
    {
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // The downloaded thumbnail is not freed with the slot, so it goes here.
        if (thumbnailImage.texture != null)
        {
            Destroy(thumbnailImage.texture);
        }
    }

    void PlayOpenAnimation()
    {
        animator.enabled = true;
    }

    public void PlayCloseAnimation()
    {
        animator.enabled = true;
        // Enabling alone would start the default state, so the Close state is played explicitly.
        animator.Play("Close");
    }
}
