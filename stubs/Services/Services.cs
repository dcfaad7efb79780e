// Stand-ins for the servers the app calls, on one loopback port: the app's share server (its access signature),
// the blob store it uploads to, bit.ly's shortener and SkyDrive for the Live SDK stand-in. What they are sent is
// kept in a folder: blobs under pictures/, SkyDrive files under skydrive/ with their ids in skydrive.txt, short links in
// links.txt; a later launch carries on from what the folder holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;

namespace Services
{
    public class LoopbackServices
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder;
        readonly string uploadsOff;
        readonly string signature = "?sv=2012-02-12&sig=" + Guid.NewGuid().ToString("N");
        readonly Dictionary<string, string> shortLinks;
        readonly Dictionary<string, string> fileIds;

        /// <param name="folder">Where the uploads are kept.</param>
        /// <param name="uploadsOff">When given, the share server answers that uploads are off, with this message.</param>
        public LoopbackServices(string folder, string uploadsOff)
        {
            this.folder = folder;
            this.uploadsOff = uploadsOff;
            shortLinks = Load("links.txt");
            fileIds = Load("skydrive.txt");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = new Uri("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
            probe.Stop();
            listener.Prefixes.Add(Address.ToString());
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Uri Address { get; private set; }

        /// <summary>
        /// Raised after each answer.
        /// </summary>
        public event Action Answered;

        void Serve()
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    Write(context.Response, "text/plain", ex.Message);
                }
                if (Answered != null)
                    Answered();
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            if (request.HttpMethod == "GET" && path == "/timelapsepro/sas.xml")
            {
                var value = uploadsOff == null ? signature : "";
                Write(response, "text/xml", "<sas value=\"" + SecurityElement.Escape(value) + "\" message=\"" + SecurityElement.Escape(uploadsOff ?? "") + "\" />");
            }
            else if (request.HttpMethod == "PUT" && path.StartsWith("/pictures/"))
            {
                if (uploadsOff != null || request.Url.Query != signature)
                {
                    response.StatusCode = 403;
                    Write(response, "text/plain", "Signature not valid");
                    return;
                }
                Save("pictures", path.Substring(10), request.InputStream);
                response.StatusCode = 201;
                Write(response, "text/plain", "");
            }
            else if (request.HttpMethod == "GET" && path == "/v3/shorten" && query["format"] == "txt")
            {
                Write(response, "text/plain", Number(shortLinks, "links.txt", query["longUrl"], n => "http://j.mp/" + Convert.ToString(1000 + n, 16)));
            }
            else if (request.HttpMethod == "PUT" && path.StartsWith("/v5.0/me/skydrive/files/"))
            {
                var name = Uri.UnescapeDataString(path.Substring(24));
                var id = Number(fileIds, "skydrive.txt", name, n => "file." + (n + 1));
                Save("skydrive", name, request.InputStream);
                Write(response, "application/json", "{\"id\": \"" + id + "\", \"name\": \"" + name + "\"}");
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("/v5.0/file.") && path.EndsWith("/shared_read_link"))
            {
                var id = path.Split('/')[2];
                Write(response, "application/json", "{\"link\": \"https://skydrive.live.com/redir?resid=" + id + "\"}");
            }
            else
            {
                response.StatusCode = 404;
                Write(response, "text/plain", "Not found");
            }
        }

        /// <summary>
        /// Reads a list of "number key" lines, keyed by what was numbered.
        /// </summary>
        Dictionary<string, string> Load(string list)
        {
            var numbers = new Dictionary<string, string>();
            var path = Path.Combine(folder, list);
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path))
                {
                    var pair = line.Split(new[] { ' ' }, 2);
                    numbers[pair[1]] = pair[0];
                }
            return numbers;
        }

        /// <summary>
        /// The number a key has in the list, or the next one, added to the list.
        /// </summary>
        string Number(Dictionary<string, string> numbers, string list, string key, Func<int, string> make)
        {
            lock (numbers)
            {
                if (!numbers.ContainsKey(key))
                {
                    numbers[key] = make(numbers.Count);
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, list), numbers[key] + " " + key + "\n");
                }
                return numbers[key];
            }
        }

        void Save(string kind, string name, Stream body)
        {
            var path = Path.Combine(folder, kind, Path.GetFileName(name));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
                body.CopyTo(file);
        }

        static void Write(HttpListenerResponse response, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
