/*
 * Drives the activities through the base class's Start and Run, which take text commands such as
 * item, long, pick, type, tap, scan, select, gps or dialog and return the screen as a string. Each
 * fact seeds missions, starts the launcher and walks from the mission list into the labels,
 * camera, check, logs and about screens. It asserts first on the returned text and then on the
 * saved data through the managers. Sounds, toasts, menus and dialogs appear in the text as
 * bracketed markers, and widget states appear as "name: value" lines.
 */
using System.IO;
using System.Linq;
using Callavio.BL;
using Callavio.BL.Managers;
using Xunit;
using Type = Callavio.BL.BusinessEvents.BusinessEventType;
using Status = Callavio.BL.BusinessEvents.BusinessEventStatus;

namespace Callavio.Tests
{
    // each screen, through the activities as the device drives them
    public class ScreenTests : DeviceTest
    {
        [Fact]
        public void LauncherListsClientMissionsAndOpensTheMissionScreen()
        {
            // Three missions over two clients give two launcher rows, and the first row joins that
            // client's types.
            Mission(Type.ShippingRetreival, "00012345");
            Mission(Type.ShippingPurchasing, "00012346");
            Mission(Type.ShippingRetreival, "00023456", "CLI002");

            string screen = Start();
            Assert.Contains("list: 2 ligne(s)", screen);
            Assert.Contains("CLI001 |", screen);
            Assert.Contains("DDC - LF", screen);

            // Opening row 0 shows one line per event with its archive or article count. Item 1
            // opens the loading screen of the second event, and two backs return to the launcher.
            screen = Run("item 0");
            Assert.Contains("== Callavio2 ==", screen);
            Assert.Contains("| DDC | Client CLI001 | 2 archive(s)", screen);
            Assert.Contains("| LF | Client CLI001 | 2 article(s)", screen);
            Assert.Contains("== Chargement LF ==", Run("item 1"));
            Assert.Contains("== Callavio ==", Run("back", "back"));
        }

        [Fact]
        public void MissionScreenChecksPacketsAndOffersItsMenu()
        {
            BusinessEvents be = Mission(Type.ShippingRetreival, "00012345");
            Start();
            Run("item 0");

            // An unknown packet code typed repeatedly must produce the error sound somewhere in
            // the returned text.
            string screen = Run(Enumerable.Repeat("type EditBarCode 01CLI0019999999999", 20).ToArray());
            Assert.Contains("[son] error1", screen);

            // A code naming the seeded event checks both of its labels at once and opens that
            // event's loading screen, without any error sound.
            screen = Run("type EditBarCode 01CLI0010000012345");
            Assert.Contains("[son] success1", screen);
            Assert.DoesNotContain("error1", screen);
            Assert.Equal(2, TagsManager.GetTagsCheckedCount(TagsManager.GetTags(be.Id)));
            Assert.Contains("== Chargement DDC ==", screen);

            // Each menu page is reached from the mission screen with back then menu. Quitting asks
            // for confirmation, and Oui returns to the launcher and writes an exit log.
            Run("back", "menu");
            Assert.Contains("== Traces ==", Run("pick Traces"));
            Assert.Contains("== A propos ==", Run("back", "menu", "pick A propos"));
            Assert.Contains("Sortir de Callavio ?", Run("back", "menu", "pick Quitter"));
            Assert.Contains("== Callavio ==", Run("dialog Oui"));
            Assert.Contains(LogsManager.GetLogs(), Whr => Whr.Description == "Sortie de l'application");
        }

        [Fact]
        public void RowMenuShowsTheDetailsOfABusinessEvent()
        {
            Mission(Type.ShippingRetreival, "00012345");
            Start();
            Run("item 0");

            // A long press on row 0 opens a menu titled with the event. Picking its entry shows
            // the request name and the client.
            Assert.Contains("[menu Mission DDC] DDC 00012345", Run("long 0"));
            string screen = Run("pick DDC 00012345");
            Assert.Contains("== Mission DDC ==", screen);
            Assert.Contains("Demande : DDC 00012345", screen);
            Assert.Contains("Client : CLI001", screen);
        }

        [Fact]
        public void LabelsScreenChecksLabelsAndValidates()
        {
            // Three labels: Code(be, 1) checks one of them, giving 1 / 3 and the checked icon on
            // row 0, and a tap on row 1 checks a second.
            BusinessEvents be = Mission(Type.ShippingRetreival, "00012345", tags: 3);
            Start();
            Run("item 0", "item 0");

            string screen = Run("type EditBarCode " + Code(be, 1));
            Assert.Contains("ButtonScanTotal: 1 / 3", screen);
            Assert.Contains("0: listcheck", screen);
            Assert.Contains("[son] Erreur", Run(Enumerable.Repeat("type EditBarCode CLI0019999999999999", 20).ToArray()));
            Assert.Contains("ButtonScanTotal: 2 / 3", Run("item 1"));

            // Row 2's long-press menu offers the improper and missing actions. Marking it missing
            // gives the question-mark icon and makes the validate button offer loading validation.
            Assert.Contains("Archive non conforme", Run("long 2"));
            screen = Run("pick Archive absente");
            Assert.Contains("2: listerrorquestionmark", screen);
            Assert.Contains("ButtonValid: Validation chargement DDC", screen);

            // Validating returns to the mission screen and saves Loaded, and every label goes back
            // to unknow, as in the status-step rule.
            Assert.Contains("== Callavio2 ==", Run("tap ButtonValid"));
            Assert.Equal((int)Status.Loaded, Stored(be).Status);
            Assert.All(TagsManager.GetTags(be.Id), Tg => Assert.Equal((int)Tags.TagStatusType.unknow, Tg.Status));
        }

