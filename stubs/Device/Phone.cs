// Stand-in: the phone (the host's part and no more): starts the app's launcher, prints the screen, takes touches as typed commands.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Preferences;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Xamarin.Controls;
using ZXing.Mobile;

namespace Callavio.Device
{
    public class Phone
    {
        // the data folder becomes the app's (Xamarin's Personal folder, XDG_DOCUMENTS_DIR here); preferences KEY=VALUE are set before the start
        public Phone(string dataFolder, params string[] preferences)
        {
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.GetFullPath(dataFolder));
            foreach (string preference in preferences)
            {
                SetPreference(preference.Substring(0, preference.IndexOf('=')), preference.Substring(preference.IndexOf('=') + 1));
            }
            ActivityThread.Launch(typeof(Callavio.Droid.MainActivity).Assembly);
        }

        public bool Running { get; private set; } = true;

        View Root => MobileBarcodeScanner.Active?.CustomOverlay ?? ActivityThread.Current?.ContentView;

        public string Run(string command)
        {
            string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string message = words.Length == 0 ? null : Execute(words[0], words.Skip(1).ToArray());
            ActivityThread.RunPending();
            if (ActivityThread.Current == null)
            {
                Running = false;
            }
            return (message == null ? "" : message + "\n") + Screen();
        }

