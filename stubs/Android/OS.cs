// Stand-in for the rest of Mono.Android that the app calls: the OS version, device identity, telephony,
// media, graphics, text and the framework's own constants (Android.Manifest, Android.Resource).
using System;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string Internet = "android.permission.INTERNET";
            public const string UseBiometric = "android.permission.USE_BIOMETRIC";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string CaptureAudioOutput = "android.permission.CAPTURE_AUDIO_OUTPUT";
        }
    }

    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 17367043, SimpleSpinnerItem = 17367048, SimpleSpinnerDropDownItem = 17367049;
        }

        public static class Id
        {
            public const int List = 16908298;
        }

        public static class Color
        {
            public const int Transparent = 17170445;
        }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { M = 23, P = 28, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Tiramisu (API 33) here, whatever device the app is meant to run on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Environment { }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Gives the fixed Device.AndroidId for android_id and null for every other name,
            /// unlike Android, which returns the stored setting.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Device.AndroidId : null;
        }
    }
}

namespace Android.Telephony
{
    public class TelephonyManager
    {
        /// <summary>
        /// Both values are fixed and need no permission here, unlike Android 10 and later, where an
        /// ordinary app reading the IMEI or SIM serial gets a SecurityException.
        /// </summary>
        public string Imei => "358240051111110";
        public string SimSerialNumber => "89234000000000000017";
    }

    public class SmsManager
    {
        public static SmsManager Default { get; } = new SmsManager();

        /// <summary>
        /// Nothing is sent and SEND_SMS is not checked; the message is only logged to
        /// Device.Events.
        /// </summary>
        public void SendTextMessage(string destinationAddress, string scAddress, string text, object sentIntent, object deliveryIntent) =>
            Device.Events.Add("SMS sent to " + destinationAddress);
    }

    public class CarrierConfigManager { }
}

namespace Android.Telephony.Gsm
{
    public class SmsMessage { }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Media
{
    public class MediaPlayer
    {
        readonly string name;

        MediaPlayer(string name) { this.name = name; }

        /// <summary>A player for one of the app's raw resources; null where the app has no such sound.</summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            string name = Device.RawName(resid);
            return name != null && Device.App.GetManifestResourceNames() is string[] names && Array.Exists(names, n => n.StartsWith("raw/" + name + "."))
                ? new MediaPlayer(name) : null;
        }

        public void Start() => Device.Events.Add("Sound played: raw/" + name);
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Graphics
{
    public class Bitmap
    {
        public Bitmap(int width, int height, byte[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; }
        public int Height { get; }
        /// <summary>BGRA, four bytes a pixel.</summary>
        public byte[] Pixels { get; }
    }

    public struct Color
    {
        /// <summary>
        /// An empty Color here, not the opaque blue that Android's Color.Blue gives.
        /// </summary>
        public static Color Blue => new Color();
    }

    public class Typeface
    {
        public static Typeface Serif { get; } = new Typeface();
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }
}

namespace Android.Icu.Text
{
    public class SimpleDateFormat { }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, NumberVariationPassword = 16, NumberFlagDecimal = 8192 }

    public interface ISpanned { }

    public class Spanned : ISpanned
    {
        readonly string text;

        public Spanned(string text) { this.text = text; }

        public override string ToString() => text;
    }

    public static class Html
    {
        /// <summary>The text of an HTML fragment; a link shows its address after its words.</summary>
        public static ISpanned FromHtml(string source)
        {
            // A link's address is written out in brackets after its words, while Android keeps the
            // link as a clickable span and shows only the words.
            string text = Regex.Replace(source, "<a\\s+href=\"([^\"]*)\"[^>]*>(.*?)</a>", m => m.Groups[2].Value + " (" + m.Groups[1].Value.Trim() + ")",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(Regex.Replace(text, "<(br|/p|/h\\d|/li)[^>]*>", "\n", RegexOptions.IgnoreCase), "<[^>]+>", "");
            return new Spanned(System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "[ \\t\\r]*\\n\\s*", "\n")).Trim());
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
