/*
 * Checks the business-event and label rules by calling the managers directly, without going
 * through any screen. Each fact seeds missions with the base class's Mission helper, then acts
 * through static manager methods. It reads the event back with Stored, so the assertions compare
 * the saved state rather than the object that was passed in. Steps advances one saved event
 * repeatedly and collects each status. Copy builds an unsaved event for the predicates that look
 * only at type and status.
 */
using System.Collections.Generic;
using System.Linq;
using Callavio.BL;
using Callavio.BL.Managers;
using Xunit;
using Context = Callavio.BL.Managers.BusinessEventsManager.WorkingContextType;
using Status = Callavio.BL.BusinessEvents.BusinessEventStatus;
using TagStatus = Callavio.BL.Tags.TagStatusType;
using Type = Callavio.BL.BusinessEvents.BusinessEventType;

namespace Callavio.Tests
{
    // the rules the screens rest on
    public class RuleTests : DeviceTest
    {
        /// <summary>
        /// Calls IncreaseBusinessEventStatus count times on the same Id and keeps each returned
        /// Status, so the array traces the path through the statuses. The lambda argument is
        /// ignored and only count matters. ToArray forces the calls in order, and a count of 0
        /// returns an empty array without touching the event.
        /// </summary>
        static int[] Steps(BusinessEvents be, int count)
        {
            return Enumerable.Range(0, count).Select(Sel => BusinessEventsManager.IncreaseBusinessEventStatus(be.Id).Status).ToArray();
        }

        /// <summary>
        /// Only Type and Status are set, both as ints; Id and the other fields keep their defaults
        /// and the event is never saved.
        /// </summary>
        static BusinessEvents Copy(Type type, Status status)
        {
            return new BusinessEvents { Type = (int)type, Status = (int)status };
        }

        [Fact]
        public void StatusStepsOfADdcResetItsLabelsOnceLoaded()
        {
            BusinessEvents be = Mission(Type.ShippingRetreival, "00012345");
            // A Checked scan of the first label in the loading context moves the saved event to
            // Loading, as the next line confirms.
            TagsManager.ScanTag(Context.Loading, be, TagsManager.GetTags(be.Id)[0], Tags.ScanSourceType.barcode, TagStatus.Checked);
            Assert.Equal((int)Status.Loading, Stored(be).Status);

            // One step from Loading gives Loaded, and the checked count then reads 0, so reaching
            // Loaded resets every label's checked state before unloading.
            Assert.Equal(new[] { (int)Status.Loaded }, Steps(be, 1));
            Assert.Equal(0, TagsManager.GetTagsCheckedCount(TagsManager.GetTags(be.Id)));
            // For ShippingRetreival the supplier check comes last: Unloading, Unloaded, then
            // SupplierChecked.
            Assert.Equal(new[] { (int)Status.Unloading, (int)Status.Unloaded, (int)Status.SupplierChecked }, Steps(be, 3));
        }

        [Fact]
        public void StatusStepsOfADdrGoBackToTheWarehouseAfterTheChecks()
        {
            BusinessEvents be = Mission(Type.ShippingRefilling, "00012347");
            // For ShippingRefilling five steps from the seeded status give Loading, Loaded,
            // SupplierChecked, Unloading, Unloaded, so the check sits between loading and
            // unloading.
            Assert.Equal(new[] { (int)Status.Loading, (int)Status.Loaded, (int)Status.SupplierChecked, (int)Status.Unloading, (int)Status.Unloaded }, Steps(be, 5));
        }

