/*
 * Lets managed code start the Java scan activity through JNI. The shared _members table is keyed
 * to the Java class name and supplies the class handle through class_ref and ThresholdClass.
 * StartScan packs its arguments into a native buffer and calls the static int method by its JNI
 * signature. It keeps the object arguments alive until the call returns.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Torrelio.Hmsscankit {

	[Register ("com/galvorio/torrelio/hmsscankit/ScanUtil", DoNotGenerateAcw=true)]
	public partial class ScanUtil : global::Java.Lang.Object {

		// The result extra of the scan activity: a TorrelioScan.
		[Register ("RESULT")]
		public const string Result = "SCAN_RESULT";

		/// <summary>
		/// The JNI name must match the Register attribute. Every handle lookup and the StartScan
		/// call resolve through this one table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/hmsscankit/ScanUtil", typeof (ScanUtil));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object, and transfer decides whether this wrapper takes over the
		/// handle.
		/// </summary>
		protected ScanUtil (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Starts the scan activity for a result; 0 when it was started.
		[Register ("startScan", "(Landroid/app/Activity;ILcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions;)I", "")]
		public static unsafe int StartScan (global::Android.App.Activity? p0, int p1, global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions? p2)
		{
			// The method name plus JNI signature (Activity, int, options; returns int) must match
			// the Java method exactly, or the lookup fails at call time.
			const string __id = "startScan.(Landroid/app/Activity;ILcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions;)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				// A null activity is passed as a null JNI reference (IntPtr.Zero), so the Java
				// side decides what happens.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (p1);
				__args [2] = new JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
				// This is a static call, so no instance handle is needed.
				var __rm = _members.StaticMethods.InvokeInt32Method (__id, __args);
				return __rm;
			} finally {
				// In a finally block, so p0 and p2 stay reachable while the native call uses their
				// raw handles, even when the call throws.
				global::System.GC.KeepAlive (p0);
				global::System.GC.KeepAlive (p2);
			}
		}
	}
}
