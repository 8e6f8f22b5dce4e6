// Stands in for the scan SDK's Java class com.galvorio.torrelio.hmsscankit.ScanKitActivity: the
// camera view. It reads the code the stand-in camera sees (StandIn.Camera, `camera CODE`).
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Interop;

namespace StandIn.ScanSdk
{
    [JavaClass("com/galvorio/torrelio/hmsscankit/ScanKitActivity")]
    internal class ScanKitActivity : Activity
    {
        public const string Name = "com.galvorio.torrelio.hmsscankit.ScanKitActivity";

        bool _done;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StandIn.Camera.Request(code => RunOnUiThread(() => OnCode(code)));
        }

        /// <summary>A code was read: Ok with the TorrelioScan in the "SCAN_RESULT" extra.</summary>
        void OnCode(string code)
        {
            if (_done)
                return;
            _done = true;
            var scan = Java.Lang.Object.GetObject<Java.Lang.Object>(JavaVm.NewRef(new TorrelioScan(code)), JniHandleOwnership.TransferLocalRef);
            var data = new Intent();
            data.PutExtra(ScanUtil.RESULT, (IParcelable)scan);
            SetResult(Result.Ok, data);
            Finish();
        }

        public override void OnBackPressed()
        {
            if (_done)
                return;
            _done = true;
            SetResult(Result.Canceled);
            Finish();
        }
    }
}