        [Fact]
        public void LabelMenuCancelsTheBusinessEventWhenEveryLabelIsMissing()
        {
            BusinessEvents be = Mission(Type.ShippingRetreival, "00012345");
            Start();
            // The first label is marked missing before the second is asked about, so the second
            // request warns that the whole event will be cancelled.
            Run("item 0", "item 0", "long 0", "pick Archive absente", "long 1");

            Assert.Contains("la demande DDC 00012345 sera annulée", Run("pick Archive absente"));
            // Confirming saves Cancelled, yet the event is still listed, so cancelling does not
            // delete it.
            Run("dialog Oui");
            Assert.Equal((int)Status.Cancelled, Stored(be).Status);
            Assert.Single(BusinessEventsManager.GetBusinessEvents());
        }

        [Fact]
        public void QuantityEntryChecksLabelsOrAddsAFormat()
        {
            BusinessEvents ddc = Mission(Type.ShippingRetreival, "00012345", tags: 3);
            BusinessEvents vni = Mission(Type.ShippingUninventoried, "00012349", tags: 4);
            Start();
            Run("item 0", "item 0");

            // An empty quantity is refused and leaves every label unchecked, while a quantity of 2
            // checks two of the three labels in one go.
            Assert.Contains("Saisir la quantité pour la commande", Run("tap ButtonScanTotal"));
            Assert.Contains("Quantité incorrecte", Run("done quantity"));
            Assert.Equal(0, TagsManager.GetTagsCheckedCount(TagsManager.GetTags(ddc.Id)));
            Assert.Contains("[toast] 2 étiquette(s) validée(s)", Run("tap ButtonScanTotal", "type quantity 2", "done quantity"));
            Assert.Equal(2, TagsManager.GetTagsCheckedCount(TagsManager.GetTags(ddc.Id)));

            // The second operation point opens the ShippingUninventoried event, whose quantity
            // dialog offers a format spinner. Choosing its second entry with 3 adds a single label
            // with key C and ScanQuantity 3, not three labels.
            Run("back", "select SpinnerOperationPoints 1", "item 0");
            Assert.Contains("spinner: [Palette] | Caisse", Run("tap ButtonScanTotal"));
            Assert.Contains("[toast] Ajout de 3 Caisse", Run("select spinner 1", "type quantity 3", "done quantity"));
            Tags tag = TagsManager.GetTags(vni.Id).Single();
            Assert.Equal(("C", 3L), (tag.TagKey, tag.ScanQuantity));
        }

        [Fact]
        public void CameraScanChecksKnownLabelsAndAddsNewOnesOnAVi()
        {
            BusinessEvents vi = Mission(Type.ShippingInventoried, "00012348", tags: 3);
            BusinessEvents ddc = Mission(Type.ShippingRetreival, "00012345");
            Start();

            // The camera is started directly with the event Id and working context 0. A new code
            // on the ShippingInventoried event beeps and is added, giving 1 / 1, while repeating
            // it gives the buzzer.
            string screen = Run("start BarCodeActivity BusinessEventID=" + vi.Id + " WorkingContext=0", "scan CLI0010001234800001");
            Assert.Contains("== Caméra ==", screen);
            Assert.Contains("[son] beep", screen);
            Assert.Contains("buttonCount: 1 / 1", screen);
            Assert.Contains("[son] buzzer", Run(Enumerable.Repeat("scan CLI0010001234800001", 20).ToArray()));
            Assert.Contains("== Callavio ==", Run("tap imgButtonCancel"));

            // On the ShippingRetreival event a known code checks one of its two labels, and an
            // unknown code is refused rather than added.
            Run("start BarCodeActivity BusinessEventID=" + ddc.Id + " WorkingContext=0");
            Assert.Contains("buttonCount: 1 / 2", Run("scan " + Code(ddc, 2)));
            Assert.Contains("[son] buzzer", Run("scan CLI0019999999999999"));
        }

