// Stands in for the scan SDK's Java classes com.galvorio.torrelio.ml.scan.TorrelioScanAnalyzerOptions
// and TorrelioScanAnalyzerOptions$Creator (the Java objects the binding's wrappers reach).
using Java.Interop;

namespace StandIn.ScanSdk
{
    [JavaClass("com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions")]
    internal class TorrelioScanAnalyzerOptions
    {
        public int mode;
        public bool errorCheck;
        public bool photoMode;
        public int viewType;

        TorrelioScanAnalyzerOptions(int mode, bool errorCheck, bool photoMode, int viewType)
        {
            this.mode = mode;
            this.errorCheck = errorCheck;
            this.photoMode = photoMode;
            this.viewType = viewType;
        }

        [JavaClass("com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator")]
        internal class Creator
        {
            int mode;
            bool errorCheck;
            bool photoMode;
            int viewType;

            public Creator()
            {
            }

            /// <summary>The code types to read, ORed together (0: all).</summary>
            public Creator setTorrelioScanTypes(int type, int[] moreTypes)
            {
                mode = type;
                foreach (var t in moreTypes ?? new int[0])
                    mode |= t;
                return this;
            }

            public Creator setErrorCheck(bool errorCheck)
            {
                this.errorCheck = errorCheck;
                return this;
            }

            public Creator setPhotoMode(bool photoMode)
            {
                this.photoMode = photoMode;
                return this;
            }

            public Creator setViewType(int viewType)
            {
                this.viewType = viewType;
                return this;
            }

            public TorrelioScanAnalyzerOptions create()
            {
                return new TorrelioScanAnalyzerOptions(mode, errorCheck, photoMode, viewType);
            }
        }
    }
}
