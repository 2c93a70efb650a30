// Stand-in for the home page's server and the video site's thumbnail API, on 127.0.0.1 at the port
// given as its argument. Its data lie beside it: videos.tsv (video id and title, one video a line),
// version.txt, and thumbnail.png, the blank placeholder served as every known video's image.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public static class Server
{
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Console.WriteLine($"[server] listening on http://127.0.0.1:{args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port)
    {
        string dir = AppContext.BaseDirectory;
        var videos = File.ReadAllLines(Path.Combine(dir, "videos.tsv")).Where(l => l.Trim() != "").Select(l => l.Split('\t')).ToDictionary(v => v[0], v => v[1]);
        string version = File.ReadAllText(Path.Combine(dir, "version.txt"));
        byte[] thumbnail = File.ReadAllBytes(Path.Combine(dir, "thumbnail.png"));
        string root = $"http://127.0.0.1:{port}";

        var listener = new HttpListener();
        listener.Prefixes.Add(root + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                string path = context.Request.Url.AbsolutePath;
                string id = Path.GetFileNameWithoutExtension(path);
                int status = 200;
                byte[] body = null;
                if (path == "/public/version.txt")
                {
                    body = Encoding.UTF8.GetBytes(version);
                }
                else if (path == "/public/videos.txt")
                {
                    body = Encoding.UTF8.GetBytes(string.Join("\n", videos.Keys) + "\n");
                }
                else if (path.StartsWith("/api/getthumbinfo/"))
                {
                    string xml = videos.TryGetValue(id, out string title)
                        ? $"<thumb_response status=\"ok\"><thumb><video_id>{id}</video_id><title>{SecurityElement.Escape(title)}</title><thumbnail_url>{root}/thumb/{id}.png</thumbnail_url></thumb></thumb_response>"
                        : $"<thumb_response status=\"fail\"><error><code>NOT_FOUND</code><description>no video {SecurityElement.Escape(id)}</description></error></thumb_response>";
                    body = Encoding.UTF8.GetBytes(xml);
                }
                else if (path.StartsWith("/thumb/") && videos.ContainsKey(id))
                {
                    body = thumbnail;
                }
                else
                {
                    status = 404;
                }

                Console.WriteLine($"[server] GET {path} {status}");
                context.Response.StatusCode = status;
                if (body != null) context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
        return listener;
    }
}
