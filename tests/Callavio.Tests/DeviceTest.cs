/*
 * Base class for the xUnit tests that drive the app through the simulated phone. Each instance
 * gets its own temp folder and points the process-wide XDG_DOCUMENTS_DIR at it. A test stores
 * missions with Mission(), may call StartServer(), then calls Start() and Run(). StartServer must
 * come before Start, because Start reads ServerAddress at that moment. Parallel runs are disabled
 * because all tests share that environment variable. Dispose stops the server and deletes the
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Callavio.BackOffice;
using Callavio.BL;
using Callavio.BL.Managers;
using Callavio.Device;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Callavio.Tests
{
    // each test: a fresh data folder for the app, missions stored in it, the phone, and when asked the back office on a free loopback port
    public abstract class DeviceTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "callavio-" + Guid.NewGuid().ToString("N"));
        protected Phone Phone;
        protected WebApplication Server;
        /// <summary>
        /// Tests that never start a server keep this loopback address; StartServer replaces it with
        /// the port actually bound.
        /// </summary>
        protected string ServerAddress = "http://127.0.0.1:9/CallavioServices.svc";
        protected bool TagsUnavailable;

        protected DeviceTest()
        {
            Directory.CreateDirectory(Folder);
            // This is set before any Phone exists, so missions saved through the managers ahead of
            // Start land in the same folder the phone later uses.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Folder);
        }

        protected string Start(params string[] preferences)
        {
            // The fixed identity comes first and the test's own KEY=VALUE pairs after it. Phone
            // applies them in order, so a test value for the same key overrides the default.
            Phone = new Phone(Folder, new[] { "UserId=chauffeur1", "CompanyId=societe1", "EquipmentId=EQ1", "ServerAddress=" + ServerAddress }.Concat(preferences).ToArray());
            return Phone.Screen();
        }

        /// <summary>
        /// Only the screen after the last command is returned, and null if no command is given.
        /// </summary>
        protected string Run(params string[] commands)
        {
            string screen = null;
            foreach (string command in commands)
            {
                screen = Phone.Run(command);
            }
            return screen;
        }

        protected string StartServer(string data)
        {
            File.WriteAllText(Path.Combine(Folder, "missions.json"), data);
            // Port 0 lets the system pick a free port; the real one is read back after the start.
            Server = BackOfficeServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(Folder, "missions.json"), "--received", Path.Combine(Folder, "received") });
            // a passing failure of the labels' download, when a test asks for it
            Server.Use(async (context, next) =>
            {
                // The flag is checked on every request, so a test can switch the failure on or off
                // while the app runs.
                if (TagsUnavailable && context.Request.Path.Value.Contains("/GetTags/"))
                {
                    context.Response.StatusCode = 503;
                    return;
                }
                await next();
            });
            // This blocks until the server listens, so that Server.Urls holds the bound address.
            Task.Run(() => Server.StartAsync()).Wait();
            ServerAddress = Server.Urls.First() + BackOfficeServer.BasePath;
            return Path.Combine(Folder, "received");
        }

        protected static BusinessEvents Mission(BusinessEvents.BusinessEventType type, string reference, string clientId = "CLI001", int tags = 2, BusinessEvents.BusinessEventStatus status = BusinessEvents.BusinessEventStatus.ReadyToLoad)
        {
            BusinessEvents be = new BusinessEvents
            {
                Name = clientId + "-" + reference,
                BoName = BusinessEvents.GetBusinessEventTypeDescription(type) + " " + reference,
                Type = (int)type,
                Status = (int)status,
                ClientId = clientId,
                DestName = "Client " + clientId,
                DestAddress = "1 rue " + clientId,
                DestZip = "69003",
                DestTown = "Lyon",
                TagsToScan = tags,
                CreationDate = DateTime.Now,
                ItemTypeList = "{\"P\":\"Palette\",\"C\":\"Caisse\"}"
            };
            BusinessEventsManager.SaveBusinessEvent(be);
            // Shipping inventoried and uninventoried missions get no labels. For other types,
            // tags=2 saves labels numbered 1 and 2.
            for (int i = 1; i <= tags && type != BusinessEvents.BusinessEventType.ShippingInventoried && type != BusinessEvents.BusinessEventType.ShippingUninventoried; i++)
            {
                TagsManager.SaveTag(new Tags(be.PublicId, Code(be, i), Tags.TagStatusType.unknow, 0, ""));
            }
            return be;
        }

        // a 19-character label code: client, reference, number
        protected static string Code(BusinessEvents be, int number)
        {
            // This uses the second space-separated word of BoName, and the number is padded to
            // five digits, so 3 gives "00003".
            return be.ClientId + be.BoName.Split(' ')[1] + number.ToString("00000");
        }

        protected static BusinessEvents Stored(BusinessEvents be)
        {
            // This reloads from storage by Id, so the test sees what the app wrote rather than the
            // in-memory object.
            return BusinessEventsManager.GetBusinessEvent(be.Id);
        }

        public void Dispose()
        {
            if (Server != null)
            {
                Task.Run(() => Server.StopAsync()).Wait();
            }
            // The server is stopped first, and the delete is recursive so received files and app
            // data go with the folder.
            Directory.Delete(Folder, true);
        }
    }
}
