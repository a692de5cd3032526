// Stand-in: small working replacement of Callavio's back-office web service (CallavioServices.svc).
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Callavio.BackOffice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            BackOfficeServer.Build(args).Run();
        }
    }

    public static class BackOfficeServer
    {
        public const string BasePath = "/CallavioServices.svc";

        // Arguments : --urls URL [--data FILE] [--received DIR]
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            string dataFile = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "missions.json"));
            string receivedFolder = Path.GetFullPath(builder.Configuration["received"] ?? "received");
            if (!File.Exists(dataFile))
            {
                throw new FileNotFoundException(string.Format("Fichier de données introuvable : {0}", dataFile), dataFile);
            }
            Directory.CreateDirectory(receivedFolder);
            BackOfficeStore store = new BackOfficeStore(dataFile, receivedFolder);

            WebApplication app = builder.Build();
            RouteGroupBuilder service = app.MapGroup(BasePath);

            service.MapGet("/Test/{user}/{company}", (string user, string company) =>
            {
                return Json("Callavio Services fonctionne");
            });
            service.MapGet("/TestFull/{equipment}/{user}/{company}", (string equipment, string user, string company) =>
            {
                int waiting = store.GetOpenMissions(user, company).Count;
                return Json(string.Format("Callavio Services fonctionne<br>Equipement : {0}<br>Utilisateur : {1}<br>Société : {2}<br>Missions en attente : {3}", equipment, user, company, waiting));
            });
            service.MapGet("/GetBusinessEventsList/{user}/{company}", (string user, string company) =>
            {
                List<RequestUpdate> updates = store.GetOpenMissions(user, company)
                    .Select(mission => new RequestUpdate { BeName = mission.Name, LastUpdate = mission.LastUpdate })
                    .ToList();
                return Json(updates);
            });
            service.MapGet("/GetBusinessEvent/{user}/{company}/{name}", (string user, string company, string name) =>
            {
                Mission mission = store.FindMission(user, company, name.Replace("€", "/"));
                return Json(mission == null ? null : mission.ToBusinessEvent());
            });
            service.MapGet("/GetTags/{user}/{company}/{name}", (string user, string company, string name) =>
            {
                Mission mission = store.FindMission(user, company, name.Replace("€", "/"));
                return Json(mission == null ? new List<JObject>() : mission.Tags ?? new List<JObject>());
            });
            service.MapPost("/PostTag/{equipment}/{user}/{company}", async (HttpRequest request, string equipment, string user, string company) =>
            {
                return Answer(store.StoreItem(BackOfficeStore.TagsFile, equipment, user, company, await ReadText(request)));
            });
            service.MapPost("/PostBusinessEvent/{equipment}/{user}/{company}", async (HttpRequest request, string equipment, string user, string company) =>
            {
                return Answer(store.StoreItem(BackOfficeStore.BusinessEventsFile, equipment, user, company, await ReadText(request)));
            });
            service.MapPost("/PostLog/{equipment}/{user}/{company}", async (HttpRequest request, string equipment, string user, string company) =>
            {
                return Answer(store.StoreItem(BackOfficeStore.LogsFile, equipment, user, company, await ReadText(request)));
            });
            service.MapPost("/PostCheck/{equipment}/{user}/{company}", async (HttpRequest request, string equipment, string user, string company) =>
            {
                return Answer(store.StoreItem(BackOfficeStore.ChecksFile, equipment, user, company, await ReadText(request)));
            });
            service.MapPost("/PostFile/{equipment}/{user}/{company}/{fileName}/{length}", async (HttpRequest request, string equipment, string user, string company, string fileName, string length) =>
            {
                using (MemoryStream content = new MemoryStream())
                {
                    await request.Body.CopyToAsync(content);
                    return Answer(store.StoreFile(fileName, length, content.ToArray()));
                }
            });

            return app;
        }

        private static IResult Json(object value)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
        }

        private static IResult Answer(bool stored)
        {
            return Results.Text(stored ? "true" : "false", "text/plain; charset=utf-8");
        }

        private static async Task<string> ReadText(HttpRequest request)
        {
            using (StreamReader reader = new StreamReader(request.Body, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }
    }

    // Missions of the data file and what was received, both read from disk at each request.
    sealed class BackOfficeStore
    {
        public const string TagsFile = "tags.jsonl";
        public const string BusinessEventsFile = "businessevents.jsonl";
        public const string LogsFile = "logs.jsonl";
        public const string ChecksFile = "checks.jsonl";

        private static readonly JsonSerializerSettings RawSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        private readonly string dataFile;
        private readonly string receivedFolder;
        private readonly object sync = new object();

        public BackOfficeStore(string dataFile, string receivedFolder)
        {
            this.dataFile = dataFile;
            this.receivedFolder = receivedFolder;
        }

        public List<Mission> GetMissions(string user, string company)
        {
            List<UserMissions> data = JsonConvert.DeserializeObject<List<UserMissions>>(File.ReadAllText(dataFile)) ?? new List<UserMissions>();
            return data
                .Where(entry => entry.UserId == user && entry.CompanyId == company && entry.Missions != null)
                .SelectMany(entry => entry.Missions)
                .ToList();
        }

        public List<Mission> GetOpenMissions(string user, string company)
        {
            HashSet<string> posted = GetPostedNames(user, company);
            return GetMissions(user, company).Where(mission => !posted.Contains(mission.Name)).ToList();
        }

        public Mission FindMission(string user, string company, string name)
        {
            return GetMissions(user, company).FirstOrDefault(mission => mission.Name == name);
        }

        // Names of the business events this user and company posted back (businessevents.jsonl).
        public HashSet<string> GetPostedNames(string user, string company)
        {
            HashSet<string> names = new HashSet<string>();
            string path = Path.Combine(receivedFolder, BusinessEventsFile);
            lock (sync)
            {
                if (!File.Exists(path))
                {
                    return names;
                }
                foreach (string line in File.ReadAllLines(path))
                {
                    JObject received = ParseObject(line);
                    if (received != null && (string)received["UserId"] == user && (string)received["CompanyId"] == company)
                    {
                        JObject item = received["Item"] as JObject;
                        string name = item == null ? null : (string)item["Name"];
                        if (name != null)
                        {
                            names.Add(name);
                        }
                    }
                }
            }
            return names;
        }

        // One JSON line per received item: who sent it, when, and the item as posted.
        public bool StoreItem(string fileName, string equipment, string user, string company, string body)
        {
            JObject item = ParseObject(body);
            if (item == null)
            {
                return false;
            }
            JObject received = new JObject
            {
                ["Received"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                ["EquipmentId"] = equipment,
                ["UserId"] = user,
                ["CompanyId"] = company,
                ["Item"] = item
            };
            lock (sync)
            {
                File.AppendAllText(Path.Combine(receivedFolder, fileName), received.ToString(Formatting.None) + "\n", new UTF8Encoding(false));
            }
            return true;
        }

        public bool StoreFile(string fileName, string length, byte[] content)
        {
            long expected;
            if (!long.TryParse(length, out expected) || content.LongLength != expected)
            {
                return false;
            }
            string wanted = Uri.UnescapeDataString(fileName);
            string name = Path.GetFileName(wanted);
            if (string.IsNullOrWhiteSpace(name) || name != wanted || name == "." || name == "..")
            {
                return false;
            }
            lock (sync)
            {
                File.WriteAllBytes(Path.Combine(receivedFolder, name), content);
            }
            return true;
        }

        private static JObject ParseObject(string text)
        {
            try
            {
                return JsonConvert.DeserializeObject<JToken>(text, RawSettings) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    // Data file: [ { "UserId", "CompanyId", "Missions": [ { "LastUpdate", "BusinessEvent": {...}, "Tags": [ {...} ] } ] } ]
    sealed class UserMissions
    {
        public string UserId { get; set; }
        public string CompanyId { get; set; }
        public List<Mission> Missions { get; set; }
    }

    sealed class Mission
    {
        public DateTime LastUpdate { get; set; }
        public JObject BusinessEvent { get; set; }
        public List<JObject> Tags { get; set; }

        [JsonIgnore]
        public string Name
        {
            get { return BusinessEvent == null ? null : (string)BusinessEvent["Name"]; }
        }

        public JObject ToBusinessEvent()
        {
            JObject answer = BusinessEvent == null ? new JObject() : (JObject)BusinessEvent.DeepClone();
            // ItemTypeList travels as a string holding a JSON dictionary; the data file may give it as an object.
            if (answer["ItemTypeList"] is JObject itemTypes)
            {
                answer["ItemTypeList"] = itemTypes.ToString(Formatting.None);
            }
            answer["LastUpdateBackOffice"] = LastUpdate;
            return answer;
        }
    }

    // As the client's RequestUpdate.
    sealed class RequestUpdate
    {
        public string BeName { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
