// The stand-in phone: installs the app on the stand-in Android (stubs/Android), starts the bank's receipts
// server, launches the app's launcher activity and carries out a person's commands, showing the screen after each.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using RendaDorBank;

namespace StandInPhone
{
    public class Phone
    {
        public const string Help = "Commands: tap ID | type ID TEXT | pick ID N | check ID | press LABEL | input TEXT | scan TEXT | touch | touch wrong | back | quit";
        int toastsShown, eventsShown;

        /// <summary>A new phone with the app installed and started, against a fresh bank.</summary>
        public Phone()
        {
            Bank.Reset();
            Environment.SetEnvironmentVariable("JALRETOR_RECEIPTS_URL", Receipts.Start());
            string home = Path.Combine(Path.GetTempPath(), "jalretor-phone");
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Device.Install(typeof(JalreTor.Welcome_Activity).Assembly);
            Device.Launch();
            Device.Settle();
        }

        /// <summary>Carries out one command, lets the app settle and shows the screen.</summary>
        public string Do(string command)
        {
            string note = null;
            Device.Attach();
            Device.Run(() => note = Act(command.Trim()));
            Device.Settle();
            return (note == null ? "" : "(" + note + ")\n") + Screen();
        }

        static string Act(string command)
        {
            string[] words = command.Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "tap":
                case "check":
                    View view = Find(rest);
                    if (view == null || !view.Enabled) return "no enabled view " + rest + " on the screen";
                    // A compound button is only ever set checked here, so tapping one that is
                    // already checked leaves it checked, whereas a click on Android toggles it.
                    if (view is CompoundButton button) button.Checked = true;
                    else view.PerformClick();
                    return null;
                case "type":
                    string[] idText = rest.Split(' ', 2);
                    if (Find(idText[0]) is not EditText edit || !edit.Enabled) return "no enabled text field " + idText[0] + " on the screen";
                    edit.Text = idText.Length > 1 ? idText[1] : "";
                    return null;
                case "pick":
                    string[] idRow = rest.Split(' ');
                    if (Find(idRow[0]) is not AdapterView list || idRow.Length < 2 || !int.TryParse(idRow[1], out int row) || row < 0 || row >= (list.Adapter?.Count ?? 0))
                        return "no such item to pick";
                    if (list is ListView) list.PerformItemClick(row);
                    else list.SetSelection(row);
                    return null;
                case "press":
                    return Device.TopDialog is AlertDialog dialog && dialog.Press(rest) ? null : "no button " + rest + " on the dialog";
                case "input":
                    EditText input = First<EditText>(Device.TopDialog?.Content);
                    if (input == null) return "the dialog has no text field";
                    input.Text = rest;
                    return null;
                case "scan":
                    return Device.Scan(rest) ? null : "the camera is not on";
                case "touch":
                    return Device.Touch(rest != "wrong") ? null : "nothing is waiting for a fingerprint";
                case "back":
                    if (Device.CameraOn) Device.Scan(null);
                    else if (Device.TopDialog != null)
                    {
                        if (Device.TopDialog.Cancelable) Device.TopDialog.Dismiss();
                    }
                    else Device.Top?.OnBackPressed();
                    return null;
                default:
                    return Help;
            }
        }

        static T First<T>(View view) where T : View => view as T ?? view?.Children.Select(First<T>).FirstOrDefault(v => v != null);

        static View Find(string name)
        {
            int id = Device.IdOf(name);
            return id == 0 ? null : Device.TopDialog?.FindViewById<View>(id) ?? Device.Top?.FindViewById<View>(id);
        }

        /// <summary>What the screen shows: the title, each view with its id, kind and text, the dialogs, and what happened.</summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            foreach (string happened in Device.Events.Skip(eventsShown)) screen.AppendLine("* " + happened);
            eventsShown = Device.Events.Count;
            Activity top = Device.Top;
            if (top == null) screen.AppendLine(Device.Home ? "(home screen: the app was left)" : "(the app is closed)");
            else
            {
                screen.AppendLine("== " + top.Title + " ==");
                Show(screen, top.Content, "");
                if (Device.CameraOn) screen.AppendLine("[camera on: hold a QR code to it (scan TEXT)]");
                if (Device.FingerprintWaiting) screen.AppendLine("[fingerprint sensor waiting (touch)]");
                foreach (Dialog dialog in Device.Dialogs.Where(d => d.Owner == top))
                {
                    screen.AppendLine(dialog is ProgressDialog ? "-- progress --" : "-- dialog --");
                    if (dialog is AlertDialog alert)
                    {
                        if (alert.Title != null) screen.AppendLine(alert.Title);
                        if (alert.Message != null) screen.AppendLine(alert.Message);
                    }
                    Show(screen, dialog.Content, "  ");
                    if (dialog is AlertDialog buttons && buttons.Buttons.Count > 0)
                        screen.AppendLine(string.Join(" ", buttons.Buttons.Values.Select(b => "[" + b.Label + "]")));
                }
            }
            foreach (string toast in Device.Toasts.Skip(toastsShown)) screen.AppendLine("toast: " + toast);
            toastsShown = Device.Toasts.Count;
            return screen.ToString();
        }

        /// <summary>What a camera held to the image reads from it, where it is a QR code.</summary>
        public static string Read(Android.Graphics.Bitmap bitmap)
        {
            var pixels = new ZXing.RGBLuminanceSource(bitmap.Pixels, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);
            ZXing.Result code = new ZXing.BarcodeReaderGeneric().Decode(pixels);
            return code == null ? "" : " QR code: " + code.Text;
        }

        static void Show(StringBuilder screen, View view, string indent)
        {
            if (view == null) return;
            if (view is TableRow row)
            {
                screen.AppendLine(indent + "  " + string.Join(" | ", row.Children.OfType<TextView>().Select(t => t.Text)));
                return;
            }
            string name = view.Id == -1 ? null : Device.NameOf(view.Id);
            string text = view switch
            {
                CompoundButton button => (button.Checked ? "(x) " : "( ) ") + button.Text,
                EditText edit => "\"" + edit.Text + "\"",
                TextView label => label.Text,
                AdapterView list => string.Concat(Enumerable.Range(0, list.Adapter?.Count ?? 0)
                    .Select(i => "\n" + indent + (list is Spinner && i == list.SelectedItemPosition ? "  * " : "    ") + i + ". " + list.Adapter.GetItem(i))),
                ImageView image => image.Bitmap == null ? "(no image)" : "(image " + image.Bitmap.Width + "x" + image.Bitmap.Height + ")" + Read(image.Bitmap),
                Android.Webkit.WebView web => web.Url + "\n" + web.Page,
                _ => null
            };
            if (name != null) screen.AppendLine(indent + name + " (" + view.GetType().Name + (view.Enabled ? "" : ", disabled") + "): " + text);
            else if (!string.IsNullOrEmpty(text)) screen.AppendLine(indent + text);
            foreach (View child in view.Children) Show(screen, child, indent);
        }
    }
}
