// Stand-in for the game server, written for this project (not the real server's code): the HTTP
// plumbing. Answers POSTs to /api/... with {"code":..,"message":..,"data":..} and serves the files
// the answers point at (config tables, share and head images, the APK, two small web pages).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer;

/// <summary>
/// The server: Start it, Stop or Dispose it. Requests are handled one at a time under a lock,
/// so the in-memory state needs no further locking.
/// </summary>
public sealed class Server : IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private readonly HttpListener _listener = new HttpListener();
    private readonly object _lock = new object();
    private readonly Api _api;
    private volatile bool _running;

    public int Port { get; }
    public string BaseUrl => "http://127.0.0.1:" + Port;
    /// <summary>Folder whose *.json tables are listed and served; null when none was found.</summary>
    public string ConfigDir => _api.Tables.Dir;
    /// <summary>When set, one line per request is written here.</summary>
    public TextWriter Log { get; set; }

    private Server(int port, int seed, int update, bool force, string configDir)
    {
        Port = port == 0 ? FreePort() : port;
        _api = new Api(seed, update, force, new Tables(configDir ?? FindConfigDir()), BaseUrl);
        _listener.Prefixes.Add(BaseUrl + "/");
    }

    /// <summary>
    /// Listens on 127.0.0.1:port (0 picks a free port). update and force are the version
    /// answer's fields; configDir defaults to the repository's Assets/Resources/Config.
    /// </summary>
    public static Server Start(int port, int seed, int update = 0, bool force = false, string configDir = null)
    {
        var server = new Server(port, seed, update, force, configDir);
        server._listener.Start();
        server._running = true;
        Task.Run(server.Loop);
        return server;
    }

    /// <summary>Moves the server's clock forward (a new day, time spent offline, a finished mine).</summary>
    public void Advance(TimeSpan time)
    {
        lock (_lock)
        {
            _api.Offset += time;
        }
    }

    public void Stop()
    {
        if (_running)
        {
            _running = false;
            _listener.Close();
        }
    }

    public void Dispose()
    {
        Stop();
    }

    private async Task Loop()
    {
        while (_running)
        {
            try
            {
                var ctx = await _listener.GetContextAsync();
                _ = Task.Run(() => Handle(ctx));
            }
            catch (Exception) when (_running)
            {
            }
            catch (Exception)
            {
                return;
            }
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
        int status = 404;
        string type = "text/plain";
        byte[] body = Encoding.UTF8.GetBytes("not found");
        string sms = "";
        try
        {
            if (path.StartsWith("/api/", StringComparison.Ordinal))
            {
                var form = ReadForm(ctx.Request);
                lock (_lock)
                {
                    var envelope = _api.Call(path.Substring(1), form, out bool known);
                    status = known ? 200 : 404;
                    body = Encoding.UTF8.GetBytes(envelope.ToJsonString(JsonOptions));
                    sms = path == "/api/sms/index" ? " " + _api.LastSms : "";
                }
                type = "application/json; charset=utf-8";
            }
            else if (ServeFile(path, ref type, ref body))
            {
                status = 200;
            }
        }
        catch (Exception e)
        {
            status = 500;
            body = Encoding.UTF8.GetBytes(e.Message);
        }
        try
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.OutputStream.Close();
        }
        catch (Exception)
        {
        }
        // The SMS code goes to the log, standing in for the text message the player would read.
        Log?.WriteLine(ctx.Request.HttpMethod + " " + path + " -> " + status + sms);
    }

    /// <summary>Query string plus the x-www-form-urlencoded body (as WWWForm sends it).</summary>
    private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
    {
        string text = request.Url.Query.TrimStart('?');
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            text += "&" + reader.ReadToEnd();
        }
        var form = new Dictionary<string, string>();
        foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = pair.Split('=', 2);
            form[Decode(kv[0])] = kv.Length > 1 ? Decode(kv[1]) : "";
        }
        return form;
    }

    private static string Decode(string s)
    {
        return Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    #region Files
    private bool ServeFile(string path, ref string type, ref byte[] body)
    {
        string name = Path.GetFileName(path);
        string ext = Path.GetExtension(name).ToLowerInvariant();
        string table = path.StartsWith("/config/", StringComparison.Ordinal) ? _api.Tables.Files.FirstOrDefault(f => Path.GetFileName(f) == name) : null;
        if (table != null)
        {
            type = "application/json; charset=utf-8";
            body = File.ReadAllBytes(table);
        }
        else if (path.StartsWith("/download/", StringComparison.Ordinal) && ext == ".apk")
        {
            // 256 KB standing for the update package, enough to show download progress.
            type = "application/vnd.android.package-archive";
            body = new byte[256 * 1024];
            Encoding.ASCII.GetBytes("stand-in update package of the fish game server").CopyTo(body, 0);
        }
        else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
        {
            // Any image path gets a small generated picture, so the head images handed out by
            // the login SDK stand-ins (rewritten to this server) load too.
            bool share = name.StartsWith("share", StringComparison.Ordinal);
            type = "image/png";
            body = Png(share ? 90 : 64, share ? 160 : 64, name.Aggregate(17u, (h, c) => h * 31 + c));
        }
        else if (path == "/honor.html" || path == "/invite")
        {
            bool honor = path == "/honor.html";
            string title = honor ? "荣誉殿堂" : "邀请好友";
            string text = honor ? "愿望池：每天来许个愿吧。<a href=\"closeschema://close\">关闭</a>" : "你的好友邀请你一起养鱼，下载游戏即可领取新人红包。";
            type = "text/html; charset=utf-8";
            body = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body><h1>" + title + "</h1><p>" + text + "</p></body></html>");
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>A valid RGB PNG: a two-tone diagonal pattern whose colours come from seed.</summary>
    internal static byte[] Png(int width, int height, uint seed)
    {
        byte[] a = { (byte)(seed >> 16), (byte)(seed >> 8), (byte)seed };
        byte[] b = { (byte)~a[0], (byte)~a[1], (byte)~a[2] };
        var packed = new MemoryStream();
        using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
        {
            for (int y = 0; y < height; y++)
            {
                z.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    z.Write((x + y) / 8 % 2 == 0 ? a : b, 0, 3);
                }
            }
        }
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        header[9] = 2;
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", packed.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (byte x in body)
        {
            crc ^= x;
            for (int k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
        }
        var word = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(word, data.Length);
        s.Write(word);
        s.Write(body);
        BinaryPrimitives.WriteUInt32BigEndian(word, ~crc);
        s.Write(word);
    }
    #endregion

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Assets/Resources/Config found walking up from the binaries, the working folder,
    /// then the folder this project was built from.</summary>
    private static string FindConfigDir()
    {
        string built = typeof(Server).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(m => m.Key == "ProjectDir")?.Value;
        foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), built })
        {
            for (var dir = start == null ? null : new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "Assets", "Resources", "Config");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
        }
        return null;
    }
}

/// <summary>Command line: --port N --seed N [--update N --force 0|1 --config-dir PATH].</summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var opts = new Dictionary<string, string> { ["--port"] = "5123", ["--seed"] = "1", ["--update"] = "0", ["--force"] = "0", ["--config-dir"] = null };
        for (int i = 0; i < args.Length; i += 2)
        {
            if (!opts.ContainsKey(args[i]) || i + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: GameServer --port N --seed N [--update N --force 0|1 --config-dir PATH]");
                return 2;
            }
            opts[args[i]] = args[i + 1];
        }
        using (var server = Server.Start(int.Parse(opts["--port"]), int.Parse(opts["--seed"]), int.Parse(opts["--update"]), opts["--force"] == "1", opts["--config-dir"]))
        {
            server.Log = Console.Out;
            Console.WriteLine("listening on " + server.BaseUrl);
            Console.WriteLine("config tables from " + (server.ConfigDir ?? "(none found)"));
            // Runs until killed, or until standard input closes (unless it is /dev/null, as for
            // a background job).
            if (new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null")
            {
                Thread.Sleep(Timeout.Infinite);
            }
            while (Console.In.ReadLine() != null)
            {
            }
        }
        return 0;
    }
}