        string Execute(string verb, string[] args)
        {
            string arg = string.Join(" ", args);
            View view;
            switch (verb)
            {
                case "tap":
                    view = Find(arg);
                    if (view == null || !view.Enabled)
                    {
                        return view == null ? "pas de vue " + arg : arg + " est désactivé";
                    }
                    if (view is RadioButton && view.Parent is RadioGroup group)
                    {
                        group.Check(view.Id);
                    }
                    view.PerformClick();
                    return null;
                case "check":
                    view = Find(arg);
                    if (view is RadioButton && view.Parent is RadioGroup radioGroup)
                    {
                        radioGroup.Check(view.Id);
                    }
                    else
                    {
                        view?.PerformClick();
                    }
                    return view == null ? "pas de vue " + arg : null;
                case "type":
                case "done":
                    if (!(Find(args.FirstOrDefault() ?? "") is TextView text))
                    {
                        return "pas de champ " + args.FirstOrDefault();
                    }
                    if (verb == "type")
                    {
                        text.Text = string.Join(" ", args.Skip(1));
                    }
                    else
                    {
                        text.OnEditorAction(ImeAction.Done);
                    }
                    return null;
                case "item":
                case "long":
                    ListView list = Root?.FindViewById<ListView>(Android.Resource.Id.List);
                    if (list == null || !int.TryParse(arg, out int position) || position < 0 || position >= list.Count)
                    {
                        return "pas de ligne " + arg;
                    }
                    if (verb == "item")
                    {
                        list.PerformItemClick(list.Adapter.GetView(position, null, list), position, list.Adapter.GetItemId(position));
                    }
                    else
                    {
                        ActivityThread.ShowContextMenu(list, position);
                    }
                    return null;
                case "menu":
                    ActivityThread.ShowOptionsMenu();
                    return null;
                case "pick":
                    MenuItem item = ActivityThread.OpenMenu?.Items.FirstOrDefault(Whr => Whr.Title == arg || IdName(Whr.ItemId) == arg);
                    if (item == null)
                    {
                        return "pas de choix " + arg;
                    }
                    ActivityThread.Pick(item);
                    return null;
                case "select":
                    if (!(Find(args.FirstOrDefault() ?? "") is Spinner spinner) || args.Length < 2 || !int.TryParse(args[1], out int index) || index >= spinner.Count)
                    {
                        return "pas de choix " + arg;
                    }
                    spinner.SetSelection(index);
                    return null;
                case "dialog":
                    AlertDialog dialog = ActivityThread.Dialogs.LastOrDefault();
                    if (dialog == null || !dialog.ButtonTexts.Contains(arg))
                    {
                        return "pas de bouton " + arg;
                    }
                    ActivityThread.ClickDialogButton(dialog, arg);
                    return null;
                case "back":
                    if (!ActivityThread.Dismiss())
                    {
                        ActivityThread.Current?.OnBackPressed();
                    }
                    return null;
                case "gps":
                    LocationManager.Instance.SetLocation(double.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture));
                    return null;
                case "sign":
                    SignaturePadView pad = Views(Root).OfType<SignaturePadView>().FirstOrDefault();
                    pad?.AddStroke(new Point(20, 70), new Point(60, 20), new Point(100, 80), new Point(140, 30), new Point(180, 60));
                    return pad == null ? "pas de zone de signature" : null;
                case "scan":
                    if (MobileBarcodeScanner.Active == null)
                    {
                        return "pas de caméra ouverte";
                    }
                    MobileBarcodeScanner.Active.Show(arg);
                    return null;
                case "start":
                    Type type = ActivityThread.App.GetTypes().FirstOrDefault(Whr => Whr.Name == args.FirstOrDefault());
                    if (type == null)
                    {
                        return "pas d'activité " + args.FirstOrDefault();
                    }
                    Intent intent = new Intent(Application.Context, type);
                    foreach (string extra in args.Skip(1).Where(Whr => Whr.Contains("=")))
                    {
                        string key = extra.Substring(0, extra.IndexOf('='));
                        string value = extra.Substring(extra.IndexOf('=') + 1);
                        if (int.TryParse(value, out int number))
                        {
                            intent.PutExtra(key, number);
                        }
                        else
                        {
                            intent.PutExtra(key, value);
                        }
                    }
                    ActivityThread.Current.StartActivity(intent);
                    return null;
                case "pref":
                    SetPreference(args.FirstOrDefault() ?? "", string.Join(" ", args.Skip(1)));
                    return null;
                case "quit":
                    Running = false;
                    return null;
                default:
                    return "commande inconnue : " + verb;
            }
        }

        static void SetPreference(string key, string value)
        {
            PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutString(key, value).Commit();
        }

        static string IdName(int id)
        {
            return id == Android.Resource.Id.List ? "list" : ActivityThread.ResourceName("Id", id) ?? "";
        }

        static IEnumerable<View> Views(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return view;
            if (view is ViewGroup group && !(view is AdapterView))
            {
                foreach (View child in group.Children.SelectMany(Views))
                {
                    yield return child;
                }
            }
        }

        View Find(string name)
        {
            return Views(Root).FirstOrDefault(Whr => IdName(Whr.Id) == name) ?? Views(Root).FirstOrDefault(Whr => Whr is TextView text && text.Text == name);
        }

        public string Screen()
        {
            var lines = new List<string>();
            Activity activity = ActivityThread.Current;
            if (activity == null)
            {
                lines.Add("(application fermée)");
            }
            else
            {
                lines.Add(string.Format("== {0} ==", MobileBarcodeScanner.Active != null ? "Caméra" : activity.ActionBar.Title));
                foreach (View view in Views(Root).Where(Whr => !(Whr is ViewGroup) || Whr is AdapterView || Whr is RadioGroup || Whr is SignaturePadView))
                {
                    if (view.Parent is RadioGroup)
                    {
                        continue;
                    }
                    lines.Add(Describe(view));
                    if (view is ListView list)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            lines.Add(string.Format("  {0}: {1}", i, Row(list.Adapter.GetView(i, null, list))));
                        }
                    }
                }
                Menu menu = ActivityThread.OpenMenu;
                if (menu != null)
                {
                    lines.Add(string.Format("[menu{0}] {1}", menu.HeaderTitle == null ? "" : " " + menu.HeaderTitle, string.Join(" | ", menu.Items.Select(Sel => Sel.Title))));
                }
                foreach (AlertDialog dialog in ActivityThread.Dialogs)
                {
                    lines.Add(string.Format("[dialogue] {0} : {1} [{2}]", dialog.Title, dialog.Message, string.Join("] [", dialog.ButtonTexts)));
                }
            }
            lines.AddRange(ActivityThread.Toasts.Select(Sel => "[toast] " + Sel));
            lines.AddRange(ActivityThread.Sounds.Select(Sel => "[son] " + Sel));
            ActivityThread.Toasts.Clear();
            ActivityThread.Sounds.Clear();
            return string.Join("\n", lines);
        }

        static string Describe(View view)
        {
            string state = view.Enabled ? "" : " (désactivé)";
            switch (view)
            {
                case RadioGroup group:
                    return IdName(group.Id) + ": " + string.Join("  ", group.Children.OfType<RadioButton>().Select(Sel => (Sel.Checked ? "(x) " : "( ) ") + Sel.Text));
                case Spinner spinner:
                    return IdName(spinner.Id) + ": " + string.Join(" | ", Enumerable.Range(0, spinner.Count).Select(Sel => Sel == spinner.SelectedItemPosition ? "[" + spinner.GetItemAtPosition(Sel) + "]" : spinner.GetItemAtPosition(Sel).ToString()));
                case ListView list:
                    return IdName(list.Id) + ": " + list.Count + " ligne(s)";
                case SignaturePadView pad:
                    return IdName(pad.Id) + ": " + pad.Strokes.Count + " trait(s)";
                case ImageView image:
                    return IdName(image.Id) + ": image " + ActivityThread.ResourceName("Drawable", image.ImageResource);
                case CompoundButton button:
                    return IdName(button.Id) + ": " + (button.Checked ? "[x] " : "[ ] ") + button.Text + state;
                case TextView text:
                    string value = text.Text == "" && text.Hint != null ? "(" + text.Hint + ")" : text.Text.Replace("\n", "\n    ");
                    return string.Format("{0}: {1}{2}{3}", IdName(text.Id), value, text.TextColor == null ? "" : " {" + text.TextColor + "}", state);
                default:
                    return IdName(view.Id);
            }
        }

        static string Row(View row)
        {
            return string.Join(" | ", Views(row).Select(Sel => Sel is ImageView image ? ActivityThread.ResourceName("Drawable", image.ImageResource)
                : Sel is TextView text && text.Text != "" ? text.Text.Replace("\n", " ") + (text.TextColor == null ? "" : " {" + text.TextColor + "}") : null).Where(Whr => Whr != null));
        }
    }
}
