// Stand-in for the control server and the package server, which can't be had here: one small
// HTTP server on 127.0.0.1. Usage: Server.exe <port> <folder>
//   .../v2/servlet/DeviceInit  {"result":1,"args":{"device_mark":...},"ts":<now in ms>}
//   .../v1/qqCheck             {"result":1}
//   anything else              the file of that name in the folder, a Range request answered with 206
// Every request is printed, path and query decoded.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

class Server
{
    static string folder;

    static void Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        folder = args[1];
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args[0]));
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:{0}, serving {1}", args[0], folder);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Answer(context));
        }
    }

    static void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        string path = request.Url.AbsolutePath;
        Console.WriteLine("{0} {1}", request.HttpMethod, Uri.UnescapeDataString(request.Url.PathAndQuery));
        try
        {
            if (path.EndsWith("/v2/servlet/DeviceInit"))
            {
                string mark = request.QueryString["device_mark"];
                if (string.IsNullOrEmpty(mark))
                {
                    mark = Guid.NewGuid().ToString("N");
                }
                long ts = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                Write(response, 200, Encoding.UTF8.GetBytes(string.Format("{{\"result\":1,\"args\":{{\"device_mark\":\"{0}\"}},\"ts\":{1}}}", mark, ts)));
            }
            else if (path.EndsWith("/v1/qqCheck"))
            {
                Write(response, 200, Encoding.UTF8.GetBytes("{\"result\":1}"));
            }
            else
            {
                string file = Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/'));
                if (!File.Exists(file))
                {
                    Write(response, 404, new byte[0]);
                    return;
                }
                byte[] content = File.ReadAllBytes(file);
                string range = request.Headers["Range"];
                // Only the open-ended form "bytes=N-" gets 206. Any other Range header is ignored
                // and the whole file is sent with 200.
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
                {
                    int from = int.Parse(range.Substring(6, range.Length - 7));
                    response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, content.Length - 1, content.Length));
                    byte[] rest = new byte[content.Length - from];
                    Array.Copy(content, from, rest, 0, rest.Length);
                    Write(response, 206, rest);
                }
                else
                {
                    Write(response, 200, content);
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
            response.Abort();
        }
    }

    static void Write(HttpListenerResponse response, int status, byte[] body)
    {
        response.StatusCode = status;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }
}
