// Stand-in for the vendor's web service (blueworker.php) that WebWorker posts its JSON commands to. It answers
// CmdGetVersion (a positive code and the newest version when that is newer than the client's, else 0) and
// CmdSleep (waits the seconds asked, then 0). CmdGetPin belongs to the vendor's activation and sign-in service:
// it hands out no PIN and answers with an error code, for every key.
// Usage: mono WebStandIn.exe <port> [newest version]   (listens on http://127.0.0.1:<port>/)
using System.Net;
using System.Text;
using System.Text.Json;

namespace WebStandIn;

public static class Program
{
    public class Request
    {
        public string? Cmdmsg { get; set; }
        public string? Argstringresult { get; set; }
        public int Resfunccode { get; set; }
    }

    public static void Main(string[] args)
    {
        Serve("http://127.0.0.1:" + args[0] + "/", args.Length > 1 ? args[1] : "");
        Console.WriteLine("WebStandIn: http://127.0.0.1:" + args[0] + "/ (newest version: '" + (args.Length > 1 ? args[1] : "") + "')");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Starts answering on prefix; the caller stops the returned listener.</summary>
    public static HttpListener Serve(string prefix, string newestVersion)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext ctx = listener.GetContext();
                    Task.Run(() => Answer(ctx, newestVersion));
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Answer(HttpListenerContext ctx, string newestVersion)
    {
        string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
        Request req = JsonSerializer.Deserialize<Request>(body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new Request();
        var reply = new Request { Cmdmsg = req.Cmdmsg };
        switch (req.Cmdmsg)
        {
            case "CmdGetVersion":
                reply.Argstringresult = newestVersion;
                reply.Resfunccode = string.CompareOrdinal(newestVersion, req.Argstringresult) > 0 ? 1 : 0;
                break;
            case "CmdSleep":
                Thread.Sleep(int.Parse(req.Argstringresult ?? "0") * 1000);
                break;
            case "CmdGetPin":
                reply.Resfunccode = -1;
                break;
            default:
                reply.Resfunccode = -20030;
                break;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
        ctx.Response.ContentType = "application/json";
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.Close();
    }
}
