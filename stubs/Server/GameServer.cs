// Stand-in for the game's server: a small HTTP server on loopback (HttpListener on 127.0.0.1) with the
// routes that the game's own client code calls (RemoteSaves, TuningDataManager, DownloadManager,
// TrackingEventManager, TournamentDataManager). What it serves comes from its data folder:
// tuning.json, gifts.json, tournaments.json and standings/<key>.json, bundles/<name> (a folder is sent
// as a zip) and any file under /data/. What players send is kept in its keep folder (devices, saves
// per guid, claimed gifts, tournament scores, user data, tracking events, error uploads); tracking
// events and error uploads can also be read by a test through TrackingEvents and Errors. Answers that
// the client checks carry the game's message hash (the first 9 bytes of the SHA-256 of the message, in
// Base64). Receipts are answered not verified unless a test calls SetReceiptsVerified.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public class GameServer
    {
        private const int CHECKSUM_LENGTH = 12;

        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private readonly List<string> _trackingEvents = new List<string>();
        private readonly List<string> _errors = new List<string>();
        private HttpListener _listener;
        private bool _receiptsVerified;

        /// <summary>
        /// dataFolder holds what is served; keepFolder (a new temporary folder when not given) what
        /// players send. Port 0, or a port that is taken, gets a free port when started.
        /// </summary>
        public GameServer(string dataFolder, int port, string keepFolder = null)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            KeepFolder = Path.GetFullPath(keepFolder ?? Path.Combine(Path.GetTempPath(), "game-server-" + Guid.NewGuid().ToString("N")));
            Port = port;
        }

        /// <summary>The data folder copied beside the running program (stubs/Server/data); a test may set another.</summary>
        public static string DefaultDataFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "ServerData");

        /// <summary>The server's clock, in UTC: the wall clock, unless whoever runs the game sets it to follow the game's own clock.</summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

        public string DataFolder { get; private set; }
        public string KeepFolder { get; private set; }
        public int Port { get; private set; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        /// <summary>
        /// The port of the default (Prod) address in the game's server setting
        /// (Resources/ServerSettings.txt: one "ServerType address" a line).
        /// </summary>
        public static int PortFromSettings(string settingsFile)
        {
            foreach (string line in File.ReadAllLines(settingsFile))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && parts[0] == "Prod")
                {
                    return new Uri(parts[1]).Port;
                }
            }
            throw new InvalidDataException("no Prod address in " + settingsFile);
        }

        /// <summary>Each tracking event received, as JSON, in order.</summary>
        public List<string> TrackingEvents
        {
            get { lock (_lock) { return new List<string>(_trackingEvents); } }
        }

        /// <summary>Each error upload received (its JSON), in order.</summary>
        public List<string> Errors
        {
            get { lock (_lock) { return new List<string>(_errors); } }
        }

        /// <summary>Only a test calls this: receipts are answered verified from now on (or not again).</summary>
        public void SetReceiptsVerified(bool verified)
        {
            _receiptsVerified = verified;
        }

        public void Start()
        {
            Directory.CreateDirectory(KeepFolder);
            for (int attempt = 0; ; attempt++)
            {
                if (Port == 0)
                {
                    Port = FreePort();
                }
                _listener = new HttpListener();
                _listener.Prefixes.Add(Url);
                try
                {
                    _listener.Start();
                    break;
                }
                catch (HttpListenerException)
                {
                    _listener.Close();
                    if (attempt >= 5)
                    {
                        throw;
                    }
                    Port = 0;
                }
            }
            Task.Run(Listen);
        }

        public void Stop()
        {
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Listen()
        {
            HttpListener listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            byte[] reply;
            try
            {
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                lock (_lock)
                {
                    reply = Route(context.Request, body.ToArray(), ref status);
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = Encoding.UTF8.GetBytes(e.Message);
            }
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private byte[] Route(HttpListenerRequest request, byte[] body, ref int status)
        {
            string path = request.Url.AbsolutePath.Trim('/');
            string guid = request.QueryString["guid"];
            string device = request.QueryString["device"] ?? string.Empty;
            int rid;
            int.TryParse(request.QueryString["rid"], out rid);
            bool post = request.HttpMethod == "POST";
            string text = Encoding.UTF8.GetString(body);

            if (path == "time")
            {
                return Text(Clock().ToString("o", CultureInfo.InvariantCulture));
            }
            if (path == "register" && post)
            {
                return Register(device, request.QueryString["new"] == "1", rid);
            }
            if (path == "tuning")
            {
                JObject tuning = ParseObject(File.ReadAllText(Path.Combine(DataFolder, "tuning.json")));
                // every player gets a seed of their own for the server-related randomness
                tuning["rng"] = _random.Next(1, int.MaxValue);
                return Text(tuning.ToString(Formatting.None));
            }
            if (path == "tournaments")
            {
                return Text(Tournaments());
            }
            if (path.StartsWith("data/"))
            {
                return ServeFile(Path.Combine(DataFolder, path.Substring(5)), false, ref status);
            }
            if (path.StartsWith("bundles/"))
            {
                return ServeFile(Path.Combine(DataFolder, "bundles", path.Substring(8)), true, ref status);
            }
            if (path == "tracking/event3" && post)
            {
                return Text(KeepTrackingEvents(body));
            }
            if (path == "error" && post)
            {
                _errors.Add(text);
                File.AppendAllText(Path.Combine(KeepFolder, "errors.log"), text + "\n");
                return Text("0");
            }

            // the rest is per player
            Guid parsed;
            if (!Guid.TryParseExact(guid ?? string.Empty, "N", out parsed))
            {
                status = 400;
                return Text("missing or bad guid");
            }
            if (path == "save")
            {
                return post ? Save(guid, device, text, rid, ref status) : GuidResponse(guid, device, ReadSave(guid), rid);
            }
            if (path == "user" && post)
            {
                Directory.CreateDirectory(Path.Combine(KeepFolder, "users"));
                File.WriteAllText(Path.Combine(KeepFolder, "users", guid + ".json"), text);
                return Text("0");
            }
            if (path == "gifts")
            {
                return Text(Gifts(guid));
            }
            if (path == "claim" && post)
            {
                return Text(ClaimGift(guid, request.QueryString["gift"], ref status));
            }
            if (path == "tournament")
            {
                return Standings(request.QueryString["key"], guid, post ? text : null, ref status);
            }
            if (path == "receipt" && post)
            {
                return Receipt(guid, device, text, rid);
            }

            status = 404;
            return Text("no such route: " + path);
        }

        // --- devices and saves ---

        private byte[] Register(string device, bool newPlayer, int rid)
        {
            string devicesFile = Path.Combine(KeepFolder, "devices.json");
            Dictionary<string, string> devices = Devices();

            string guid;
            if (newPlayer || device.Length == 0 || !devices.TryGetValue(device, out guid))
            {
                guid = Guid.NewGuid().ToString("N");
                if (device.Length > 0)
                {
                    devices[device] = guid;
                    File.WriteAllText(devicesFile, JsonConvert.SerializeObject(devices));
                }
            }
            return GuidResponse(guid, device, ReadSave(guid), rid);
        }

        /// <summary>The guid that each device is registered to.</summary>
        private Dictionary<string, string> Devices()
        {
            string file = Path.Combine(KeepFolder, "devices.json");
            return File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        private string SavePath(string guid)
        {
            return Path.Combine(KeepFolder, "saves", guid + ".txt");
        }

        private string ReadSave(string guid)
        {
            string file = SavePath(guid);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        /// <summary>
        /// A save is the 12-character checksum of its JSON followed by the JSON. It is taken only from
        /// a device registered to its guid (else 409: the device and the guid conflict). It is kept,
        /// as it is, when its versionNumber is ahead of the kept one (the client counts the versions);
        /// else the kept save is sent back for the player to choose.
        /// </summary>
        private byte[] Save(string guid, string device, string saveText, int rid, ref int status)
        {
            if (saveText.Length <= CHECKSUM_LENGTH || Checksum(Encoding.UTF8.GetBytes(saveText.Substring(CHECKSUM_LENGTH))) != saveText.Substring(0, CHECKSUM_LENGTH))
            {
                status = 400;
                return Text("the save does not match its checksum");
            }

            string registered;
            if (!Devices().TryGetValue(device, out registered) || registered != guid)
            {
                status = 409;
                return Text("this device is not registered to " + guid);
            }

            string kept = ReadSave(guid);
            if (kept != null && Version(ParseObject(saveText.Substring(CHECKSUM_LENGTH))) <= Version(ParseObject(kept.Substring(CHECKSUM_LENGTH))))
            {
                return GuidResponse(guid, device, kept, rid);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(SavePath(guid)));
            File.WriteAllText(SavePath(guid), saveText);
            return GuidResponse(guid, device, null, rid);
        }

        private static int Version(JObject save)
        {
            JToken version = save["versionNumber"];
            return version != null && version.Type == JTokenType.Integer ? (int)version : 0;
        }

        /// <summary>The game's GuidResponse, hashed as its GetHashMessage builds it.</summary>
        private static byte[] GuidResponse(string guid, string device, string pdJson, int rid)
        {
            DateTime now = DateTime.UtcNow;
            bool hasData = !string.IsNullOrEmpty(pdJson);
            string message = guid + "," + hasData + "," + device + "," + now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)
                + (hasData ? "," + pdJson : string.Empty);
            JObject response = new JObject();
            response["guid"] = guid;
            response["hasData"] = hasData;
            response["deviceId"] = device;
            response["pdJson"] = pdJson;
            response["date"] = Iso(now);
            response["rid"] = rid;
            response["hash"] = MessageHash(message, rid);
            return Text(response.ToString(Formatting.None));
        }

        // --- gifts ---

        private string ClaimsPath(string guid)
        {
            return Path.Combine(KeepFolder, "claims", guid + ".json");
        }

        private List<string> Claimed(string guid)
        {
            string file = ClaimsPath(guid);
            return File.Exists(file) ? JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(file)) : new List<string>();
        }

        private JArray GiftList()
        {
            string file = Path.Combine(DataFolder, "gifts.json");
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        /// <summary>
        /// The game's FreeGiftResponse: the gifts of the data folder and the tournament prizes this
        /// player has not claimed; json holds the tournament prizes' final lines by gift guid.
        /// </summary>
        private string Gifts(string guid)
        {
            List<string> claimed = Claimed(guid);
            JArray gifts = new JArray();
            JObject lines = new JObject();
            foreach (JObject gift in AllGifts(guid, lines))
            {
                if (claimed.Contains((string)gift["giftGuid"]))
                {
                    lines.Remove((string)gift["giftGuid"]);
                    continue;
                }
                gift["guid"] = guid;
                gift["claimed"] = false;
                gifts.Add(gift);
            }
            JObject response = new JObject();
            response["freeGifts"] = gifts;
            response["json"] = lines.ToString(Formatting.None);
            return response.ToString(Formatting.None);
        }

        private JArray AllGifts(string guid, JObject tournamentLines)
        {
            JArray gifts = GiftList();
            AddTournamentGifts(guid, gifts, tournamentLines);
            return gifts;
        }

        private string ClaimGift(string guid, string giftGuid, ref int status)
        {
            bool known = false;
            foreach (JObject gift in AllGifts(guid, new JObject()))
            {
                known |= (string)gift["giftGuid"] == giftGuid;
            }
            // a gift promo's gift is claimed by the promo's id
            string promos = Path.Combine(DataFolder, "promos.json");
            if (File.Exists(promos))
            {
                foreach (JObject promo in (JArray)ParseObject(File.ReadAllText(promos))["promos"])
                {
                    known |= (string)promo["_type"] == "gift" && (string)promo["_id"] == giftGuid;
                }
            }
            List<string> claimed = Claimed(guid);
            if (!known || claimed.Contains(giftGuid))
            {
                status = known ? 409 : 404;
                return known ? "already claimed" : "no such gift";
            }
            claimed.Add(giftGuid);
            Directory.CreateDirectory(Path.GetDirectoryName(ClaimsPath(guid)));
            File.WriteAllText(ClaimsPath(guid), JsonConvert.SerializeObject(claimed));
            return "0";
        }

        // --- tournaments ---
        // tournaments.json is the game's Tournament list, served as it is; standings/<key>.json holds
        // other players' scores in a tournament. Players' scores are kept by tournament key; once a
        // tournament is over, a player with a prize gets it as a tournament gift, with the final line
        // of the standings.

        private string Tournaments()
        {
            string file = Path.Combine(DataFolder, "tournaments.json");
            return File.Exists(file) ? File.ReadAllText(file) : "[]";
        }

        /// <summary>The tournament of a key and its end, or null.</summary>
        private JObject FindTournament(string key, out DateTime end)
        {
            end = DateTime.MaxValue;
            foreach (JObject tournament in JArray.Parse(Tournaments()))
            {
                if ((string)tournament["key"] == key)
                {
                    DateTime.TryParse((string)tournament["endTime"], CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out end);
                    return tournament;
                }
            }
            return null;
        }

        private JObject KeptScores(string key)
        {
            string file = Path.Combine(KeepFolder, "tournaments", key + ".json");
            return File.Exists(file) ? ParseObject(File.ReadAllText(file)) : new JObject();
        }

        /// <summary>The game's TournamentUserScore list of a tournament: best score first, ranked, with prizes.</summary>
        private JArray Ranked(string key, JObject tournament, JObject kept)
        {
            List<JObject> scores = new List<JObject>();
            string seeded = Path.Combine(DataFolder, "standings", key + ".json");
            JArray others = File.Exists(seeded) ? JArray.Parse(File.ReadAllText(seeded)) : new JArray();
            for (int i = 0; i < others.Count; i++)
            {
                JObject other = (JObject)others[i];
                other["guid"] = other["guid"] ?? "other-" + (i + 1);
                scores.Add(other);
            }
            foreach (KeyValuePair<string, JToken> score in kept)
            {
                scores.Add((JObject)score.Value);
            }
            scores.Sort((a, b) => ((double?)b["score"] ?? 0).CompareTo((double?)a["score"] ?? 0));

            JArray prizes = tournament["prizes"] as JArray ?? new JArray();
            JArray ranked = new JArray();
            for (int i = 0; i < scores.Count; i++)
            {
                scores[i]["key"] = key;
                scores[i]["rank"] = i + 1;
                scores[i]["prize"] = i < prizes.Count ? (double)prizes[i] : 0;
                ranked.Add(scores[i]);
            }
            return ranked;
        }

        /// <summary>A tournament's standings; a posted score (before its end) replaces the player's first.</summary>
        private byte[] Standings(string key, string guid, string scoreJson, ref int status)
        {
            DateTime end = DateTime.MinValue;
            JObject tournament = key != null && Regex.IsMatch(key, "^[A-Za-z0-9_-]+$") ? FindTournament(key, out end) : null;
            if (tournament == null)
            {
                status = 404;
                return Text("no such tournament");
            }

            JObject kept = KeptScores(key);
            if (scoreJson != null && Clock() < end)
            {
                JObject score = ParseObject(scoreJson);
                score["guid"] = guid;
                kept[guid] = score;
                Directory.CreateDirectory(Path.Combine(KeepFolder, "tournaments"));
                File.WriteAllText(Path.Combine(KeepFolder, "tournaments", key + ".json"), kept.ToString(Formatting.None));
            }
            return Text(Ranked(key, tournament, kept).ToString(Formatting.None));
        }

        /// <summary>The prizes of the player's finished tournaments, as tournament gifts, and their final lines by gift guid.</summary>
        private void AddTournamentGifts(string guid, JArray gifts, JObject lines)
        {
            string folder = Path.Combine(KeepFolder, "tournaments");
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder, "*.json"))
            {
                string key = Path.GetFileNameWithoutExtension(file);
                DateTime end;
                JObject tournament = FindTournament(key, out end);
                JObject kept = KeptScores(key);
                if (tournament == null || Clock() < end || kept[guid] == null)
                {
                    continue;
                }
                foreach (JObject line in Ranked(key, tournament, kept))
                {
                    if ((string)line["guid"] == guid && (double)line["prize"] > 0)
                    {
                        JObject gift = new JObject();
                        gift["giftGuid"] = key + "-" + guid;
                        gift["prizeId"] = 1001;
                        gift["quantity"] = (long)(double)line["prize"];
                        gift["giftDescription"] = "Tournament prize: rank " + line["rank"] + " in " + tournament["displayName"];
                        gift["giftSource"] = "tournament";
                        gift["isTournament"] = true;
                        gifts.Add(gift);
                        lines[(string)gift["giftGuid"]] = line;
                    }
                }
            }
        }

        // --- receipts, tracking, files ---

        /// <summary>The game's ReceiptVerificationResponse for an IAPReceiptVerificationRequest.</summary>
        private byte[] Receipt(string guid, string device, string requestJson, int rid)
        {
            string receiptId = (string)ParseObject(requestJson)["txId"] ?? string.Empty;
            bool valid = _receiptsVerified;
            JObject response = new JObject();
            response["guid"] = guid;
            response["valid"] = valid;
            response["deviceId"] = device;
            response["receiptId"] = receiptId;
            response["sandbox"] = false;
            response["rid"] = rid;
            response["hash"] = MessageHash(receiptId + "," + valid + "," + guid + "," + device, rid);
            return Text(response.ToString(Formatting.None));
        }

        /// <summary>
        /// A batch is [client version][admin flag][12-byte checksum of the JSON][JSON array of events];
        /// "0" answers that it is kept.
        /// </summary>
        private string KeepTrackingEvents(byte[] body)
        {
            if (body.Length <= 2 + CHECKSUM_LENGTH)
            {
                return "empty batch";
            }
            string checksum = Encoding.UTF8.GetString(body, 2, CHECKSUM_LENGTH);
            string json = Encoding.UTF8.GetString(body, 2 + CHECKSUM_LENGTH, body.Length - 2 - CHECKSUM_LENGTH);
            if (Checksum(Encoding.UTF8.GetBytes(json)) != checksum)
            {
                return "bad checksum";
            }
            StringBuilder lines = new StringBuilder();
            foreach (JToken e in JArray.Parse(json))
            {
                string line = e.ToString(Formatting.None);
                _trackingEvents.Add(line);
                lines.Append(line).Append('\n');
            }
            File.AppendAllText(Path.Combine(KeepFolder, "events.jsonl"), lines.ToString());
            return "0";
        }

        private byte[] ServeFile(string path, bool zipFolder, ref int status)
        {
            string full = Path.GetFullPath(path);
            if (full.StartsWith(DataFolder + Path.DirectorySeparatorChar))
            {
                if (File.Exists(full))
                {
                    return File.ReadAllBytes(full);
                }
                if (zipFolder && Directory.Exists(full))
                {
                    MemoryStream zip = new MemoryStream();
                    ZipFile.CreateFromDirectory(full, zip);
                    return zip.ToArray();
                }
            }
            status = 404;
            return Text("not found");
        }

        // --- helpers ---

        private static JObject ParseObject(string json)
        {
            // dates stay as the text they came in
            JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(reader);
        }

        private static string Checksum(byte[] bytes)
        {
            return Convert.ToBase64String(SHA256.HashData(bytes), 0, 9);
        }

        /// <summary>The hash of a game message: its text, with ",rid" when rid is set, in UTF-16.</summary>
        private static string MessageHash(string message, int rid)
        {
            return Checksum(Encoding.Unicode.GetBytes(rid != 0 ? message + "," + rid : message));
        }

        private static string Iso(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        private static byte[] Text(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
