// Stand-in for UnityWebRequest: real HTTP requests, made when sent. When the environment variable
// UNITY_WEB_REDIRECT holds an address, every request goes there with its path and query kept.
using System;
using System.Buffers.Binary;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation { }

    public class DownloadHandler
    {
        public byte[] data = new byte[0];
        public string text => Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        // The size is read from the PNG header.
        public static Texture2D GetContent(UnityWebRequest www) => new Texture2D(BinaryPrimitives.ReadInt32BigEndian(www.downloadHandler.data.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(www.downloadHandler.data.AsSpan(20)));
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        public string url;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public bool isNetworkError, isHttpError;
        public string error;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var uri = new Uri(url);
            string redirect = Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT");
            if (!string.IsNullOrEmpty(redirect)) uri = new Uri(new Uri(redirect), uri.PathAndQuery);
            try
            {
                using HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, uri));
                downloadHandler.data = response.Content.ReadAsByteArrayAsync().Result;
                isHttpError = (int)response.StatusCode >= 400;
                if (isHttpError) error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (HttpRequestException e)
            {
                isNetworkError = true;
                error = e.Message;
            }
            // The returned object has no isDone or progress, unlike Unity's operation, which
            // reports both.
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's Dispose frees the request's native
        /// resources.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerTexture() };
    }
}
