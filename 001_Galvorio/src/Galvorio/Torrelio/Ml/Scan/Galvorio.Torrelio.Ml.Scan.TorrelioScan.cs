/*
 * Exposes Java scan-result objects to managed code. The base wrapper reads the decoded text
 * straight from a Java instance field. The derived result type also implements IParcelable on the
 * Java side. Each class keeps its own _members table keyed to its own Java class name, so handles
 * and lookups resolve against the right class. Instances are only created around existing Java
 * handles through the protected constructors.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Galvorio.Torrelio.Ml.Scan {

	[Register ("com/galvorio/torrelio/ml/scan/TorrelioScanBase", DoNotGenerateAcw=true)]
	public partial class TorrelioScanBase : global::Java.Lang.Object {

		// The decoded text of the code, as read.
		[Register ("originalValue")]
		public string? OriginalValue {
			get {
				// Field name plus the JNI descriptor of java.lang.String. It must match the Java
				// field, or the lookup fails on first read.
				const string __id = "originalValue.Ljava/lang/String;";

				// Uses the base class's own table, so the field resolves on the base Java class
				// even when this is a TorrelioScan.
				var __v = _members.InstanceFields.GetObjectValue (__id, this);
				// TransferLocalRef hands the local reference to the conversion, which releases it
				// after the text is copied into a managed string.
				return JNIEnv.GetString (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/ml/scan/TorrelioScanBase", typeof (TorrelioScanBase));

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

		protected TorrelioScanBase (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	[Register ("com/galvorio/torrelio/ml/scan/TorrelioScan", DoNotGenerateAcw=true)]
	public partial class TorrelioScan : global::Galvorio.Torrelio.Ml.Scan.TorrelioScanBase, global::Android.OS.IParcelable {

		/// <summary>
		/// A separate table for the subclass. The JniPeerMembers override returns it, while
		/// OriginalValue keeps using the base table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/ml/scan/TorrelioScan", typeof (TorrelioScan));

		/// <summary>
		/// `new` hides the base class_ref, so each class reports its own Java class handle.
		/// </summary>
		internal static new IntPtr class_ref {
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
		/// Forwards to the base wrapper, which takes or shares the handle according to transfer.
		/// </summary>
		protected TorrelioScan (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}
}
