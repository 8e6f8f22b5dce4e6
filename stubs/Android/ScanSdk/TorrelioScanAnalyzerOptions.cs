// Stands in for the scan SDK's Java classes com.galvorio.torrelio.ml.scan.TorrelioScanAnalyzerOptions
// and TorrelioScanAnalyzerOptions$Creator (the Java objects the binding's wrappers reach). The app
// asks for every code type, which is what the stand-in camera reads, so the options keep nothing.
using Java.Interop;

namespace StandIn.ScanSdk
{
    [JavaClass("com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions")]
    internal class TorrelioScanAnalyzerOptions
    {
        [JavaClass("com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator")]
        internal class Creator
        {
            public Creator()
            {
            }

            /// <summary>The code types to read, ORed together (0: all).</summary>
            public Creator setTorrelioScanTypes(int type, int[] moreTypes)
            {
                return this;
            }

            public TorrelioScanAnalyzerOptions create()
            {
                return new TorrelioScanAnalyzerOptions();
            }
        }
    }
}
