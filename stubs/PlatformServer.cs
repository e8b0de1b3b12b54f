// Stand-in for the game's account/score platform server (https://api.example/api/v1/... and
// https://platform.example/api/v1/...). A small HTTP/1.1 server on 127.0.0.1 that answers the
// endpoints the platform client calls (createUser, getUser, updateUser, getGame,
// getLeaderboardsNames, createScore, getScoreRankingSlice, getAllAchievements, createAchievement)
// from its own in-memory users, scores and achievements, in the JSON form of
// clientPlatform.Responses. Every answer carries "errors" and "defered"; an error is
// {"code","description"} with the codes of clientPlatform.Error.
// Requests carry the game token in X-Game-Token and the login token issued by createUser in
// X-Login-Token. An unknown login token answers USER_LOGIN_FAILED, on which the client logs in
// again (GAME_LOGIN_FAILED would make it drop the answer, so it is never sent).
// The leaderboards and goals of the game come from a catalogue in the form of the game's
// PlatformResources/ID file: <ID><Achievement ID=".." Text=".."/><Leaderboard ID=".." Text=".."/></ID>
// (ID is the platform key, Text the name the client translates).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;

namespace PlatformStandIn
{
    public class PlatformServer
    {
        public const string GAME_TOKEN_HEADER = "X-Game-Token";
        public const string LOGIN_TOKEN_HEADER = "X-Login-Token";

        private const string PATH_PREFIX = "/api/v1/";

        private class User
        {
            public string Key;
            public string PlayerKey;
            public string DeviceUUID;
            public string Nick;
            public string Country = string.Empty;
            public string Region = string.Empty;
            public DateTime CreateTime;
            public DateTime UpdateTime;
        }

        private class Leaderboard
        {
            public string Key;
            public string Name;
            public long Position;
        }

        private class Goal
        {
            public string Key;
            public string Name;
            public long Position;
        }

        private class Score
        {
            public string Key;
            public string LeaderboardKey;
            public User User;
            public long Value;
            public DateTime CreateTime;
        }

        private class AchievementRecord
        {
            public string Key;
            public string GoalKey;
            public User User;
            public DateTime Time;
        }

        private readonly string m_gameConfiguration;
        private readonly List<Leaderboard> m_leaderboards = new List<Leaderboard>();
        private readonly List<Goal> m_goals = new List<Goal>();
        private readonly List<User> m_users = new List<User>();
        private readonly Dictionary<string, User> m_usersByToken = new Dictionary<string, User>();
        private readonly List<Score> m_scores = new List<Score>();
        private readonly List<AchievementRecord> m_achievements = new List<AchievementRecord>();
        private readonly object m_lock = new object();
        private int m_nextId = 1;

        private TcpListener m_listener;
        private Thread m_acceptThread;
        private volatile bool m_running;

        /// <summary>gameConfiguration is what getGame answers as "configuration" (the items XML).
        /// No leaderboards and no goals.</summary>
        public PlatformServer(string gameConfiguration) : this(gameConfiguration, null)
        {
        }

        /// <summary>catalogueXml: the leaderboards and goals, in the form of the game's ID file.</summary>
        public PlatformServer(string gameConfiguration, string catalogueXml)
        {
            m_gameConfiguration = gameConfiguration;
            if (!string.IsNullOrEmpty(catalogueXml))
            {
                ReadCatalogue(catalogueXml);
            }
        }

        /// <summary>GAME_HOST_MAP value sending both platform hosts to this server.</summary>
        public static string HostMap(int port)
        {
            return "api.example=127.0.0.1:" + port + ";platform.example=127.0.0.1:" + port;
        }

        /// <summary>Listens on 127.0.0.1; port 0 picks a free one. Returns the port.</summary>
        public int Start(int port = 0)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            m_running = true;
            m_acceptThread = new Thread(AcceptLoop);
            m_acceptThread.IsBackground = true;
            m_acceptThread.Name = "PlatformServer";
            m_acceptThread.Start();
            return ((IPEndPoint)m_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            m_running = false;
            if (m_listener != null)
            {
                m_listener.Stop();
            }
        }