        [Fact]
        public void ScreenRulesFollowTheContextTheTypeAndTheCounts()
        {
            // In loading, ReadyToLoad validates with the counts 3 and 3 but not with 3 and 4.
            Assert.True(BusinessEventsManager.IsBusinessEventValidationAllowed(Context.Loading, Copy(Type.ShippingRetreival, Status.ReadyToLoad), 3, 3));
            Assert.False(BusinessEventsManager.IsBusinessEventValidationAllowed(Context.Loading, Copy(Type.ShippingRetreival, Status.ReadyToLoad), 3, 4));
            // The count rule depends on the type: a Loading ShippingInventoried validates with 3
            // and 1, while a ShippingRetreival is refused with 3 and 2.
            Assert.True(BusinessEventsManager.IsBusinessEventValidationAllowed(Context.Loading, Copy(Type.ShippingInventoried, Status.Loading), 3, 1));
            Assert.False(BusinessEventsManager.IsBusinessEventValidationAllowed(Context.Loading, Copy(Type.ShippingRetreival, Status.Loading), 3, 2));
            // In unloading after SupplierChecked, ShippingRefilling may validate but
            // ShippingRetreival may not, with the same counts.
            Assert.True(BusinessEventsManager.IsBusinessEventValidationAllowed(Context.Unloading, Copy(Type.ShippingRefilling, Status.SupplierChecked), 2, 2));
            Assert.False(BusinessEventsManager.IsBusinessEventValidationAllowed(Context.Unloading, Copy(Type.ShippingRetreival, Status.SupplierChecked), 2, 2));

            // ShippingPurchasing may not scan even at a second count of 0. A Loaded
            // ShippingRetreival in unloading may scan at 3 and 2 but not at 3 and 3, once the
            // counts meet.
            Assert.False(BusinessEventsManager.IsBusinessEventScanBarCodeAllowed(Context.Loading, Copy(Type.ShippingPurchasing, Status.ReadyToLoad), 3, 0));
            Assert.True(BusinessEventsManager.IsBusinessEventScanBarCodeAllowed(Context.Unloading, Copy(Type.ShippingRetreival, Status.Loaded), 3, 2));
            Assert.False(BusinessEventsManager.IsBusinessEventScanBarCodeAllowed(Context.Unloading, Copy(Type.ShippingRetreival, Status.Loaded), 3, 3));

            // Quantity input is allowed only in the first of these cases: checking a Loaded
            // ShippingUninventoried.
            Assert.True(BusinessEventsManager.IsBusinessEventQuantityInputAllowed(Context.Checking, Copy(Type.ShippingUninventoried, Status.Loaded), 0, 5));
            Assert.False(BusinessEventsManager.IsBusinessEventQuantityInputAllowed(Context.Loading, Copy(Type.ShippingInventoried, Status.ReadyToLoad), 3, 0));
            Assert.False(BusinessEventsManager.IsBusinessEventQuantityInputAllowed(Context.Checking, Copy(Type.ShippingRetreival, Status.Unloaded), 3, 0));
        }

        [Fact]
        public void OperationPointsAndTheCheckToDo()
        {
            Mission(Type.ShippingRefilling, "00012347");
            // The CLI002 mission is already Unloaded, which puts it in the checking list and
            // leaves it out of the loading list.
            BusinessEvents ddc = Mission(Type.ShippingRetreival, "00023456", "CLI002", status: Status.Unloaded);

            // Each list starts with a fixed leading entry, followed by the points in client / zip
            // form. Loading shows the CLI001 mission and checking shows only the Unloaded CLI002
            // one.
            Assert.Equal(new[] { "Dépôt", "CLI001 / 69003" }, BusinessEventsManager.GetBusinessOperationPoints(Context.Loading, ""));
            Assert.Equal(new[] { "", "CLI002 / 69003" }, BusinessEventsManager.GetBusinessOperationPoints(Context.Checking, ""));
            // Before any check exists, the same point is unknow in loading and ClientCheck in
            // checking.
            Assert.Equal(Checks.CheckContextStatus.unknow, BusinessEventsManager.GetCheckContext(Context.Loading, "CLI002 / 69003"));
            Assert.Equal(Checks.CheckContextStatus.ClientCheck, BusinessEventsManager.GetCheckContext(Context.Checking, "CLI002 / 69003"));

            // Inserting a client check writes its PublicId onto the saved Unloaded event and moves
            // the point to SupplierCheck. The point's description lookup then returns the check's
            // OperationDescription.
            Checks check = CheckManager.GetCheck(CheckManager.InsertClientCheck("CLI002 / 69003", "", 0, 0));
            Assert.Equal(check.PublicId, Stored(ddc).CheckId);
            Assert.Equal(Checks.CheckContextStatus.SupplierCheck, BusinessEventsManager.GetCheckContext(Context.Checking, "CLI002 / 69003"));
            Assert.Equal(check.OperationDescription, BusinessEventsManager.GetOperationPointCheckDescriptionFromCheck("CLI002 / 69003"));
            // A supplier update for CLI001, which has no client check, returns 0.
            Assert.Equal(0, CheckManager.UpdateSupplierCheck("CLI001 / 69003", ""));
        }

