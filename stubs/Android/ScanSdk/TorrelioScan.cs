// Stands in for the scan SDK's Java classes com.galvorio.torrelio.ml.scan.TorrelioScanBase and
// TorrelioScan (a read code, Parcelable so it travels in the result Intent).
using Java.Interop;

namespace StandIn.ScanSdk
{
    [JavaClass("com/galvorio/torrelio/ml/scan/TorrelioScanBase")]
    internal class TorrelioScanBase
    {
        public string originalValue;

        public TorrelioScanBase(string originalValue)
        {
            this.originalValue = originalValue;
        }
    }

    [JavaClass("com/galvorio/torrelio/ml/scan/TorrelioScan")]
    internal class TorrelioScan : TorrelioScanBase
    {
        public TorrelioScan(string originalValue) : base(originalValue)
        {
        }
    }
}
