// Stand-in: plain stand-in of Mono.Android's Android.Content (context, intents, preferences, resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Locations;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context
    {
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService:
                    return new InputMethodManager();
                case LocationService:
                    return LocationManager.Instance;
                default:
                    return null;
            }
        }
    }

    public class Intent
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public Type Component { get; }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out object value) && value is int number ? number : defaultValue;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        // values/Strings.xml of the app, read at run time
        public string GetText(int id)
        {
            string name = ActivityThread.ResourceName("String", id);
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "values", "Strings.xml");
            // A name with no matching string gives null here, while Android's getText throws
            // Resources.NotFoundException for an unknown id.
            return XDocument.Load(file).Root.Elements("string").FirstOrDefault(Whr => (string)Whr.Attribute("name") == name)?.Value;
        }
    }
}

namespace Android.Preferences
{
    using Android.Content;

    // the default preferences, kept as key=value lines in the app's data folder
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            // Each call returns a new object loaded from the file, so edits reach other instances
            // only through Commit; Android hands out one shared instance per preferences file.
            return new SharedPreferences();
        }

        class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
        {
            readonly Dictionary<string, string> values = new Dictionary<string, string>();

            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "preferences.txt");

            public SharedPreferences()
            {
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath).Where(Whr => Whr.Contains("=")))
                    {
                        values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                    }
                }
            }

            public string GetString(string key, string defValue)
            {
                return values.TryGetValue(key, out string value) ? value : defValue;
            }

            public bool GetBoolean(string key, bool defValue)
            {
                return values.TryGetValue(key, out string value) && bool.TryParse(value, out bool flag) ? flag : defValue;
            }

            public ISharedPreferencesEditor Edit()
            {
                // The editor is the preferences object itself, so PutString is visible to
                // GetString before Commit, unlike Android, whose editor holds changes until commit
                // or apply.
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                values[key] = value;
                return this;
            }

            public bool Commit()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, values.Select(Sel => Sel.Key + "=" + Sel.Value));
                return true;
            }
        }
    }
}