        private void ReadCatalogue(string catalogueXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(catalogueXml);
            foreach (XmlElement element in doc.GetElementsByTagName("Leaderboard"))
            {
                Leaderboard board = new Leaderboard();
                board.Key = element.GetAttribute("ID");
                board.Name = element.GetAttribute("Text");
                board.Position = m_leaderboards.Count + 1;
                m_leaderboards.Add(board);
            }
            foreach (XmlElement element in doc.GetElementsByTagName("Achievement"))
            {
                Goal goal = new Goal();
                goal.Key = element.GetAttribute("ID");
                goal.Name = element.GetAttribute("Text");
                goal.Position = m_goals.Count + 1;
                m_goals.Add(goal);
            }
        }

        // ---------------------------------------------------------------- HTTP

        private void AcceptLoop()
        {
            while (m_running)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (InvalidOperationException)
                {
                    break;
                }
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    string requestLine;
                    Dictionary<string, string> headers;
                    byte[] body;
                    if (!ReadRequest(stream, out requestLine, out headers, out body))
                    {
                        return;
                    }

                    string[] parts = requestLine.Split(' ');
                    string path = parts.Length > 1 ? parts[1] : string.Empty;
                    int query = path.IndexOf('?');
                    if (query >= 0)
                    {
                        path = path.Substring(0, query);
                    }

                    int status;
                    string json;
                    if (path.StartsWith(PATH_PREFIX, StringComparison.Ordinal))
                    {
                        string endpoint = path.Substring(PATH_PREFIX.Length);
                        Console.WriteLine("platform: " + endpoint);
                        status = Handle(endpoint, headers, Encoding.UTF8.GetString(body), out json);
                    }
                    else
                    {
                        Console.WriteLine("platform: " + path);
                        status = 404;
                        json = ErrorJson("SERVER_FAILED", "unknown path " + path);
                    }

                    WriteResponse(stream, status, json);
                }
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
        }

