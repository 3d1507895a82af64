// Stand-in for the outside web hosts the bot reaches (update manifests, version bytes, look-ups):
// an HTTP proxy on 127.0.0.1 that prints each request line and serves files from a folder laid
// out as <host>/<path>, with the file's time as Last-Modified; a file named <path>?<query> answers
// that query. Other requests get 404, and CONNECT (https) is refused, as no host behind it can be had.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string root = Path.GetFullPath(args.Length > 1 ? args[1] : "web");
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Log(string.Format("READY http://127.0.0.1:{0}/ serving {1}", port, root));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, root)) { IsBackground = true }.Start();
            }
        }

        static void Log(string line)
        {
            lock (Console.Out)
            {
                Console.WriteLine(line);
                Console.Out.Flush();
            }
        }

        static void Serve(TcpClient client, string root)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    string request = ReadLine(stream);
                    string host = null;
                    int length = 0;
                    for (string header = ReadLine(stream); header.Length > 0; header = ReadLine(stream))
                    {
                        string[] pair = header.Split(new[] { ':' }, 2);
                        if (pair[0].Equals("Host", StringComparison.OrdinalIgnoreCase))
                            host = pair[1].Trim();
                        if (pair[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(pair[1].Trim());
                    }
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                        read += stream.Read(body, read, length - read);
                    Log(request + (length > 0 ? " " + Encoding.UTF8.GetString(body) : ""));

                    string[] parts = request.Split(' ');
                    if (parts[0] == "CONNECT" || parts.Length < 2)
                    {
                        Answer(stream, "502 Bad Gateway", null);
                        return;
                    }
                    Uri uri = parts[1].StartsWith("/") ? new Uri("http://" + host + parts[1]) : new Uri(parts[1]);
                    string file = Path.Combine(root, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/')) + uri.Query);
                    bool found = File.Exists(file);
                    // A HEAD request gets the file body too in this stub, unlike HTTP hosts, which
                    // send the headers only.
                    Answer(stream, found ? "200 OK" : "404 Not Found", found ? File.ReadAllBytes(file) : null,
                        found ? File.GetLastWriteTimeUtc(file).ToString("r") : null);
                }
                catch (Exception ex)
                {
                    Log("error: " + ex.Message);
                }
            }
        }

        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                if (b != '\r')
                    line.Append((char)b);
            return line.ToString();
        }

        static void Answer(Stream stream, string status, byte[] content, string modified = null)
        {
            content = content ?? Encoding.ASCII.GetBytes(status);
            byte[] head = Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.0 {0}\r\nContent-Length: {1}\r\n{2}Connection: close\r\n\r\n", status, content.Length,
                modified != null ? "Last-Modified: " + modified + "\r\n" : ""));
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
        }
    }
}