        [Fact]
        public void ScanTagDecidesOnTheStoredEventAndRefusesARepeat()
        {
            BusinessEvents be = Mission(Type.ShippingRetreival, "00012345");
            Tags tag = TagsManager.GetTags(be.Id)[0];
            // grouped copies only the type with a Loaded status and is never saved. The outcomes
            // and the saved Loading status therefore follow the saved event reached through the
            // tag, not grouped.
            BusinessEvents grouped = new BusinessEvents { Type = be.Type, Status = (int)Status.Loaded };

            Assert.False(TagsManager.ScanTag(Context.Unloading, grouped, tag, Tags.ScanSourceType.barcode, TagStatus.Checked));
            Assert.True(TagsManager.ScanTag(Context.Loading, grouped, tag, Tags.ScanSourceType.barcode, TagStatus.Checked));
            Assert.Equal((int)Status.Loading, Stored(be).Status);
            // A repeat scan of the already checked tag is refused even from another source. A
            // contextMenu scan with unknow is accepted and clears the check, so the count returns
            // to 0.
            Assert.False(TagsManager.ScanTag(Context.Loading, grouped, tag, Tags.ScanSourceType.handMade, TagStatus.Checked));
            Assert.True(TagsManager.ScanTag(Context.Loading, grouped, tag, Tags.ScanSourceType.contextMenu, TagStatus.unknow));
            Assert.Equal(0, TagsManager.GetTagsCheckedCount(TagsManager.GetTags(be.Id)));
        }

        [Fact]
        public void NewLabelsRefuseDuplicatesAndCodesOutOfFormat()
        {
            BusinessEvents ddr = Mission(Type.ShippingRefilling, "00012347", tags: 0);
            // The event starts with no labels and a RegexDetail pattern, and is saved before any
            // new code is scanned.
            ddr.RegexDetail = "^CLI001";
            BusinessEventsManager.SaveBusinessEvent(ddr);

            // A matching new code is accepted and moves the event to Loading. The same code again
            // is refused, and so is a code that does not match the pattern.
            Assert.True(TagsManager.ScanNewTag(Context.Loading, ddr, "CLI00100012347000099"));
            Assert.Equal((int)Status.Loading, Stored(ddr).Status);
            Assert.False(TagsManager.ScanNewTag(Context.Loading, ddr, "CLI00100012347000099"));
            Assert.False(TagsManager.ScanNewTag(Context.Loading, ddr, "XXX00100012347000098"));

            // The event is reloaded before WithDuplicates is set, so the save writes over the
            // current saved row rather than the copy held since the first save. With the flag set,
            // the repeated code is accepted.
            ddr = Stored(ddr);
            ddr.WithDuplicates = true;
            BusinessEventsManager.SaveBusinessEvent(ddr);
            Assert.True(TagsManager.ScanNewTag(Context.Loading, ddr, "CLI00100012347000099"));
        }

        [Fact]
        public void CountsAndTheWarningBeforeTheLastLabelIsMissing()
        {
            // Five labels with quantities 2, 3, 1, 1 and 1, one per status, with Checked appearing
            // twice.
            List<Tags> tags = new List<Tags>
            {
                new Tags("x", "a", TagStatus.Checked, 2, ""),
                new Tags("x", "b", TagStatus.Checked, 3, ""),
                new Tags("x", "c", TagStatus.Missing, 1, ""),
                new Tags("x", "d", TagStatus.Improper, 1, ""),
                new Tags("x", "e", TagStatus.unknow, 1, "")
            };
            // Checked count 2 counts the two Checked labels, and with true it sums their
            // quantities, 2 + 3 = 5; GetTagsCount with false gives 4 for these five labels.
            Assert.Equal((2, 5, 4), (TagsManager.GetTagsCheckedCount(tags), TagsManager.GetTagsCheckedCount(tags, true), TagsManager.GetTagsCount(tags, false)));
            Assert.Equal((1, 1), (TagsManager.GetTagsMissedCount(tags), TagsManager.GetTagsImproperCount(tags)));

            BusinessEvents be = Mission(Type.ShippingRetreival, "00012345", tags: 0);
            // With all five labels, missingArchive returns an empty message.
            Assert.Equal("", TagsManager.CheckMenuScanTag(Context.Loading, be, tags, UsersManager.ContextMenuTagType.missingArchive));
            tags.RemoveRange(0, 2);
            // Once both Checked labels are removed, improperArchive returns the cancellation
            // warning, while cancelScan still returns an empty message.
            Assert.Contains("sera annulée", TagsManager.CheckMenuScanTag(Context.Loading, be, tags, UsersManager.ContextMenuTagType.improperArchive));
            Assert.Equal("", TagsManager.CheckMenuScanTag(Context.Loading, be, tags, UsersManager.ContextMenuTagType.cancelScan));
        }
    }
}