        /// <summary>
        /// Runs the same check flow twice: once with a drawn signature and once with a second GPS
        /// fix instead, so only the signed run has a picture file.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ClientSignatureStoresTheCheckAndMovesTheEventsOn(bool signed)
        {
            BusinessEvents be = Mission(Type.ShippingRetreival, "00012345", status: Status.Unloaded);
            BusinessEvents lf = Mission(Type.ShippingPurchasing, "00012346", status: Status.Loaded);
            Start();
            // In checking, point 1 lists only events awaiting a client check, so the Loaded
            // purchasing event is absent.
            Assert.DoesNotContain("| LF |", Run("item 0", "check RadioChecking", "select SpinnerOperationPoints 1"));

            // The validate button starts disabled. After a GPS fix, an optional signature and a
            // comment, validating returns with the driver-signature button, and switching to
            // loading shows the barcode field again.
            Assert.Contains("buttonValid: Valider (désactivé)", Run("tap BtnCheck"));
            Run("gps 45.76 4.85", signed ? "sign" : "gps 45.76 4.85", "type EditTxtComment RAS");
            Assert.Contains("BtnCheck: Signature chauffeur", Run("tap buttonValid"));
            Assert.Contains("EditBarCode", Run("check RadioLoading"));

            // Exactly one check is saved, holding the comment and the last GPS fix. Its
            // description counts 0 validated of the event's 2 labels, the Unloaded event moves to
            // SupplierChecked with the check's PublicId, and the purchasing event stays Loaded.
            Checks check = CheckManager.GetChecks().Single();
            Assert.Equal(("RAS", 45.76, 4.85), (check.ClientComments, check.GpsLatitude, check.GpsLongitude));
            Assert.StartsWith("DDC DDC 00012345 : 0 validé(s) / 2", check.OperationDescription);
            Assert.Equal((check.PublicId, (int)Status.SupplierChecked), (Stored(be).CheckId, Stored(be).Status));
            Assert.Equal((int)Status.Loaded, Stored(lf).Status);
            // The picture exists only on the signed run. The short-circuit on !signed means the
            // file is read only when it exists, and then it must begin with the four given bytes.
            string picture = Path.Combine(Folder, "Checks", check.PictureFileName);
            Assert.Equal(signed, File.Exists(picture));
            Assert.True(!signed || File.ReadAllBytes(picture).Take(4).SequenceEqual(new byte[] { 137, 80, 78, 71 }));
        }

        [Fact]
        public void DriverSignatureEndsTheCheck()
        {
            Mission(Type.ShippingRetreival, "00012345", status: Status.Unloaded);
            Start();
            // Once the client check is validated, BtnCheck opens the driver-signature screen with
            // the same description. Validating with a comment sets the check to SupplierCheck and
            // saves the comment as SupplierComments.
            Run("item 0", "check RadioChecking", "select SpinnerOperationPoints 1", "tap BtnCheck", "gps 1 1", "tap buttonValid");

            string screen = Run("tap BtnCheck");
            Assert.Contains("== Signature chauffeur ==", screen);
            Assert.Contains("DDC DDC 00012345 : 0 validé(s) / 2", screen);
            Run("type EditTxtComment Bon", "tap buttonValid");
            Checks check = CheckManager.GetChecks().Single();
            Assert.Equal(((int)Checks.CheckContextStatus.SupplierCheck, "Bon"), (check.Status, check.SupplierComments));
        }

        [Fact]
        public void LogsScreenListsNewestFirstInTheirColours()
        {
            LogsManager.InsertLog(Logs.LogsType.AppError, "erreur ancienne");
            LogsManager.InsertLog(Logs.LogsType.AppWebService, "service récent");
            Start();

            string screen = Run("start LogsActivity");
            // The error log is inserted first, yet the newer service log is listed above it, and
            // each is followed by its colour in braces.
            Assert.True(screen.IndexOf("service récent {DarkGreen}") < screen.IndexOf("erreur ancienne {Red}"));
            Assert.Contains("[menu] A propos | Retour", Run("menu"));
            Assert.Contains("== A propos ==", Run("pick A propos"));
            Assert.Contains("== Callavio ==", Run("back"));
        }

        [Fact]
        public void AboutShowsInfosAndRunsItsTests()
        {
            // The empty-array server gives the service test something to reach.
            StartServer("[]");
            Start();

            string screen = Run("start AboutActivity");
            Assert.Contains("Utilisateur : chauffeur1", screen);
            Assert.Contains("Version : 1.0.0", screen);
            Assert.DoesNotContain("btnInitLogs", screen);
            Assert.Contains("Callavio Services fonctionne", Run("tap btnServeurTest"));
            // Each result dialog is closed with OK before the next test. A GPS fix shows a toast
            // with its latitude, which the GPS test then reports.
            Assert.Contains("L'accès à la base de données fonctionne.", Run("dialog OK", "tap btnDatabaseTest"));
            Assert.Contains("[toast]  - latitude 45.5", Run("dialog OK", "gps 45.5 4.5"));
            Assert.Contains("latitude 45.5", Run("tap btnTestGps"));

            // btnInitLogs is hidden until the TestMode preference is set; pressing it afterwards
            // empties the logs.
            Run("dialog OK", "back", "pref TestMode true", "start AboutActivity", "tap btnInitLogs");
            Assert.Empty(LogsManager.GetLogs());
        }
    }
}
