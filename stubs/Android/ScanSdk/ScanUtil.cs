// Stands in for the scan SDK's Java class com.galvorio.torrelio.hmsscankit.ScanUtil.
using Android.App;
using Android.Content;
using Java.Interop;

namespace StandIn.ScanSdk
{
    [JavaClass("com/galvorio/torrelio/hmsscankit/ScanUtil")]
    internal static class ScanUtil
    {
        public const string RESULT = "SCAN_RESULT";
        public const int SUCCESS = 0;

        /// <summary>Starts the scan activity for requestCode; its result comes to activity.OnActivityResult.</summary>
        public static int startScan(Activity activity, int requestCode, TorrelioScanAnalyzerOptions options)
        {
            StandIn.Activities.Register(ScanKitActivity.Name, typeof(ScanKitActivity));
            activity.StartActivityForResult(new Intent().SetClassName(activity, ScanKitActivity.Name), requestCode);
            return SUCCESS;
        }
    }
}
