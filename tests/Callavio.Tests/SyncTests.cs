/*
 * Exercises the download and upload run that each Start performs against the server from
 * StartServer, which returns the folder where posted data lands. Data and Ddc build the missions
 * document: one user entry holding type-1 missions, each with an update stamp and its labels.
 * Between starts the facts rewrite missions.json in Folder, so a later stamp updates a mission and
 * a missing one removes it. Finished missions are posted as JSON-lines files plus the picture,
 * then removed locally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Callavio.BL;
using Callavio.BL.Managers;
using Callavio.DAL;
using Xunit;

namespace Callavio.Tests
{
    // the back-office sync, run by the launcher's start against the replacement on a free loopback port
    public class SyncTests : DeviceTest
    {
        /// <summary>
        /// With no arguments the mission list is empty, which the first fact uses to clear
        /// everything.
        /// </summary>
        static string Data(params string[] missions)
        {
            return "[{\"UserId\":\"chauffeur1\",\"CompanyId\":\"societe1\",\"Missions\":[" + string.Join(",", missions) + "]}]";
        }

        /// <summary>
        /// For example, Ddc("A1", stamp, 2) gives labels A11 and A12, with TagsToScan 2; a label's
        /// DetailTag is the name followed by its index from 1.
        /// </summary>
        static string Ddc(string name, string lastUpdate, int tags)
        {
            return "{\"LastUpdate\":\"" + lastUpdate + "\",\"BusinessEvent\":{\"Type\":1,\"Name\":\"" + name + "\",\"BoName\":\"DDC " + name + "\",\"ClientId\":\"CLI001\",\"DestAddress\":\"1 rue\",\"DestZip\":\"69003\",\"TagsToScan\":" + tags + "},\"Tags\":["
                + string.Join(",", Enumerable.Range(1, tags).Select(Sel => "{\"DetailTag\":\"" + name + Sel + "\"}")) + "]}";
        }

        [Fact]
        public void MissionsComeInAreUpdatedAndRemoved()
        {
            StartServer(Data(Ddc("A1", "2026-01-01T08:00:00", 2)));
            Assert.Contains("list: 1 ligne(s)", Start());
            BusinessEvents be = BusinessEventsManager.GetBusinessEvent("A1");
            // The first sync saves A1 as ReadyToLoad with its two labels.
            Assert.Equal(((int)BusinessEvents.BusinessEventStatus.ReadyToLoad, 2), (be.Status, TagsManager.GetTags(be.Id).Count));

            // A later stamp with three labels updates TagsToScan and the label set under the same
            // Id.
            File.WriteAllText(Path.Combine(Folder, "missions.json"), Data(Ddc("A1", "2026-01-02T08:00:00", 3)));
            Start();
            Assert.Equal(3, BusinessEventsManager.GetBusinessEvent("A1").TagsToScan);
            Assert.Equal(3, TagsManager.GetTags(be.Id).Count);

            // While TagsUnavailable is set, A1 keeps its three labels and A2 is not saved at all,
            // only logged as an error.
            TagsUnavailable = true;
            File.WriteAllText(Path.Combine(Folder, "missions.json"), Data(Ddc("A1", "2026-01-03T08:00:00", 3), Ddc("A2", "2026-01-03T08:00:00", 1)));
            Start();
            Assert.Equal(3, TagsManager.GetTags(be.Id).Count);
            Assert.Null(BusinessEventsManager.GetBusinessEvent("A2"));
            Assert.Contains(LogsManager.GetLogs(), Whr => Whr.Type == (int)Logs.LogsType.AppError && Whr.Description == "Pas de retour service de A2");
            TagsUnavailable = false;

            // An empty mission list deletes the mission and every label.
            File.WriteAllText(Path.Combine(Folder, "missions.json"), Data());
            Assert.Contains("list: 0 ligne(s)", Start());
            Assert.Empty(DataBaseRepository.GetTags());
        }

        [Fact]
        public void FinishedMissionsGoOutWithTheirEndedCheckAndOldLogs()
        {
            string received = StartServer(Data(Ddc("A1", "2026-01-01T08:00:00", 2)));
            Start();
            BusinessEvents be = BusinessEventsManager.GetBusinessEvent("A1");
            // An Unloaded event with only a client check survives the next sync.
            be.Status = (int)BusinessEvents.BusinessEventStatus.Unloaded;
            BusinessEventsManager.SaveBusinessEvent(be);
            Checks check = CheckManager.GetCheck(CheckManager.InsertClientCheck("CLI001 / 69003", "RAS", 1, 2));
            File.WriteAllBytes(Path.Combine(DroidSystemManager.GetCheckPicturesFolder(), check.PictureFileName), new byte[] { 137, 80, 78, 71 });
            DataBaseRepository.SaveLogs(new Logs { Type = (int)Logs.LogsType.AppInfo, Date = DateTime.Now.AddDays(-1), Description = "hier" });

            Start();
            Assert.NotNull(BusinessEventsManager.GetBusinessEvent("A1"));

            // After the supplier check, the sync posts the event, both labels, the check, the
            // older log and the 4-byte picture, then deletes them locally.
            CheckManager.UpdateSupplierCheck("CLI001 / 69003", "Bon");
            Start();
            Assert.Empty(BusinessEventsManager.GetBusinessEvents());
            Assert.Empty(CheckManager.GetChecks());
            Assert.DoesNotContain(LogsManager.GetLogs(), Whr => Whr.Description == "hier");
            Assert.Equal(2, File.ReadAllLines(Path.Combine(received, "tags.jsonl")).Length);
            Assert.Contains("\"Name\":\"A1\"", File.ReadAllText(Path.Combine(received, "businessevents.jsonl")));
            Assert.Contains("\"SupplierComments\":\"Bon\"", File.ReadAllText(Path.Combine(received, "checks.jsonl")));
            Assert.Contains("\"Description\":\"hier\"", File.ReadAllText(Path.Combine(received, "logs.jsonl")));
            Assert.Equal(4, new FileInfo(Path.Combine(received, check.PictureFileName)).Length);
        }

        [Fact]
        public void ARefusedPostKeepsTheMissionAndLogsTheError()
        {
            string received = StartServer(Data(Ddc("A1", "2026-01-01T08:00:00", 1)));
            Start();
            BusinessEvents be = BusinessEventsManager.GetBusinessEvent("A1");
            be.Status = (int)BusinessEvents.BusinessEventStatus.SupplierChecked;
            BusinessEventsManager.SaveBusinessEvent(be);
            // A directory at tags.jsonl makes the tag post fail, so the SupplierChecked event is
            // kept and the failure is logged with label A11.
            Directory.CreateDirectory(Path.Combine(received, "tags.jsonl"));

            Start();
            Assert.NotNull(BusinessEventsManager.GetBusinessEvent("A1"));
            Assert.Contains(LogsManager.GetLogs(), Whr => Whr.Type == (int)Logs.LogsType.AppError && Whr.Description.StartsWith("Erreur transmission tag A11"));

            // With the server stopped and cleared, another Start still keeps the mission's single
            // label.
            Task.Run(() => Server.StopAsync()).Wait();
            Server = null;
            Start();
            Assert.Single(TagsManager.GetTags(be.Id));
        }
    }
}
