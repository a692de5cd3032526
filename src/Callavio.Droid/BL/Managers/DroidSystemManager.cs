/*
 * Android helpers that read boolean and string values from the default shared preferences, give
 * the check pictures folder beside the database, and report the OS and app version strings.
 * Preference reads fall back to the application context when none is passed, and give false or
 * empty for an empty key.
 */
using System;
using System.IO;
using System.Reflection;
using Android.Content;
using Android.Preferences;

namespace Callavio.BL.Managers
{
    public class DroidSystemManager
    {
        private const string CheckPicturesFolderName = "Checks";

        public DroidSystemManager()
        {
        }

        //#############################################################
        // PREFERENCES
        //#############################################################
        public bool GetUserPreference(Context context, string key)
        {
            // A null context falls back to the application context. Missing preferences or an
            // empty key give false.
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(context ?? Android.App.Application.Context);
            if (preferences == null || string.IsNullOrEmpty(key))
            {
                return false;
            }
            // A key that was never set reads as false.
            return preferences.GetBoolean(key, false);
        }

        public string GetUserPreferenceString(Context context, string key)
        {
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(context ?? Android.App.Application.Context);
            if (preferences == null || string.IsNullOrEmpty(key))
            {
                return "";
            }
            // A key that was never set reads as empty, and a null stored value is turned into
            // empty too.
            return preferences.GetString(key, "") ?? "";
        }

        //#############################################################
        // SYSTEM
        //#############################################################
        // in the app's data folder (as the data base)
        public static string GetCheckPicturesFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), CheckPicturesFolderName);
            // Created on each call when absent, so callers can write or look up pictures right
            // away.
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GetOsName()
        {
            return "Android " + Android.OS.Build.VERSION.Release;
        }

        public static string GetReleaseName()
        {
            Version version = typeof(DroidSystemManager).Assembly.GetName().Version;
            if (version == null)
            {
                return "";
            }
            return version.ToString(3);
        }
    }
}
