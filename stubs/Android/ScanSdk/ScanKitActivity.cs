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

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTitle("Наведите камеру на штрихкод");
            StandIn.Camera.Request(OnCode);
        }

        /// <summary>Ok with the read code as a TorrelioScan in the "SCAN_RESULT" extra; no code (Back): Canceled.</summary>
        void OnCode(string code)
        {
            if (IsFinishing)
                return;
            if (code == null)
            {
                SetResult(Result.Canceled);
                Finish();
                return;
            }
            var scan = Java.Lang.Object.GetObject<Java.Lang.Object>(JavaVm.NewRef(new TorrelioScan(code)), JniHandleOwnership.TransferLocalRef);
            var data = new Intent();
            data.PutExtra(ScanUtil.RESULT, (IParcelable)scan);
            SetResult(Result.Ok, data);
            Finish();
        }

        public override void OnBackPressed()
        {
            StandIn.Camera.Cancel();
        }
    }
}
