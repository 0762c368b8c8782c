// Stand-in for the Android-only packages the app uses: AndroidX, Xamarin.Essentials, Plugin.Fingerprint
// and ZXing.Net.Mobile. The sensor and camera wait for the stand-in phone; BarcodeWriter hands on to ZXing.Net.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity { }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.Core.Hardware.Fingerprint
{
    public class FingerprintManagerCompat
    {
        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        /// <summary>
        /// Hardware and an enrolled finger are always reported present in this stub.
        /// </summary>
        public bool IsHardwareDetected => true;
        public bool HasEnrolledFingerprints => true;
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Does nothing here, unlike Xamarin.Essentials, which hooks its platform features to the
        /// application.
        /// </summary>
        public static void Init(Android.App.Application application) { }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>Opens the file in the phone's viewer for its kind.</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            Device.Opened.Add(request.File.FullPath);
            Device.Events.Add("Opened " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public class AndroidSpecific { }
}

namespace Plugin.Fingerprint
{
    using Plugin.Fingerprint.Abstractions;

    public static class CrossFingerprint
    {
        internal static Func<Activity> CurrentActivity;

        public static void SetCurrentActivityResolver(Func<Activity> resolver) => CurrentActivity = resolver;
    }

    public class FingerprintImplementation
    {
        /// <summary>Waits for a finger on the sensor; the enrolled one authenticates.</summary>
        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig,
            CancellationToken cancellationToken = default)
        {
            var touch = new TaskCompletionSource<bool>();
            Device.Fingerprints.Add((CrossFingerprint.CurrentActivity?.Invoke(), touch));
            bool enrolled = await touch.Task;
            return new FingerprintAuthenticationResult
            {
                Status = enrolled ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed
            };
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public enum FingerprintAuthenticationResultStatus { Unknown, Succeeded, Failed, Canceled }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
    }
}

namespace ZXing.Mobile
{
    using ZXing.Common;

    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public bool UseCustomOverlay { get; set; }
        public View CustomOverlay { get; set; }

        /// <summary>
        /// Does nothing in this stub; no torch is switched.
        /// </summary>
        public void ToggleTorch() { }

        /// <summary>Opens the camera and waits until it sees a code; closed with back, it gives no result.</summary>
        public async Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            Device.Camera = new TaskCompletionSource<string>();
            string text = await Device.Camera.Task;
            return text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE);
        }
    }

    public class BarcodeWriter
    {
        public BarcodeFormat Format { get; set; }
        public EncodingOptions Options { get; set; }

        public Bitmap Write(string contents)
        {
            var image = new BarcodeWriterPixelData { Format = Format, Options = Options }.Write(contents);
            return new Bitmap(image.Width, image.Height, image.Pixels);
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler { }
}
