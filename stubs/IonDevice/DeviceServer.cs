// Stand-in for an ALTETIX Secure Display Station (SDS): a device that can't be had here. It
// serves the ION API over HTTP on a loopback address and does the work of each command that the
// IonApi client sends, from its own parameter store, user list and open-platform data file. It
// decodes no video and drives no display.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace IonDevice
{
    public class DeviceUser
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string Role { get; set; }
    }

    public class DeviceRequest
    {
        public string Method { get; set; }
        public string Target { get; set; }
        public NameValueCollection Headers { get; } = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public byte[] Body { get; set; }

        public string Path => Target.Split('?')[0];
        public NameValueCollection Query => HttpUtility.ParseQueryString(Target.Contains("?") ? Target.Substring(Target.IndexOf('?') + 1) : "");
    }

    public class DeviceResponse
    {
        public string Status { get; set; } = "200 OK";
        public NameValueCollection Headers { get; } = new NameValueCollection();
        public byte[] Body { get; private set; } = new byte[0];

        public void Set(string contentType, byte[] body)
        {
            Headers["Content-Type"] = contentType;
            Body = body;
        }
    }

    public class DeviceServer
    {
        private const string c_Realm = "ION";
        private const string c_EventBoundary = "ionboundary";
        private static readonly string[] s_Roles = { "User", "Poweruser", "Superuser", "Administrator", "System" };

        private readonly TcpListener m_Listener;
        private readonly object m_Lock = new object();
        private readonly List<DeviceUser> m_Users = new List<DeviceUser>();
        private readonly HashSet<string> m_Nonces = new HashSet<string>();
        private readonly Dictionary<string, byte[]> m_Snapshots = new Dictionary<string, byte[]>();
        private readonly HashSet<string> m_AddedKeys = new HashSet<string>();
        private readonly HashSet<string> m_ActivatedDevices = new HashSet<string>();
        private readonly List<Subscriber> m_Subscribers = new List<Subscriber>();
        private readonly XElement m_OpenPlatform;
        private readonly DateTime m_Started = DateTime.UtcNow;
        private int m_NextUserId = 1;

        public ParameterStore Parameters { get; }
        public string Passphrase { get; }
        public int Port { get; }

        /// <summary>
        /// Uploaded files (checkin, oempackage, updatefirmware) by command and file name.
        /// </summary>
        public ConcurrentDictionary<string, byte[]> Uploads { get; } = new ConcurrentDictionary<string, byte[]>();

        public DeviceServer(int port, string model = "R200", string firmwareVersion = "6.8.4.0", int displayOutputCount = 3,
                            string user = "admin", string password = "admin", string passphrase = null)
        {
            Port = port;
            Passphrase = passphrase;
            Parameters = new ParameterStore(model, "SDS" + (1000 + port), firmwareVersion, displayOutputCount);
            m_Users.Add(new DeviceUser { Id = m_NextUserId++, Name = user, Password = password, Role = "Administrator" });
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "openplatform.xml");
            m_OpenPlatform = XElement.Load(dataFile);
            m_Listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            m_Listener.Start();
            var thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient connection;
                    try
                    {
                        connection = m_Listener.AcceptTcpClient();
                    }
                    catch
                    {
                        // Stop ends the wait for the next connection.
                        return;
                    }
                    // A thread of its own, as a kept-alive connection waits for its next request.
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            lock (m_Lock)
                foreach (Subscriber subscriber in m_Subscribers)
                    subscriber.Events.CompleteAdding();
            m_Listener.Stop();
        }

        /// <summary>
        /// One HTTP/1.1 connection: requests one after the other until the client closes it. A
        /// request with no Content-Length has no body.
        /// </summary>
        private void Serve(TcpClient connection)
        {
            using (connection)
            using (NetworkStream stream = connection.GetStream())
            {
                try
                {
                    while (true)
                    {
                        string requestLine = ReadLine(stream);
                        if (string.IsNullOrEmpty(requestLine))
                            return;
                        var request = new DeviceRequest();
                        string[] words = requestLine.Split(' ');
                        request.Method = words[0];
                        request.Target = words[1];
                        string line;
                        while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                        {
                            int colon = line.IndexOf(':');
                            request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                        if (string.Equals(request.Headers["Expect"], "100-continue", StringComparison.OrdinalIgnoreCase))
                            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                        // Only a Content-Length body is read; a request sent with
                        // Transfer-Encoding: chunked is read as empty, though HTTP/1.1 servers
                        // must accept chunked bodies.
                        int length = int.Parse(request.Headers["Content-Length"] ?? "0");
                        request.Body = new byte[length];
                        for (int read = 0; read < length;)
                        {
                            int count = stream.Read(request.Body, read, length - read);
                            if (count <= 0)
                                return;
                            read += count;
                        }
                        if (!Handle(request, stream))
                            return;
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    // The client went away.
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) >= 0 && c != '\n')
                if (c != '\r')
                    line.Append((char)c);
            return c < 0 && line.Length == 0 ? null : line.ToString();
        }

        /// <summary>
        /// Answers one request; false when the connection is to be closed (the event stream).
        /// </summary>
        private bool Handle(DeviceRequest request, Stream stream)
        {
            var response = new DeviceResponse();
            try
            {
                string module = request.Path.Replace("/services/", "");
                string command = request.Query["sel"] ?? request.Query["action"] ?? "";

                DeviceUser user = Authenticate(request);
                if (user == null)
                {
                    response.Status = "401 Unauthorized";
                    response.Headers["WWW-Authenticate"] = NewChallenge();
                    response.Set("text/plain", Encoding.ASCII.GetBytes("Unauthorized"));
                }
                else
                {
                    Console.WriteLine($"{request.Method} {module} {command} ({user.Name})");
                    if (command == "events")
                    {
                        Subscribe(request, stream);
                        return false;
                    }

                    XElement reply = Execute(module, command, request, user, response);
                    if (reply != null)
                        response.Set("text/xml; charset=utf-8", XmlBytes(reply));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Request failed: " + ex.Message);
                response = new DeviceResponse { Status = "500 Internal Server Error" };
                response.Set("text/plain", Encoding.ASCII.GetBytes(ex.Message));
            }

            var head = new StringBuilder($"HTTP/1.1 {response.Status}\r\n");
            foreach (string name in response.Headers.AllKeys)
                head.Append($"{name}: {response.Headers[name]}\r\n");
            bool chunked = response.Headers["Transfer-Encoding"] == "chunked";
            head.Append(chunked ? $"\r\n{response.Body.Length:X}\r\n" : $"Content-Length: {response.Body.Length}\r\n\r\n");
            byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(response.Body, 0, response.Body.Length);
            if (chunked)
            {
                byte[] lastChunk = Encoding.ASCII.GetBytes("\r\n0\r\n\r\n");
                stream.Write(lastChunk, 0, lastChunk.Length);
            }
            return true;
        }

        /// <summary>
        /// Always written with a closing tag, which the client looks for in an event part.
        /// </summary>
        private static XElement Ok(params object[] content) => new XElement("ionrsp", new XAttribute("stat", "ok"), content, string.Empty);

        private static byte[] XmlBytes(XElement reply) =>
            Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + reply.ToString(SaveOptions.DisableFormatting));

        private static XElement Fail(int code, string text) =>
            new XElement("ionrsp", new XAttribute("stat", "fail"), new XElement("err", new XAttribute("code", code), new XAttribute("text", text)));

        private XElement Execute(string module, string command, DeviceRequest request, DeviceUser user, DeviceResponse response)
        {
            var query = request.Query;
            byte[] body = request.Body;
            XElement reply;
            switch (command)
            {
                case "paramlist":
                    return Ok(new XElement(module, Parameters.ToXml(Parameters.Select(query["params"]))));

                case "setparams":
                    List<Parameter> changes = Parameters.Set(XElement.Parse(Encoding.UTF8.GetString(body)), out string error);
                    if (error != null)
                        return Fail(2, error);
                    RaiseEvent(module, command, changes.Select((c) => new XElement("attribute", new XAttribute("name", c.FullName), c.Value)));
                    return Ok();

                case "saveparams":
                    Parameters.Save();
                    break;

                case "reloadparams":
                    Parameters.Reload();
                    break;

                case "resetparams":
                    Parameters.Reset();
                    break;

                case "echo":
                    return Ok(new XElement(module, new XElement("echo", new XElement("param", query["text"]))));

                case "healthstatus":
                    return Ok(new XElement(module, new XElement("healthstatus",
                        new XElement("status", "ok"),
                        new XElement("uptime", (int)(DateTime.UtcNow - m_Started).TotalSeconds),
                        Parameters.Select("displayoutput_").Where((p) => p.Name == "connected")
                            .Select((p) => new XElement("displayoutput", new XAttribute("name", p.Component), new XAttribute("connected", p.Value))))));

                case "sysinfo":
                    string sysInfo = string.Join("\r\n", Parameters.Select("system.,displayoutput").Select((p) => p.FullName + "=" + p.Value));
                    response.Headers["Content-Disposition"] = $"attachment; filename=sysinfo_{Parameters["system.serialnum"]}.txt";
                    // Written as it is gathered, so it is sent in chunks with no Content-Length.
                    response.Headers["Transfer-Encoding"] = "chunked";
                    response.Set("application/octet-stream", Encoding.UTF8.GetBytes(sysInfo));
                    return null;

                case "getdisplayoutputsnapshot":
                case "getselectedtilesnapshot":
                    byte[] snapshot;
                    lock (m_Lock)
                        m_Snapshots.TryGetValue(command.Substring(3) + query["output"], out snapshot);
                    if (snapshot == null)
                        return Fail(3, "no snapshot");
                    response.Set("image/jpeg", snapshot);
                    return null;

                case "setdisplayoutputsnapshot":
                case "setselectedtilesnapshot":
                    lock (m_Lock)
                        m_Snapshots[command.Substring(3) + query["output"]] = body;
                    break;

                case "users":
                    lock (m_Lock)
                        return Ok(new XElement(module, new XElement("users", m_Users.Select((u) =>
                            new XElement("user", new XAttribute("id", u.Id), new XAttribute("name", u.Name), new XAttribute("role", u.Role))))));

                case "currentuser":
                    return Ok(new XElement(module, new XElement("user", new XAttribute("name", user.Name), new XAttribute("role", user.Role))));

                case "adduser":
                    XElement newUser = XElement.Parse(Encoding.UTF8.GetString(body)).Element("users")?.Element("user");
                    string role = s_Roles.FirstOrDefault((r) => string.Equals(r, (string)newUser?.Attribute("role"), StringComparison.OrdinalIgnoreCase));
                    lock (m_Lock)
                    {
                        if (newUser == null || role == null || string.IsNullOrEmpty((string)newUser.Attribute("password"))
                            || m_Users.Any((u) => u.Name == (string)newUser.Attribute("name")))
                            return Fail(2, "invalid user");
                        m_Users.Add(new DeviceUser { Id = m_NextUserId++, Name = (string)newUser.Attribute("name"), Password = (string)newUser.Attribute("password"), Role = role });
                    }
                    break;

                case "removeuser":
                    string removedName = (string)XElement.Parse(Encoding.UTF8.GetString(body)).Element("users")?.Element("user")?.Attribute("name");
                    lock (m_Lock)
                        if (m_Users.RemoveAll((u) => u.Name == removedName) == 0)
                            return Fail(3, "unknown user");
                    break;

                case "checkin":
                case "oempackage":
                case "updatefirmware":
                    if (command == "oempackage" && query["command"] == "remove")
                    {
                        foreach (string key in Uploads.Keys.Where((k) => k.StartsWith("oempackage/")).ToList())
                            Uploads.TryRemove(key, out byte[] removed);
                        Console.WriteLine("oempackage removed");
                        break;
                    }
                    string fileName = query["name"];
                    byte[] content = body;
                    if ((request.Headers["Content-Type"] ?? "").StartsWith("multipart/form-data"))
                        content = ReadUploadedFile(request.Headers["Content-Type"], body, out fileName);
                    if (string.IsNullOrEmpty(fileName))
                        return Fail(2, "no file");
                    Uploads[command + "/" + fileName] = content;
                    Console.WriteLine($"{command}: {fileName} ({content.Length} bytes)" + (command == "oempackage" ? " oem id " + request.Headers["x-oem-id"] : ""));
                    break;

                case "validatesecuritykey":
                case "addsecuritykey":
                case "removesecuritykey":
                case "organizationsinfo":
                case "devicesinfo":
                case "activatedevice":
                case "deactivatedevice":
                case "deviceactivationinfo":
                    reply = ExecuteOpenPlatform(module, command, query, body);
                    if (reply.Attribute("stat").Value == "ok")
                        RaiseEvent(module, command, reply.Elements().Elements());
                    return reply;

                default:
                    return Fail(1, "unknown command " + command);
            }

            RaiseEvent(module, command, null);
            return Ok();
        }

        /// <summary>
        /// The one File1 part of a multipart/form-data upload.
        /// </summary>
        private static byte[] ReadUploadedFile(string contentType, byte[] body, out string fileName)
        {
            string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim();
            string text = Encoding.GetEncoding(28591).GetString(body);
            int headerEnd = text.IndexOf("\r\n\r\n");
            fileName = Regex.Match(text.Substring(0, Math.Max(headerEnd, 0)), "filename=\"([^\"]*)\"").Groups[1].Value;
            int end = text.IndexOf("\r\n" + boundary, headerEnd + 4);
            if (headerEnd < 0 || end < 0)
            {
                fileName = null;
                return new byte[0];
            }
            return body.Skip(headerEnd + 4).Take(end - headerEnd - 4).ToArray();
        }

        private XElement ExecuteOpenPlatform(string module, string command, NameValueCollection query, byte[] body)
        {
            XElement request = body.Length > 0 ? XElement.Parse(Encoding.UTF8.GetString(body)) : null;
            string securityKey = query["securitykey"] ?? (string)request?.Element("securitykey");
            string organizationId = query["organizationid"] ?? (string)request?.Element("organizationid");
            var organizations = m_OpenPlatform.Elements("organization");
            XElement organization = securityKey != null
                ? organizations.FirstOrDefault((o) => (string)o.Attribute("securitykey") == securityKey)
                : organizations.FirstOrDefault((o) => (string)o.Attribute("id") == organizationId);
            bool added;
            lock (m_Lock)
                added = organization != null && m_AddedKeys.Contains((string)organization.Attribute("securitykey"));

            Func<XElement, XElement> info = (o) => new XElement("organization", new XAttribute("id", (string)o.Attribute("id")), new XAttribute("name", (string)o.Attribute("name")));
            switch (command)
            {
                case "validatesecuritykey":
                    return organization == null ? Fail(4, "invalid security key") : Ok(new XElement(module, info(organization)));

                case "addsecuritykey":
                    if (organization == null)
                        return Fail(4, "invalid security key");
                    lock (m_Lock)
                        m_AddedKeys.Add(securityKey);
                    return Ok(new XElement(module, info(organization)));

                case "removesecuritykey":
                    if (!added)
                        return Fail(3, "security key not added");
                    lock (m_Lock)
                        m_AddedKeys.Remove((string)organization.Attribute("securitykey"));
                    return Ok(new XElement(module, info(organization)));

                case "organizationsinfo":
                    if (securityKey != null || organizationId != null)
                        return organization == null || (securityKey == null && !added) ? Fail(3, "unknown organization") : Ok(new XElement(module, new XElement("organizations", info(organization))));
                    lock (m_Lock)
                        return Ok(new XElement(module, new XElement("organizations",
                            organizations.Where((o) => m_AddedKeys.Contains((string)o.Attribute("securitykey"))).Select(info).ToList())));
            }

            if (!added)
                return Fail(3, "unknown organization");
            string deviceId = query["deviceid"];
            var devices = organization.Elements("device").Where((d) => deviceId == null || (string)d.Attribute("id") == deviceId).ToList();
            if (devices.Count == 0)
                return Fail(3, "unknown device");

            lock (m_Lock)
            {
                if (command == "activatedevice")
                    m_ActivatedDevices.Add(deviceId);
                else if (command == "deactivatedevice")
                    m_ActivatedDevices.Remove(deviceId);

                bool withSources = string.Equals(query["includevideosources"], "true", StringComparison.OrdinalIgnoreCase);
                return Ok(new XElement(module, new XElement("devices", devices.Select((d) =>
                    new XElement("device", new XAttribute("id", (string)d.Attribute("id")), new XAttribute("name", (string)d.Attribute("name")),
                        new XAttribute("activated", m_ActivatedDevices.Contains((string)d.Attribute("id")) ? "true" : "false"),
                        command == "devicesinfo" && withSources ? d.Elements("videosource").Select((v) => new XElement(v)) : null)).ToList())));
            }
        }

        #region Digest authentication

        private string NewChallenge()
        {
            string nonce = Guid.NewGuid().ToString("N");
            lock (m_Lock)
                m_Nonces.Add(nonce);
            // Each nonce is kept for the server's whole life and is never answered as stale, so
            // one challenge serves any number of requests; RFC 7616 lets a server retire nonces
            // and reply with stale=true.
            return $"Digest realm=\"{c_Realm}\", qop=\"auth\", nonce=\"{nonce}\", opaque=\"{Port}\", algorithm=MD5";
        }

        /// <summary>
        /// The user whose Digest response (MD5, qop auth or none) fits a nonce this device gave
        /// out; the secret is the password, or password:passphrase when a passphrase is set.
        /// </summary>
        private DeviceUser Authenticate(DeviceRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                return null;

            var values = new Dictionary<string, string>();
            foreach (Match match in Regex.Matches(header.Substring(7), "(\\w+)=(\"([^\"]*)\"|[^,\\s]*)"))
                values[match.Groups[1].Value.ToLowerInvariant()] = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[2].Value;

            values.TryGetValue("username", out string name);
            values.TryGetValue("nonce", out string nonce);
            values.TryGetValue("uri", out string uri);
            values.TryGetValue("response", out string response);
            values.TryGetValue("qop", out string qop);
            values.TryGetValue("nc", out string nc);
            values.TryGetValue("cnonce", out string cnonce);

            DeviceUser user;
            lock (m_Lock)
            {
                if (nonce == null || !m_Nonces.Contains(nonce))
                    return null;
                user = m_Users.FirstOrDefault((u) => u.Name == name);
            }
            if (user == null || uri == null || response == null)
                return null;

            string secret = string.IsNullOrEmpty(Passphrase) ? user.Password : user.Password + ":" + Passphrase;
            string ha1 = Md5($"{user.Name}:{c_Realm}:{secret}");
            string ha2 = Md5($"{request.Method}:{uri}");
            // MD5 is used whatever algorithm the client names, and nc goes into the hash with no
            // check that it grows between requests, a check RFC 7616 leaves to the server.
            string expected = string.IsNullOrEmpty(qop) ? Md5($"{ha1}:{nonce}:{ha2}") : Md5($"{ha1}:{nonce}:{nc}:{cnonce}:{qop}:{ha2}");
            return string.Equals(expected, response, StringComparison.OrdinalIgnoreCase) ? user : null;
        }

        private static string Md5(string value)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(value)).Select((b) => b.ToString("x2")));
        }

        #endregion

        #region Events

        private class Subscriber
        {
            public HashSet<string> Names { get; } = new HashSet<string>();
            public BlockingCollection<XElement> Events { get; } = new BlockingCollection<XElement>();
        }

        private void RaiseEvent(string module, string command, IEnumerable<XElement> inner)
        {
            lock (m_Lock)
            {
                foreach (Subscriber subscriber in m_Subscribers.Where((s) => s.Names.Contains(command)))
                {
                    subscriber.Events.TryAdd(new XElement("event",
                        new XAttribute("timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")),
                        new XAttribute("source", module), new XAttribute("type", command), inner?.Select((e) => new XElement(e))));
                }
            }
        }

        /// <summary>
        /// Streams the subscribed events as multipart/x-mixed-replace parts, and a part with no
        /// event every heartbeat seconds, until the client goes away.
        /// </summary>
        private void Subscribe(DeviceRequest request, Stream stream)
        {
            var subscriber = new Subscriber();
            foreach (string key in request.Query.AllKeys.Where((k) => k != null && k.StartsWith("subs_")))
            {
                string[] subscription = request.Query[key].Split('=');
                if (subscription.Length < 2 || subscription[1] == "on")
                    subscriber.Names.Add(subscription[0]);
            }
            int.TryParse(request.Query["heartbeat"], out int heartbeat);
            lock (m_Lock)
                m_Subscribers.Add(subscriber);

            try
            {
                // No length: the stream ends when the connection closes.
                byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary={c_EventBoundary}\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                WritePart(stream, Ok());
                while (!subscriber.Events.IsCompleted)
                {
                    XElement ev;
                    if (!subscriber.Events.TryTake(out ev, heartbeat > 0 ? heartbeat * 1000 : Timeout.Infinite))
                        ev = null;
                    if (ev != null || heartbeat > 0)
                        WritePart(stream, ev == null ? Ok() : Ok(new XElement("system.ion", ev)));
                }
            }
            catch
            {
                // The client closed the stream.
            }
            finally
            {
                lock (m_Lock)
                    m_Subscribers.Remove(subscriber);
            }
        }

        private static void WritePart(Stream stream, XElement reply)
        {
            byte[] xml = XmlBytes(reply);
            byte[] header = Encoding.ASCII.GetBytes($"--{c_EventBoundary}\r\nContent-Type: text/xml\r\nContent-Length: {xml.Length}\r\n\r\n");
            byte[] part = header.Concat(xml).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            stream.Write(part, 0, part.Length);
            stream.Flush();
        }

        #endregion
    }
}
