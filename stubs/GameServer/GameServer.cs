// Stand-in for the game's server (the /ptsauth/ profile and save routes and the leaderboards): a plain
// in-memory HTTP server on 127.0.0.1 at a free port, with only the routes the game calls. It checks the
// request serials as the game makes them, keeps profiles, names, passwords, saves and leaderboard rows,
// and answers in the JSON the game reads, with the errors it handles. Written from the game's calls;
// not the game's server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    public class ServerProfile
    {
        public int Id;
        public string UniqueId, Name, Token, Password, SaveKey, Save;
        public HashSet<string> Devices = new HashSet<string>();
    }

    public class Server : IDisposable
    {
        public const int MaxDevices = 3;

        public readonly string Offset;
        public readonly string Url;
        public string News = string.Empty;
        public int AdConf;
        public int Special;
        public readonly List<ServerProfile> Profiles = new List<ServerProfile>();
        /// <summary>The leaderboards by their URL: the drivers' names and values.</summary>
        public readonly Dictionary<string, Dictionary<string, long>> Boards = new Dictionary<string, Dictionary<string, long>>();

        readonly HttpListener _listener = new HttpListener();

        public Server(string offset)
        {
            Offset = offset;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose() { _listener.Close(); }

        void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext c;
                try { c = _listener.GetContext(); }
                catch (Exception) { return; }
                string body = new System.IO.StreamReader(c.Request.InputStream).ReadToEnd();
                object reply;
                lock (Profiles) reply = Answer(c.Request.Url.AbsolutePath, c.Request.Url.Query.TrimStart('?') + "&" + body);
                byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
                c.Response.ContentType = "application/json";
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
        }

        static string Md5(string s) { return Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(s))); }

        static Dictionary<string, object> Error(string error, ServerProfile p = null)
        {
            Dictionary<string, object> r = p == null ? new Dictionary<string, object>() : Identity(p);
            r["status"] = "error";
            r["error"] = error;
            return r;
        }

        static Dictionary<string, object> Identity(ServerProfile p)
        {
            return new Dictionary<string, object> { { "status", "ok" }, { "id", p.Id }, { "name", p.Name }, { "uniqueid", p.UniqueId }, { "token", p.Token } };
        }

        /// <summary>The answer to a request: its path and its query and form fields (data, serial).</summary>
        object Answer(string path, string fields)
        {
            Dictionary<string, string> f = new Dictionary<string, string>();
            foreach (string kv in fields.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = kv.IndexOf('=');
                if (eq > 0) f[kv.Substring(0, eq)] = kv.Substring(eq + 1);
            }
            Dictionary<string, JsonElement> d = new Dictionary<string, JsonElement>();
            if (f.ContainsKey("data"))
            {
                string json = Encoding.UTF8.GetString(Convert.FromBase64String(f["data"]));
                if (!f.ContainsKey("serial") || Md5(Offset + "SS" + json + Offset) != f["serial"]) return Error("errSerial");
                d = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json);
            }
            string[] parts = path.Trim('/').Split('/');
            if (parts[0] != "ptsauth") return Board(parts);
            switch (parts[1])
            {
                case "info":
                    return new Dictionary<string, object> { { "status", "ok" }, { "data", News }, { "adconf", AdConf }, { "special", Special } };
                case "upgrade":
                    ServerProfile up = ById(d);
                    if (up == null) return Error("errNotAvailable");
                    if (string.IsNullOrEmpty(up.UniqueId)) up.UniqueId = Guid.NewGuid().ToString("N");
                    return new Dictionary<string, object> { { "status", "ok" }, { "id", up.Id }, { "uniqueid", up.UniqueId } };
                case "save":
                    return SaveProfile(d);
                case "getsave":
                    ServerProfile gp = ById(d);
                    if (gp == null || gp.SaveKey == null || gp.SaveKey != Str(d, "savekey")) return Error("errNoAccess");
                    if (gp.Save == null) return Error("errNotAvailable");
                    return WithSave(new Dictionary<string, object> { { "status", "ok" } }, gp);
                case "putsave":
                    ServerProfile pp = ById(d);
                    if (pp == null || pp.SaveKey == null) return Error("errNotAvailable");
                    string save = Str(d, "save");
                    if (Md5(Offset + pp.SaveKey + save + Offset) != Str(d, "ss")) return Error("errSaveSerial");
                    pp.Save = save;
                    return new Dictionary<string, object> { { "status", "ok" } };
            }
            return Error("errNotFound");
        }

        static string Str(Dictionary<string, JsonElement> d, string key)
        {
            return d.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;
        }

        ServerProfile ById(Dictionary<string, JsonElement> d)
        {
            int id = d.TryGetValue("id", out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : 0;
            return Profiles.FirstOrDefault(p => p.Id == id);
        }

        Dictionary<string, object> WithSave(Dictionary<string, object> r, ServerProfile p)
        {
            r["savekey"] = p.SaveKey;
            if (p.Save != null)
            {
                r["save"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(p.Save));
                r["ss"] = Md5(Offset + "SS" + p.Save + Offset);
            }
            return r;
        }

        /// <summary>Registers the device's profile, names it, sets its password, or hands over the
        /// profile of that name to whoever gives its password.</summary>
        object SaveProfile(Dictionary<string, JsonElement> d)
        {
            string uid = Str(d, "uniqueid"), name = Str(d, "name"), password = Str(d, "password");
            ServerProfile p = string.IsNullOrEmpty(uid) ? null : Profiles.FirstOrDefault(x => x.UniqueId == uid);
            if (p == null)
            {
                p = new ServerProfile { Id = Profiles.Count + 1, UniqueId = Guid.NewGuid().ToString("N"), Token = Guid.NewGuid().ToString("N") };
                p.Name = "Driver" + p.Id;
                Profiles.Add(p);
                Rename(null, p.Name);
            }
            if (name != null && name != p.Name)
            {
                ServerProfile other = Profiles.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (other != null)
                {
                    if (string.IsNullOrEmpty(password)) return Error("errNameNotAvailable", p);
                    if (other.Password != password) return Error("errNoAccess", p);
                    other.Devices.Add(Str(d, "device"));
                    if (other.Devices.Count > MaxDevices) return Error("errNoDeviceSlots", p);
                    return WithSave(Identity(other), other);
                }
                Rename(p.Name, name);
                p.Name = name;
            }
            if (string.IsNullOrEmpty(password)) return Identity(p);
            p.Password = password;
            p.Devices.Add(Str(d, "device"));
            if (p.SaveKey == null) p.SaveKey = Guid.NewGuid().ToString("N");
            Dictionary<string, object> r = Identity(p);
            r["savekey"] = p.SaveKey;
            return r;
        }

        /// <summary>Every profile is on every board, from 0; renaming carries its rows over.</summary>
        void Rename(string from, string to)
        {
            foreach (Dictionary<string, long> rows in Boards.Values)
            {
                long v = 0;
                if (from != null && rows.TryGetValue(from, out v)) rows.Remove(from);
                rows[to] = v;
            }
        }

        /// <summary>{board}/{offset}-{count}/ answers those rows, best first; {board}/{id}/ the rows around
        /// that profile's, with their offset.</summary>
        object Board(string[] parts)
        {
            string url = "/" + string.Join("/", parts.Take(parts.Length - 1));
            if (!Boards.TryGetValue(url, out Dictionary<string, long> board)) return Error("errNotFound");
            List<object[]> rows = board.OrderByDescending(r => r.Value).ThenBy(r => r.Key).Select(r => new object[] { r.Key, r.Value }).ToList();
            string last = parts[parts.Length - 1];
            int offset, count = 24;
            int dash = last.IndexOf('-');
            if (dash > 0)
            {
                offset = int.Parse(last.Substring(0, dash));
                count = int.Parse(last.Substring(dash + 1));
            }
            else
            {
                ServerProfile p = Profiles.FirstOrDefault(x => x.Id.ToString() == last);
                int at = p == null ? -1 : rows.FindIndex(r => (string)r[0] == p.Name);
                if (at < 0) return Error("errNotFound");
                offset = Math.Max(0, at - count / 2);
            }
            return new Dictionary<string, object> { { "status", "ok" }, { "offset", offset }, { "data", rows.Skip(offset).Take(count).ToList() } };
        }
    }
}
