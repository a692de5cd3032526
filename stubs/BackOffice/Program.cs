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
                return Json(mission == null ? new List<TagAnswer>() : mission.ToTags());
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

        public BusinessEventAnswer ToBusinessEvent()
        {
            JObject source = BusinessEvent == null ? new JObject() : (JObject)BusinessEvent.DeepClone();
            // ItemTypeList travels as a string holding a JSON dictionary; the data file may give it as an object.
            if (source["ItemTypeList"] is JObject itemTypes)
            {
                source["ItemTypeList"] = itemTypes.ToString(Formatting.None);
            }
            BusinessEventAnswer answer = source.ToObject<BusinessEventAnswer>();
            answer.LastUpdateBackOffice = LastUpdate;
            return answer;
        }

        public List<TagAnswer> ToTags()
        {
            return (Tags ?? new List<JObject>()).Select(tag => tag.ToObject<TagAnswer>()).ToList();
        }
    }

    // As the client's RequestUpdate.
    sealed class RequestUpdate
    {
        public string BeName { get; set; }
        public DateTime LastUpdate { get; set; }
    }

    // As Callavio.BL.BusinessEvents.
    sealed class BusinessEventAnswer
    {
        public int Id { get; set; }
        public string PublicId { get; set; }
        public string CheckId { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public DateTime LastUpdateBackOffice { get; set; }
        public int Type { get; set; }
        public int Status { get; set; }
        public string Name { get; set; }
        public string BoName { get; set; }
        public string NovadocId { get; set; }
        public string Tag { get; set; }
        public int TagsToScan { get; set; }
        public int TagsWharehouseMissing { get; set; }
        public string ClientId { get; set; }
        public string DestAddress { get; set; }
        public string DestZip { get; set; }
        public string DestTown { get; set; }
        public string DestInstructions { get; set; }
        public string DestPhone { get; set; }
        public string DestName { get; set; }
        public string RegexMasterType { get; set; }
        public string RegexMaster { get; set; }
        public string RegexDetail { get; set; }
        public bool WithCheck { get; set; }
        public bool WithDuplicates { get; set; }
        public string ItemTypeList { get; set; }
    }

    // As Callavio.BL.Tags.
    sealed class TagAnswer
    {
        public int Id { get; set; }
        public string IdBusinessEvents { get; set; }
        public DateTime ScanDate { get; set; }
        public string MasterTypeTag { get; set; }
        public string MasterTag { get; set; }
        public string DetailTag { get; set; }
        public int Status { get; set; }
        public int ScanSource { get; set; }
        public long ScanQuantity { get; set; }
        public string TagKey { get; set; }
    }
}
