// Stand-in for the app's update server (not available here): answers UpdateCheck.ashx ("1" when a
// newer package than the asked version exists) and UpdateDownload.ashx (the newest package, with
// Content-Length) from a folder of package files named <package>_<version code>.apk. It listens on
// loopback and takes the app's requests as an HTTP proxy would (absolute URIs), or plain paths.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace UpdateServerStandIn
{
    /// <summary>
    /// Serves each loopback connection on its own task, reading the request line and skipping
    /// headers up to the blank line. It resolves the target against a localhost base, so
    /// proxy-style absolute URIs and bare paths both work, and answers from Newest, which ranks
    /// files by the number after the last underscore, counting an unparsable one as -1. Every reply
    /// closes the connection, and Dispose ends AcceptLoop by making the pending accept throw.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        private readonly TcpListener m_tlListener;
        private readonly string m_strFolder;

        public UpdateServer(int intPort, string strFolder)
        {
            m_strFolder = strFolder;
            m_tlListener = new TcpListener(IPAddress.Loopback, intPort);
            m_tlListener.Start();
            Port = ((IPEndPoint)m_tlListener.LocalEndpoint).Port;
            _ = AcceptLoop();
        }

        public int Port { get; }

        public void Dispose() => m_tlListener.Stop();

        /// <summary>The newest package file for the package, and its version code; null when there is none.</summary>
        public (string Path, int Version)? Newest(string strPackage) => Directory.GetFiles(m_strFolder, "*.apk")
            .Select(f => (Path: f, Name: System.IO.Path.GetFileNameWithoutExtension(f)))
            .Where(f => f.Name.LastIndexOf('_') > 0 && f.Name.Substring(0, f.Name.LastIndexOf('_')) == strPackage)
            .Select(f => (f.Path, Version: int.TryParse(f.Name.Substring(f.Name.LastIndexOf('_') + 1), out int v) ? v : -1))
            .OrderByDescending(f => f.Version)
            .Cast<(string, int)?>()
            .FirstOrDefault();

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await m_tlListener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string strRequest = await reader.ReadLineAsync();
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                {
                }
                string[] parts = strRequest?.Split(' ') ?? Array.Empty<string>();
                if (parts.Length < 2) return;

                var uri = new Uri(new Uri("http://localhost/"), parts[1]);
                var query = HttpUtility.ParseQueryString(uri.Query);
                (string Path, int Version)? newest = query["package"] == null ? null : Newest(query["package"]);

                byte[] abytBody;
                string strStatus = "200 OK", strType = "text/plain";
                switch (uri.AbsolutePath)
                {
                    case "/AndroidUpdate/UpdateCheck.ashx":
                        bool blnNewer = newest != null && int.TryParse(query["version"], out int intVersion) && newest.Value.Version > intVersion;
                        abytBody = Encoding.UTF8.GetBytes(blnNewer ? "1" : "0");
                        break;
                    case "/AndroidUpdate/UpdateDownload.ashx" when newest != null:
                        abytBody = await File.ReadAllBytesAsync(newest.Value.Path);
                        strType = "application/vnd.android.package-archive";
                        break;
                    default:
                        strStatus = "404 Not Found";
                        abytBody = Encoding.UTF8.GetBytes("Not found");
                        break;
                }

                byte[] abytHead = Encoding.ASCII.GetBytes($"HTTP/1.1 {strStatus}\r\nContent-Type: {strType}\r\nContent-Length: {abytBody.Length}\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(abytHead);
                await stream.WriteAsync(abytBody);
            }
        }
    }
}