        private static bool ReadRequest(NetworkStream stream, out string requestLine,
            out Dictionary<string, string> headers, out byte[] body)
        {
            requestLine = null;
            headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            body = new byte[0];

            MemoryStream head = new MemoryStream();
            byte[] buffer = new byte[8192];
            int headerEnd = -1;
            while (headerEnd < 0)
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    return false;
                }
                head.Write(buffer, 0, read);
                headerEnd = IndexOfHeaderEnd(head.GetBuffer(), (int)head.Length);
            }

            byte[] all = head.ToArray();
            string headerText = Encoding.ASCII.GetString(all, 0, headerEnd);
            string[] lines = headerText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            requestLine = lines[0];
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    // A header that appears more than once keeps only its last value. HTTP lets
                    // such field values be combined into one list.
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }

            int length = 0;
            string lengthText;
            // The body length comes only from Content-Length, and a value that does not parse
            // leaves it at 0. A request sent with chunked Transfer-Encoding is read here as having
            // an empty body, and its chunks are left unread. HTTP/1.1 requires a server to be able
            // to parse chunked bodies.
            if (headers.TryGetValue("Content-Length", out lengthText))
            {
                int.TryParse(lengthText, out length);
            }

            body = new byte[length];
            int have = Math.Min(all.Length - (headerEnd + 4), length);
            Array.Copy(all, headerEnd + 4, body, 0, have);
            while (have < length)
            {
                int read = stream.Read(body, have, length - have);
                if (read <= 0)
                {
                    return false;
                }
                have += read;
            }
            return true;
        }

        private static int IndexOfHeaderEnd(byte[] data, int count)
        {
            for (int i = 0; i + 3 < count; i++)
            {
                if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n')
                {
                    return i;
                }
            }
            return -1;
        }

        private static void WriteResponse(NetworkStream stream, int status, string json)
        {
            byte[] content = Encoding.UTF8.GetBytes(json);
            string reason = status == 200 ? "OK" : "Not Found";
            string head = "HTTP/1.1 " + status + " " + reason + "\r\n"
                + "Content-Type: application/json; charset=utf-8\r\n"
                + "Content-Length: " + content.Length + "\r\n"
                + "Connection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }

        // ---------------------------------------------------------------- endpoints

        private int Handle(string endpoint, Dictionary<string, string> headers, string body, out string json)
        {
            JObject request;
            try
            {
                // Date-looking strings (a nick) stay strings.
                JsonTextReader reader = new JsonTextReader(new StringReader(body));
                reader.DateParseHandling = DateParseHandling.None;
                request = JObject.Load(reader);
            }
            catch (JsonException)
            {
                json = ErrorJson("PARSING_FAILED", string.Empty);
                return 200;
            }

            string gameToken;
            if (!headers.TryGetValue(GAME_TOKEN_HEADER, out gameToken) || gameToken.Length == 0)
            {
                json = ErrorJson("GAME_LOGIN_TOKEN_REQUIRED", string.Empty);
                return 200;
            }

            lock (m_lock)
            {
                switch (endpoint)
                {
                    case "createUser":
                        json = CreateUser(request);
                        return 200;
                    case "getGame":
                        json = GetGame();
                        return 200;
                    case "getLeaderboardsNames":
                        json = GetLeaderboardsNames();
                        return 200;
                    case "getUser":
                    case "updateUser":
                    case "createScore":
                    case "getScoreRankingSlice":
                    case "getAllAchievements":
                    case "createAchievement":
                        break;
                    default:
                        json = ErrorJson("SERVER_FAILED", "unknown endpoint " + endpoint);
                        return 404;
                }

                // The rest act for the user whose login token comes with the request.
                string loginToken;
                if (!headers.TryGetValue(LOGIN_TOKEN_HEADER, out loginToken) || loginToken.Length == 0)
                {
                    json = ErrorJson("USER_LOGIN_TOKEN_REQUIRED", string.Empty);
                    return 200;
                }
                User user;
                if (!m_usersByToken.TryGetValue(loginToken, out user))
                {
                    json = ErrorJson("USER_LOGIN_FAILED", string.Empty);
                    return 200;
                }

                switch (endpoint)
                {
                    case "getUser":
                        json = GetUser(user);
                        break;
                    case "updateUser":
                        json = UpdateUser(user, request);
                        break;
                    case "createScore":
                        json = CreateScore(user, request);
                        break;
                    case "getScoreRankingSlice":
                        json = GetScoreRankingSlice(user, request);
                        break;
                    case "getAllAchievements":
                        json = GetAllAchievements(user);
                        break;
                    default:
                        json = CreateAchievement(user, request);
                        break;
                }
                return 200;
            }
        }

        /// <summary>A device that already has a user gets a new token for that same user.</summary>
        private string CreateUser(JObject request)
        {
            string device = Text(request, "deviceUUID");
            if (device.Length == 0)
            {
                return ErrorJson("USER_DEVICE_UUID_REQUIRED", string.Empty);
            }

            User user = m_users.Find(u => u.DeviceUUID == device);
            if (user == null)
            {
                int id = m_nextId++;
                user = new User();
                user.Key = "user-" + id;
                user.PlayerKey = "player-" + id;
                user.DeviceUUID = device;
                user.Nick = "player" + id;
                user.CreateTime = DateTime.UtcNow;
                user.UpdateTime = user.CreateTime;
                m_users.Add(user);
            }

            string token = Guid.NewGuid().ToString("N");
            m_usersByToken[token] = user;

            JObject answer = Ok();
            answer["loginToken"] = token;
            return answer.ToString(Formatting.None);
        }

        private string GetGame()
        {
            JObject answer = Ok();
            answer["key"] = "game-1";
            answer["developerKey"] = "developer-1";
            answer["name"] = "game";
            answer["description"] = string.Empty;
            answer["icon"] = string.Empty;
            answer["category"] = string.Empty;
            answer["isAndroid"] = true;
            answer["isIOS"] = true;
            answer["getterAndroid"] = string.Empty;
            answer["getterIOS"] = string.Empty;
            answer["currentVersion"] = string.Empty;
            answer["minimalVersion"] = string.Empty;
            answer["configuration"] = m_gameConfiguration;
            answer["statusDeveloper"] = "ACTIVE";
            answer["statusPlatform"] = "ACTIVE";
            return answer.ToString(Formatting.None);
        }

        private string GetLeaderboardsNames()
        {
            JArray list = new JArray();
            foreach (Leaderboard board in m_leaderboards)
            {
                JObject item = new JObject();
                item["key"] = board.Key;
                item["name"] = board.Name;
                item["position"] = board.Position;
                list.Add(item);
            }
            JObject answer = Ok();
            answer["leaderboards"] = list;
            return answer.ToString(Formatting.None);
        }

        private string GetUser(User user)
        {
            JObject answer = Ok();
            answer["key"] = user.Key;
            answer["createTime"] = user.CreateTime;
            answer["updateTime"] = user.UpdateTime;
            answer["nick"] = user.Nick;
            answer["country"] = user.Country;
            answer["region"] = user.Region;
            answer["status"] = "ACTIVE";
            return answer.ToString(Formatting.None);
        }

        private string UpdateUser(User user, JObject request)
        {
            string nick = Text(request, "nick");
            if (nick.Trim().Length == 0)
            {
                return ErrorJson("USER_NICK_REQUIRED", string.Empty);
            }
            if (m_users.Exists(u => u != user && u.Nick == nick))
            {
                return ErrorJson("USER_NICK_REPEATED", string.Empty);
            }

            user.Nick = nick;
            user.Country = Text(request, "country");
            user.Region = Text(request, "region");
            user.UpdateTime = DateTime.UtcNow;
            return Ok().ToString(Formatting.None);
        }

        private string CreateScore(User user, JObject request)
        {
            string boardKey = Text(request, "leaderboardKey");
            if (boardKey.Length == 0)
            {
                return ErrorJson("LEADERBOARD_KEY_REQUIRED", string.Empty);
            }
            if (!m_leaderboards.Exists(b => b.Key == boardKey))
            {
                return ErrorJson("LEADERBOARD_NOT_FOUND", string.Empty);
            }
            JToken value = request["value"];
            if (value == null || value.Type != JTokenType.Integer)
            {
                return ErrorJson("SCORE_VALUE_REQUIRED", string.Empty);
            }

            Score score = new Score();
            score.Key = "score-" + m_nextId++;
            score.LeaderboardKey = boardKey;
            score.User = user;
            score.Value = value.Value<long>();
            score.CreateTime = DateTime.UtcNow;
            m_scores.Add(score);

            JObject answer = Ok();
            answer["key"] = score.Key;
            return answer.ToString(Formatting.None);
        }

        /// <summary>
        /// One row per user: the user's best score on the board (weekly: among the last 7 days),
        /// among users of the asking user's country (national) or country and region (local),
        /// highest first. Without start the slice is the top count rows; with start it is the count
        /// rows after that row, or with reversed the count rows before it.
        /// </summary>
        private string GetScoreRankingSlice(User user, JObject request)
        {
            string boardKey = Text(request, "leaderboardKey");
            if (boardKey.Length == 0)
            {
                return ErrorJson("LEADERBOARD_KEY_REQUIRED", string.Empty);
            }
            if (!m_leaderboards.Exists(b => b.Key == boardKey))
            {
                return ErrorJson("LEADERBOARD_NOT_FOUND", string.Empty);
            }

            string rankingType = Text(request, "rankingType");
            string[] type = rankingType.Split('_');
            if (type.Length != 2 || (type[0] != "historical" && type[0] != "weekly")
                || (type[1] != "global" && type[1] != "national" && type[1] != "local"))
            {
                return ErrorJson("RANKING_TYPE_INVALID", string.Empty);
            }

            JToken countToken = request["count"];
            int count = (countToken != null && countToken.Type == JTokenType.Integer) ? countToken.Value<int>() : 0;
            if (count <= 0)
            {
                return ErrorJson("RANKING_COUNT_INVALID", string.Empty);
            }
            JToken reversedToken = request["reversed"];
            bool reversed = reversedToken != null && reversedToken.Type == JTokenType.Boolean && reversedToken.Value<bool>();
            string start = Text(request, "start");

            DateTime since = type[0] == "weekly" ? DateTime.UtcNow.AddDays(-7) : DateTime.MinValue;
            Dictionary<User, Score> best = new Dictionary<User, Score>();
            foreach (Score score in m_scores)
            {
                if (score.LeaderboardKey != boardKey || score.CreateTime < since)
                {
                    continue;
                }
                if (type[1] != "global" && score.User.Country != user.Country)
                {
                    continue;
                }
                if (type[1] == "local" && score.User.Region != user.Region)
                {
                    continue;
                }
                Score current;
                if (!best.TryGetValue(score.User, out current) || score.Value > current.Value)
                {
                    best[score.User] = score;
                }
            }

            List<Score> ranking = new List<Score>(best.Values);
            ranking.Sort(delegate (Score a, Score b)
            {
                int byValue = b.Value.CompareTo(a.Value);
                if (byValue != 0)
                {
                    return byValue;
                }
                int byTime = a.CreateTime.CompareTo(b.CreateTime);
                return byTime != 0 ? byTime : string.CompareOrdinal(a.Key, b.Key);
            });

            int first;
            int last;
            if (start.Length == 0)
            {
                first = 0;
                last = Math.Min(count, ranking.Count);
            }
            else
            {
                int index = ranking.FindIndex(s => s.Key == start);
                if (index < 0)
                {
                    return ErrorJson("RANKING_START_NOT_FOUND", string.Empty);
                }
                if (reversed)
                {
                    first = Math.Max(0, index - count);
                    last = index;
                }
                else
                {
                    first = index + 1;
                    last = Math.Min(index + 1 + count, ranking.Count);
                }
            }

            JArray slice = new JArray();
            for (int i = first; i < last; i++)
            {
                Score score = ranking[i];
                JObject item = new JObject();
                item["key"] = score.Key;
                item["value"] = score.Value;
                item["createTime"] = score.CreateTime;
                item["playerKey"] = score.User.PlayerKey;
                item["userKey"] = score.User.Key;
                item["userNick"] = score.User.Nick;
                slice.Add(item);
            }

            JObject answer = Ok();
            // Highest first: the client's Sort puts larger values first when ascendent is true.
            answer["ascendent"] = true;
            int own = ranking.FindIndex(s => s.User == user);
            if (own >= 0)
            {
                answer["playerScoreValue"] = ranking[own].Value;
                answer["playerScoreKey"] = ranking[own].Key;
                answer["playerScoreCreateTime"] = ranking[own].CreateTime;
                // "Top x %": 1st of 4 is 25.
                answer["playerRelativePosition"] = (own + 1) * 100.0 / ranking.Count;
            }
            else
            {
                answer["playerScoreValue"] = 0;
                answer["playerScoreKey"] = string.Empty;
                answer["playerScoreCreateTime"] = new DateTime(0);
                answer["playerRelativePosition"] = 0.0;
            }
            answer["rankingSize"] = ranking.Count;
            answer["rankingSlice"] = slice;
            return answer.ToString(Formatting.None);
        }

        private string GetAllAchievements(User user)
        {
            JArray list = new JArray();
            int mine = 0;
            foreach (Goal goal in m_goals)
            {
                AchievementRecord record = m_achievements.Find(a => a.User == user && a.GoalKey == goal.Key);
                JObject item = new JObject();
                item["key"] = record != null ? record.Key : string.Empty;
                item["goalKey"] = goal.Key;
                item["goalName"] = goal.Name;
                item["goalDescription"] = goal.Name;
                item["goalIcon"] = string.Empty;
                item["goalPosition"] = goal.Position;
                item["goalScore"] = 0;
                item["achieved"] = record != null;
                item["achievementTime"] = record != null ? record.Time : new DateTime(0);
                list.Add(item);
                if (record != null)
                {
                    mine++;
                }
            }
            JObject answer = Ok();
            answer["myAchievements"] = mine;
            answer["total"] = m_goals.Count;
            answer["achievements"] = list;
            return answer.ToString(Formatting.None);
        }

        private string CreateAchievement(User user, JObject request)
        {
            string goalKey = Text(request, "goalKey");
            if (goalKey.Length == 0)
            {
                return ErrorJson("GOAL_KEY_REQUIRED", string.Empty);
            }
            if (!m_goals.Exists(g => g.Key == goalKey))
            {
                return ErrorJson("GOAL_NOT_FOUND", string.Empty);
            }
            if (m_achievements.Exists(a => a.User == user && a.GoalKey == goalKey))
            {
                return ErrorJson("GOAL_ALREADY_ACHIEVED", string.Empty);
            }

            AchievementRecord record = new AchievementRecord();
            record.Key = "achievement-" + m_nextId++;
            record.GoalKey = goalKey;
            record.User = user;
            record.Time = DateTime.UtcNow;
            m_achievements.Add(record);

            JObject answer = Ok();
            answer["key"] = record.Key;
            return answer.ToString(Formatting.None);
        }

        // ---------------------------------------------------------------- JSON

        private static JObject Ok()
        {
            JObject answer = new JObject();
            answer["errors"] = new JArray();
            answer["defered"] = false;
            return answer;
        }

        private static string ErrorJson(string code, string description)
        {
            JObject error = new JObject();
            error["code"] = code;
            error["description"] = description;
            JObject answer = new JObject();
            answer["errors"] = new JArray(error);
            answer["defered"] = false;
            return answer.ToString(Formatting.None);
        }

        // A missing or null string member reads as empty.
        private static string Text(JObject request, string name)
        {
            JToken token = request[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                return string.Empty;
            }
            return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }
    }
}
