// Stand-in for the game's backend servers: the data server's REST API and the cloud functions FirebaseManager calls, state in memory, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Backend
{
    public class Player
    {
        public string stringId;
        public string staticToken;
        public string token;
        public string name;
        public int money;
        public int exp;
        public long created;
        public long updated;
        public List<PlayerStuff> stuffs = new List<PlayerStuff>();
        public List<string> transactions = new List<string>();
        // Reward id -> last claim time (ms) for "time" rewards, claim count for "count" rewards.
        public Dictionary<string, long> rewardHistory = new Dictionary<string, long>();
        public List<Message> messages = new List<Message>();
    }

    public class PlayerStuff
    {
        public int count;
        public int typeId;
        public long endTime;
        public long remain;
    }

    public class Message
    {
        public long created;
        public string content;
    }

    // Error codes go out as numbers after the client's ConnectionError = 0, NoDataServerError = 1, Ok = 2.
    public enum Code
    {
        Ok = 2,
        BadRequest,
        Unauthorized,
        WrongVersion,
        NotEnoughMoney,
        NotEnoughExp,
        NotOwned,
        AlreadyOwned,
        NotForSale,
        InvalidReceipt,
        RewardNotAvailable
    }

    public class Failure : Exception
    {
        public readonly Code Code;

        public Failure(Code code, string message) : base(message)
        {
            Code = code;
        }
    }

    public static class Program
    {
        #region Settings and state

        private static string host, version, masterToken, serverToken, funcToken;
        private static int dataPort, functionsPort, startMoney, serverTimeout;
        private static JsonNode catalogue;
        private static readonly object sync = new object();
        private static readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        private static readonly Dictionary<string, (JsonNode info, DateTime time)> gameServers = new Dictionary<string, (JsonNode, DateTime)>();
        private static readonly HashSet<string> paidTransactions = new HashSet<string>();
        private static readonly Random random = new Random();
        private static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        #endregion

        public static void Main(string[] args)
        {
            dataPort = int.Parse(args.Length > 0 ? args[0] : Env("BACKEND_PORT", "8080"));
            functionsPort = int.Parse(args.Length > 1 ? args[1] : Env("BACKEND_FUNCTIONS_PORT", "8090"));
            host = Env("BACKEND_HOST", "127.0.0.1");
            version = Env("BACKEND_VERSION", "1-0");
            masterToken = Env("BACKEND_MASTER_TOKEN", "qwerty");
            serverToken = Env("BACKEND_SERVER_TOKEN", "server");
            funcToken = Env("BACKEND_FUNC_TOKEN", null);
            startMoney = int.Parse(Env("BACKEND_START_MONEY", "1000"));
            serverTimeout = int.Parse(Env("BACKEND_SERVER_TIMEOUT", "60"));
            catalogue = JsonNode.Parse(File.ReadAllText(Env("BACKEND_STUFF", Path.Combine(AppContext.BaseDirectory, "stuff.json"))));

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://{host}:{dataPort}/");
            if (functionsPort != dataPort)
                listener.Prefixes.Add($"http://{host}:{functionsPort}/");
            listener.Start();
            Console.WriteLine($"Backend on {host}: data server {dataPort}, functions {functionsPort}, version {version}");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // A client that hung up before its answer was written (it timed out, or its program stopped)
                    // loses only that answer.
                    try
                    {
                        Handle(context);
                    }
                    catch (Exception e) when (e is HttpListenerException || e is IOException)
                    {
                        Console.WriteLine("Answer not sent: " + e.Message);
                    }
                });
            }
        }

        private static string Env(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimEnd('/');
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            int status = 200;
            string answer;
            lock (sync)
            {
                if (path.StartsWith("/security/") || path.StartsWith("/api/"))
                {
                    JsonObject reply;
                    try
                    {
                        if (request.Headers["Version"] != version)
                            throw new Failure(Code.WrongVersion, "Version " + version + " expected");
                        reply = new JsonObject { ["code"] = (int)Code.Ok };
                        var data = DataServer(request.HttpMethod, path, request.Headers["AuthToken"], body);
                        if (data != null)
                            reply["data"] = data;
                    }
                    catch (Exception e)
                    {
                        reply = new JsonObject { ["code"] = (int)(e is Failure failure ? failure.Code : Code.BadRequest), ["message"] = e.Message };
                        // The own-profile request reads data even from an error answer.
                        if (path.StartsWith("/api/player/get"))
                            reply["data"] = new JsonObject();
                    }
                    answer = reply.ToJsonString(json);
                }
                else
                {
                    answer = Functions(path, request.Headers["FuncToken"], body, ref status);
                }
            }
            Console.WriteLine($"{request.HttpMethod} {path} -> {status} {(answer.Length > 200 ? answer.Substring(0, 200) + "..." : answer)}");
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        #region Cloud functions

        private static string Functions(string path, string token, string body, ref int status)
        {
            if (funcToken != null && token != funcToken)
            {
                status = 403;
                return "[]";
            }
            switch (path)
            {
                case "/getDataServerList":
                    return new JsonArray(new JsonObject { ["ip"] = host, ["port"] = dataPort, ["version"] = version, ["load"] = 0 }).ToJsonString(json);
                case "/updateServer":
                    var info = JsonNode.Parse(body);
                    gameServers[(string)info["id"]] = (info, DateTime.UtcNow);
                    goto case "/getServerList";
                case "/getServerList":
                    foreach (var id in gameServers.Where(x => (DateTime.UtcNow - x.Value.time).TotalSeconds > serverTimeout).Select(x => x.Key).ToList())
                        gameServers.Remove(id);
                    return new JsonArray(gameServers.Values.Select(x => x.info.DeepClone()).ToArray()).ToJsonString(json);
                case "/test/paidReceipt":
                    // Test-only: marks the posted TransactionID as paid, so its receipt registers.
                    paidTransactions.Add(body.Trim());
                    return "[]";
            }
            status = 404;
            return "[]";
        }

        #endregion

        #region Data server

        private static JsonNode DataServer(string method, string path, string token, string body)
        {
            string[] parts = path.Split('/');
            string arg = parts.Length > 4 ? parts[4] : null;
            string route = method + " " + string.Join("/", parts.Take(4));
            switch (route)
            {
                case "GET /security/register":
                    return View(NewPlayer(null, "player"));
                case "POST /security/login":
                    return new JsonObject { ["authToken"] = Login(JsonNode.Parse(body)).token };
            }

            Player player = players.Values.FirstOrDefault(p => p.token == token);
            bool isServer = token == serverToken;
            bool serverRoute = route == "GET /api/player/get" && arg != null || route == "POST /api/message/addAll" || route == "POST /api/player/updateAll";
            bool catalogueRoute = route.StartsWith("GET /api/stuffType") || route.StartsWith("GET /api/inApp");
            if (serverRoute ? !isServer : player == null && !(isServer && catalogueRoute))
                throw new Failure(Code.Unauthorized, "Unknown AuthToken for " + route);

            switch (route)
            {
                case "GET /api/player/get":
                    return View(arg == null ? player : players.Values.FirstOrDefault(p => p.token == arg) ?? throw new Failure(Code.BadRequest, "Unknown player token"));
                case "GET /api/stuffType/getAll":
                    return catalogue["stuffTypes"].DeepClone();
                case "GET /api/stuffType/get":
                    return new JsonArray(Type(int.Parse(arg)).DeepClone());
                case "POST /api/stuff/buy":
                    Buy(player, JsonNode.Parse(body));
                    return null;
                case "GET /api/stuff/open":
                    return Open(player, int.Parse(arg));
                case "POST /api/inApp/register":
                    RegisterReceipt(player, JsonNode.Parse(body));
                    return null;
                case "GET /api/inApp/getAll":
                    return catalogue["inApps"].DeepClone();
                case "GET /api/inApp/get":
                    return InApp(arg).DeepClone();
                case "GET /api/message/getAll":
                    return new JsonArray(player.messages.Select(m => (JsonNode)new JsonObject { ["message"] = m.content, ["userId"] = player.stringId }).ToArray());
                case "GET /api/message/deleteAll":
                    player.messages.Clear();
                    return null;
                case "POST /api/message/addAll":
                    foreach (var item in JsonNode.Parse(body).AsArray())
                        PlayerById(item).messages.Add(new Message { created = Now, content = (string)item["message"] });
                    return null;
                case "POST /api/player/updateAll":
                    foreach (var item in JsonNode.Parse(body).AsArray())
                    {
                        var target = PlayerById(item);
                        Give(target, (int?)item["money"] ?? 0, (int?)item["exp"] ?? 0, item["stuffs"]);
                    }
                    return null;
                case "GET /api/player/reward":
                    return Reward(player, int.Parse(arg));
            }
            throw new Failure(Code.BadRequest, "Unknown request " + route);
        }

        private static Player NewPlayer(string id, string name)
        {
            var player = new Player
            {
                stringId = id ?? Guid.NewGuid().ToString("N"),
                staticToken = Guid.NewGuid().ToString("N"),
                token = Guid.NewGuid().ToString("N"),
                name = name,
                money = startMoney,
                created = Now,
                updated = Now
            };
            // Every player starts with the first character and its first skin.
            player.stuffs.Add(new PlayerStuff { typeId = 1, count = 1 });
            player.stuffs.Add(new PlayerStuff { typeId = 5, count = 1 });
            players[player.stringId] = player;
            return player;
        }

        private static Player Login(JsonNode body)
        {
            string type = (string)body["type"], token = (string)body["token"], account = (string)body["serviceAccountId"];
            if (type == "Token")
                return players.Values.FirstOrDefault(p => p.staticToken == token) ?? throw new Failure(Code.Unauthorized, "Unknown static token");
            if ((type == "Tester" || type == "Robot") && token == masterToken)
            {
                if (type == "Robot")
                    return NewPlayer(null, "robot");
                string id = "tester-" + account;
                return players.TryGetValue(id, out var tester) ? tester : NewPlayer(id, "tester");
            }
            throw new Failure(Code.Unauthorized, type + " login refused");
        }

        private static JsonNode View(Player player)
        {
            foreach (var stuff in player.stuffs)
                stuff.remain = stuff.endTime > 0 ? Math.Max(0, stuff.endTime - Now) : 0;
            return JsonSerializer.SerializeToNode(player, json);
        }

        private static Player PlayerById(JsonNode item)
        {
            return players.TryGetValue((string)item["userId"], out var player) ? player : throw new Failure(Code.BadRequest, "Unknown userId " + item["userId"]);
        }

        private static JsonNode Type(int id)
        {
            return catalogue["stuffTypes"].AsArray().FirstOrDefault(t => (int)t["id"] == id) ?? throw new Failure(Code.BadRequest, "Unknown stuff type " + id);
        }

        private static JsonNode InApp(string id)
        {
            return catalogue["inApps"].AsArray().FirstOrDefault(t => (string)t["id"] == id) ?? throw new Failure(Code.BadRequest, "Unknown in-app " + id);
        }

        /// <summary>
        /// Adds money, exp and a list of {typeId, count}: a boost's time adds up, a non-stackable item is owned once.
        /// </summary>
        private static void Give(Player player, int money, int exp, JsonNode stuffs)
        {
            player.money += money;
            player.exp += exp;
            player.updated = Now;
            foreach (var item in stuffs?.AsArray() ?? new JsonArray())
            {
                var type = Type((int)item["typeId"]);
                int count = (int)item["count"];
                long duration = (long)type["duration"];
                var owned = player.stuffs.FirstOrDefault(s => s.typeId == (int)type["id"]);
                if (owned == null)
                    player.stuffs.Add(owned = new PlayerStuff { typeId = (int)type["id"] });
                owned.count = (bool)type["stackable"] ? owned.count + count : 1;
                if (duration > 0)
                    owned.endTime = Math.Max(Now, owned.endTime) + duration * count;
            }
        }

        private static void Buy(Player player, JsonNode body)
        {
            var type = Type(int.Parse(body["stuffTypeId"].ToString()));
            int count = int.Parse(body["count"].ToString());
            int cost = (int)type["cost"];
            if (!(bool)type["available"] || cost <= 0 || count < 1)
                throw new Failure(Code.NotForSale, "Not for sale");
            if (player.exp < (int)type["exp"])
                throw new Failure(Code.NotEnoughExp, "Not enough experience");
            if (!(bool)type["stackable"] && (count > 1 || player.stuffs.Any(s => s.typeId == (int)type["id"])))
                throw new Failure(Code.AlreadyOwned, "Already owned");
            if (player.money < cost * count)
                throw new Failure(Code.NotEnoughMoney, "Not enough money");
            Give(player, -cost * count, 0, new JsonArray(new JsonObject { ["typeId"] = (int)type["id"], ["count"] = count }));
        }

        private static JsonNode Open(Player player, int id)
        {
            var variants = Type(id)["open"]?.AsArray() ?? throw new Failure(Code.NotForSale, "Cannot be opened");
            var owned = player.stuffs.FirstOrDefault(s => s.typeId == id && s.count > 0) ?? throw new Failure(Code.NotOwned, "Not owned");
            if (--owned.count == 0)
                player.stuffs.Remove(owned);
            double roll = random.NextDouble();
            var drop = variants.FirstOrDefault(v => roll >= (double)v["chance"]["from"] && roll < (double)v["chance"]["to"]) ?? variants.Last();
            Give(player, (int)drop["money"], (int)drop["exp"], drop["stuffs"]);
            return new JsonObject { ["stuff"] = drop["stuffs"]?.DeepClone() ?? new JsonArray(), ["money"] = (int)drop["money"], ["exp"] = (int)drop["exp"] };
        }

        /// <summary>
        /// A receipt counts only when a test marked its TransactionID paid, and only once.
        /// </summary>
        private static void RegisterReceipt(Player player, JsonNode receipt)
        {
            string transaction = (string)receipt["TransactionID"];
            if (transaction == null || !paidTransactions.Contains(transaction) || player.transactions.Contains(transaction))
                throw new Failure(Code.InvalidReceipt, "Receipt not valid");
            string product = (string)JsonNode.Parse((string)JsonNode.Parse((string)receipt["Payload"])["json"])["productId"];
            var inApp = InApp(product);
            player.transactions.Add(transaction);
            Give(player, (int)inApp["money"], (int)inApp["exp"], inApp["stuffs"]);
        }

        private static JsonNode Reward(Player player, int id)
        {
            var reward = catalogue["rewards"].AsArray().FirstOrDefault(r => (int)r["id"] == id) ?? throw new Failure(Code.BadRequest, "Unknown reward " + id);
            string key = id.ToString();
            bool timed = (string)reward["type"] == "time";
            player.rewardHistory.TryGetValue(key, out long last);
            bool available = timed ? !player.rewardHistory.ContainsKey(key) || Now - last >= (long)reward["data"]["getPeriod"] : last < (long)reward["data"]["count"];
            if (!available)
                throw new Failure(Code.RewardNotAvailable, "Reward not available yet");
            player.rewardHistory[key] = timed ? Now : last + 1;
            Give(player, (int)reward["money"], (int)reward["exp"], reward["stuffs"]);
            return reward.DeepClone();
        }

        #endregion
    }
}
