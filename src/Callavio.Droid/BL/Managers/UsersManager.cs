/*
 * Reads the current user's ids and test flag through DroidSystemManager, and builds the
 * context-menu actions offered for a kind of business event. Each getter makes a new
 * DroidSystemManager and reads one key with the static application context. GetContextMenuTags
 * picks the ContextMenuTagType entries that apply to the event type and pairs each one with its
 * label from GetContextMenuTagDescription.
 */
using System;
using System.Collections.Generic;

namespace Callavio.BL.Managers
{
    public class UsersManager
    {
        // the values are the ids of the label context menu's items: never 0
        public enum ContextMenuTagType
        {
            cancelScan = 1,
            missingArchive = 2,
            improperArchive = 3,
            MissingArticles = 4
        }

        public UsersManager()
        {
        }

        //#############################################################
        // USER SETTINGS
        //#############################################################
        public static string GetUserId()
        {
            return GetPreference("UserId");
        }

        public static string GetCompanyId()
        {
            return GetPreference("CompanyId");
        }

        public static string GetEquipmentId()
        {
            return GetPreference("EquipmentId");
        }

        /// <summary>
        /// Unlike the string getters, TestMode is read as a boolean through GetUserPreference
        /// rather than through GetPreference.
        /// </summary>
        public static bool IsUserAllowedForTest()
        {
            return new DroidSystemManager().GetUserPreference(Android.App.Application.Context, "TestMode");
        }

        /// <summary>
        /// The three string getters share this helper. It makes a new DroidSystemManager on each
        /// call and passes the static application context, so no activity instance is needed here.
        /// </summary>
        private static string GetPreference(string key)
        {
            return new DroidSystemManager().GetUserPreferenceString(Android.App.Application.Context, key);
        }

        //#############################################################
        // CONTEXT MENUS
        //#############################################################
        public static Dictionary<ContextMenuTagType, string> GetContextMenuTags(BusinessEvents.BusinessEventType type)
        {
            // A fresh dictionary is made on each call, so a caller may change it without affecting
            // later menus.
            Dictionary<ContextMenuTagType, string> menu = new Dictionary<ContextMenuTagType, string>();

            // An event type without a case below falls through the switch, since there is no
            // default, so the result is an empty dictionary rather than null.
            switch (type)
            {
                // ShippingRetreival and ShippingInventoried share one three-action menu. Each case
                // adds every tag only once, since Dictionary.Add throws on a repeated key.
                case BusinessEvents.BusinessEventType.ShippingRetreival:
                case BusinessEvents.BusinessEventType.ShippingInventoried:
                    menu.Add(ContextMenuTagType.cancelScan, GetContextMenuTagDescription(ContextMenuTagType.cancelScan));
                    menu.Add(ContextMenuTagType.missingArchive, GetContextMenuTagDescription(ContextMenuTagType.missingArchive));
                    menu.Add(ContextMenuTagType.improperArchive, GetContextMenuTagDescription(ContextMenuTagType.improperArchive));
                    break;
                // Refilling offers cancel and missing archive, but not improper archive.
                case BusinessEvents.BusinessEventType.ShippingRefilling:
                    menu.Add(ContextMenuTagType.cancelScan, GetContextMenuTagDescription(ContextMenuTagType.cancelScan));
                    menu.Add(ContextMenuTagType.missingArchive, GetContextMenuTagDescription(ContextMenuTagType.missingArchive));
                    break;
                // Purchasing is the only type given all four tags: it adds MissingArticles to the
                // three-action set.
                case BusinessEvents.BusinessEventType.ShippingPurchasing:
                    menu.Add(ContextMenuTagType.cancelScan, GetContextMenuTagDescription(ContextMenuTagType.cancelScan));
                    menu.Add(ContextMenuTagType.missingArchive, GetContextMenuTagDescription(ContextMenuTagType.missingArchive));
                    menu.Add(ContextMenuTagType.improperArchive, GetContextMenuTagDescription(ContextMenuTagType.improperArchive));
                    menu.Add(ContextMenuTagType.MissingArticles, GetContextMenuTagDescription(ContextMenuTagType.MissingArticles));
                    break;
                // ShippingUninventoried offers cancel only.
                case BusinessEvents.BusinessEventType.ShippingUninventoried:
                    menu.Add(ContextMenuTagType.cancelScan, GetContextMenuTagDescription(ContextMenuTagType.cancelScan));
                    break;
            }

            return menu;
        }

        /// <summary>
        /// Maps each tag to its French display label. A value outside the four named members, such
        /// as one cast from an int, takes the default branch.
        /// </summary>
        private static string GetContextMenuTagDescription(ContextMenuTagType menuType)
        {
            switch (menuType)
            {
                case ContextMenuTagType.cancelScan:
                    return "Annuler le flashage";
                case ContextMenuTagType.missingArchive:
                    return "Archive absente";
                case ContextMenuTagType.improperArchive:
                    return "Archive non conforme";
                case ContextMenuTagType.MissingArticles:
                    return "Articles manquants";
                default:
                    return "";
            }
        }
    }
}
