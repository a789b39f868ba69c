// Stand-in for the TelriTix sync API: serves every file of a data folder as one zip at {prefix}api/sync.
//
// Sample data in data/ (live: 2000-01-01..2099-12-31; expired: ends 2001-01-01; future: starts 2099-01-01):
//   Countries: United Kingdom (BackgroundImage uk.jpg), France, Germany (only expired/future elements: not offered).
//   Personae: Student and Visitor (UK, France), Staff (UK only: its France element is expired).
//   Categories, Order: Campus Life 1, Travel Info 2, Help Desk 3 (live); Old Offers 4 (only expired/future). Listed 2,4,3,1.
//   Elements: Id Name          Category     Countries Personae         State    Popular LinkType        Order
//             e1  Train Times   travel_info  UK FR     Student Visitor  live     yes     ExternalLink    3
//             e2  City Maps     travel_info  UK FR     Student Visitor  live     no      ExternalAppLink 1
//             e3  Bus Routes    Travel_Info  UK        Staff            live     yes     WebLink         2
//             e4  Student Union campus_life  UK FR     Student          live     yes     WebLink         2
//             e5  Staff Room    campus_life  UK        Staff            live     no      WebLink         1
//             e6  Library Hours CAMPUS_LIFE  UK FR     Student Visitor  live     no      ExternalLink    3
//             e7  IT Support    help_desk    UK FR     Student Visitor  live     yes     WebLink         1
//             e8  Lost Property help_desk    UK FR     all three        expired  yes     ExternalLink    2
//             e9  Winter Sale   old_offers   UK FR DE  all three        expired  yes     WebLink         1
//             e10 Summer Fair   old_offers   UK DE     all three        future   no      ExternalLink    2
//             e11 Berlin Tours  travel_info  DE        Visitor          future   yes     ExternalAppLink 4
//   Images/: campus.png travel.png helpdesk.png offers.png (categories), uk.jpg, splash.jpg, startup.png (1x1 blanks).
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SyncServer;

public sealed class Server : IDisposable // a running sync server; Dispose stops it
{
    private readonly HttpListener _listener = new HttpListener();

    private Server(string dataFolder, string prefix)
    {
        DataFolder = Path.GetFullPath(dataFolder ?? DefaultDataFolder);
        if (!Directory.Exists(DataFolder))
        {
            throw new DirectoryNotFoundException("No data folder " + DataFolder);
        }
        BaseAddress = prefix.EndsWith("/") ? prefix : prefix + "/";
        _listener.Prefixes.Add(BaseAddress);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>The data folder copied beside the program (and beside any project referencing it).</summary>
    public static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "data");
    /// <summary>The prefix listened on, e.g. "http://127.0.0.1:5080/".</summary>
    public string BaseAddress { get; }
    public string SyncUrl => BaseAddress + "api/sync";
    public string DataFolder { get; }

    /// <summary>Serves dataFolder (null: DefaultDataFolder) on prefix (null: a free port on 127.0.0.1).</summary>
    public static Server Start(string dataFolder = null, string prefix = null)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return new Server(dataFolder, prefix ?? "http://127.0.0.1:" + FreePort() + "/");
            }
            catch (HttpListenerException) when (prefix == null && attempt < 5)
            {
                // the probed port was taken before we bound it: probe again
            }
        }
    }

    public void Dispose() => _listener.Close();

    private static int FreePort()
    {
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
            {
                return; // disposed
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            var since = DateTime.MinValue;
            var known = context.Request.HttpMethod == "GET" && (path == "api/sync" || path.StartsWith("api/sync/")
                && DateTime.TryParse(Uri.UnescapeDataString(path.Substring(9)), CultureInfo.InvariantCulture,
                                     DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out since));
            if (!known)
            {
                response.StatusCode = 404;
            }
            else if (path != "api/sync" && !Files().Any(f => File.GetLastWriteTimeUtc(f) > since))
            {
                response.StatusCode = 304;
            }
            else
            {
                var zip = Zip();
                response.ContentType = "application/zip";
                response.ContentLength64 = zip.Length;
                response.OutputStream.Write(zip, 0, zip.Length);
            }
            response.Close();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Sync server: " + ex.Message);
            response.Abort();
        }
    }

    private string[] Files() => Directory.GetFiles(DataFolder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray();

    private byte[] Zip()
    {
        using var buffer = new MemoryStream();
        using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create))
        {
            foreach (var file in Files())
            {
                archive.CreateEntryFromFile(file, Path.GetRelativePath(DataFolder, file).Replace('\\', '/'));
            }
        }
        return buffer.ToArray();
    }
}

public static class Program
{
    /// <summary>Arguments: [data folder, default data beside the program] [address prefix, default http://127.0.0.1:5080/].</summary>
    public static void Main(string[] args)
    {
        var server = Server.Start(args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : "http://127.0.0.1:5080/");
        Console.WriteLine($"Sync server on {server.BaseAddress}api/sync serving {server.DataFolder}");
        Thread.Sleep(Timeout.Infinite);
    }
}
