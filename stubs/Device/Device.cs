// Stand-in for the network device: serves /cgi-bin/stw.cgi over HTTP on 127.0.0.1 and keeps
// what was installed in memory. Start: dotnet run --project stubs/Device -- PORT
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

public sealed class Device
{
    static readonly string[] Names = { "CA", "ClientCerti", "ClientKey" };
    readonly HttpListener _listener = new HttpListener();

    /// <summary>Item 1 to 3: the length that was sent and the decoded text.</summary>
    public ConcurrentDictionary<int, (int Length, string Data)> Items { get; } = new ConcurrentDictionary<int, (int, string)>();

    public Device(int port)
    {
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        new Device(int.Parse(args[0]));
        Console.WriteLine("Device listening on http://127.0.0.1:" + args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Stop() => _listener.Close();

    void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = _listener.GetContext(); }
            catch (HttpListenerException) { return; }
            string reply = "";
            try { reply = Answer(context); }
            catch (Exception)
            {
                context.Response.StatusCode = 400;
                Console.WriteLine("Device: 400 for a body it can't read");
            }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    string Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        if (request.Url.AbsolutePath != "/cgi-bin/stw.cgi")
        {
            context.Response.StatusCode = 404;
            return "";
        }
        if (request.HttpMethod == "GET")
        {
            var status = new StringBuilder();
            for (int n = 1; n <= 3; n++) status.Append(Names[n - 1] + "=" + (Items.ContainsKey(n) ? 1 : 0) + "\n");
            Console.WriteLine("Device: status " + status.ToString().Replace('\n', ' '));
            return status.ToString();
        }
        XElement message = XElement.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
        int item = (int)message.Element("PublicCertType");
        if (item < 1 || item > 3) throw new FormatException();
        if (message.Name == "SetData802Dot1x")
        {
            Items[item] = ((int)message.Element("CertLength"), HttpUtility.UrlDecode(message.Element("CertData").Value));
            Console.WriteLine("Device: installed " + Names[item - 1] + ", length " + Items[item].Length);
        }
        else if (message.Name == "RemoveData802Dot1x")
        {
            Items.TryRemove(item, out _);
            Console.WriteLine("Device: removed " + Names[item - 1]);
        }
        else throw new FormatException();
        return "";
    }
}
