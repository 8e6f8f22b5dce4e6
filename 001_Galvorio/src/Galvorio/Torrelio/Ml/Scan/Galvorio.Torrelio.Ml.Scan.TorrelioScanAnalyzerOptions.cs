/*
 * Exposes a Java options object to C#: the four properties read and write its Java instance fields
 * through JNI on every access, and the nested Creator builds such objects through calls to Java
 * methods. Each Creator setter calls its Java counterpart and wraps the returned Java object as a
 * Creator, so setters can be chained before Create returns the finished options. Each setter and
 * Create has a static n_ callback and a lazily built delegate, so Java calls can reach managed
 * overrides of the virtual methods. All instances of a type share one static JniPeerMembers, which
 * resolves fields and methods by name and JNI signature.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;


namespace Galvorio.Torrelio.Ml.Scan {
	/// <summary>
	/// DoNotGenerateAcw=true means no Java callable wrapper is emitted, because the Java class
	/// named in Register already exists and this type only wraps it.
	/// </summary>
	[Register ("com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions", DoNotGenerateAcw=true)]
	public class TorrelioScanAnalyzerOptions : global::Java.Lang.Object {


		/// <summary>
		/// Nothing is cached on the managed side, so each get or set is a JNI round trip to the
		/// Java field. The ".Z" suffix is the JNI signature for boolean, and it must match the Java
		/// field's declared type for the field lookup to succeed.
		/// </summary>
		[Register ("errorCheck")]
		public bool ErrorCheck {
			get {
				return _members.InstanceFields.GetBooleanValue ("errorCheck.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("errorCheck.Z", this, value);
			}
		}

		/// <summary>
		/// ".I" is the JNI int signature; any int is passed through unchecked in both directions.
		/// </summary>
		[Register ("mode")]
		public int Mode {
			get {
				return _members.InstanceFields.GetInt32Value ("mode.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("mode.I", this, value);
			}
		}

		[Register ("photoMode")]
		public bool PhotoMode {
			get {
				return _members.InstanceFields.GetBooleanValue ("photoMode.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("photoMode.Z", this, value);
			}
		}

		/// <summary>
		/// Follows the same pattern as Mode, so a value written here is visible at once to Java
		/// code that reads viewType.
		/// </summary>
		[Register ("viewType")]
		public int ViewType {
			get {
				return _members.InstanceFields.GetInt32Value ("viewType.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("viewType.I", this, value);
			}
		}

		/// <summary>
		/// Handle of the Java class reference held by the shared _members, for code in this
		/// assembly that needs the raw jclass.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// The Java.Lang.Object base uses this table for member lookups, and it returns the one
		/// static instance shared by every object of this type.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// These two members report the Java class and the managed type this binding was declared
		/// for to the Java.Lang.Object base.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java instance, and transfer decides whether this wrapper takes over
		/// the given JNI reference or leaves it with the caller.
		/// </summary>
		protected TorrelioScanAnalyzerOptions (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// The JNI path string must match the Register attribute on the class, since field and
		/// method IDs are looked up under that class.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions", typeof (TorrelioScanAnalyzerOptions));
		/// <summary>
		/// Builder for the options object, in which each setter returns a Creator so calls can be
		/// chained and Create produces a TorrelioScanAnalyzerOptions.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
		[Register ("com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator", DoNotGenerateAcw=true)]
		public class Creator : global::Java.Lang.Object {
			/// <summary>
			/// This table is separate from the outer class's _members because the methods it
			/// resolves belong to the nested Java class Creator.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator", typeof (Creator));

			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			protected Creator (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Creates a new Java Creator through its no-argument constructor and binds this
			/// managed object to it.
			/// </summary>
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
			[Register (".ctor", "()V", "")]
			public unsafe Creator () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				const string __id = "()V";

				// A handle is already set when the instance is being activated on behalf of an
				// existing Java object, so no second Java object may be created.
				if (Handle != IntPtr.Zero)
					return;

				// Passing GetType() rather than the fixed type lets a managed subclass get an
				// instance of its own Java peer class. The local reference returned is handed to
				// SetHandle, which takes ownership, before FinishCreateInstance runs the
				// constructor.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			}

			/// <summary>
			/// Holds the delegate once it has been built, so it is created on first request and
			/// then reused.
			/// </summary>
			static Delegate? cb_create;
#pragma warning disable 0169
			/// <summary>
			/// The Register attribute on Create names this method, and it supplies the native
			/// callback that lets Java calls of create() reach a managed override.
			/// </summary>
			static Delegate GetCreateHandler ()
			{
				if (cb_create == null)
					cb_create = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_Create);
				return cb_create;
			}

			/// <summary>
			/// Finds the managed peer for the Java receiver without taking ownership of that
			/// reference, runs the virtual Create, and returns the result to Java as a new local
			/// reference.
			/// </summary>
			static IntPtr n_Create (IntPtr jnienv, IntPtr native__this)
			{
				global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				return JNIEnv.ToLocalJniHandle (__this.Create ());
			}
#pragma warning restore 0169

			/// <summary>
			/// Virtual dispatch through JNI runs the Java create(), and TransferLocalRef lets the
			/// wrapper take over and release the returned local reference.
			/// </summary>
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
			[Register ("create", "()Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions;", "GetCreateHandler")]
			public virtual unsafe global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions Create ()
			{
				const string __id = "create.()Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<TorrelioScanAnalyzerOptions> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			}

			static Delegate? cb_setErrorCheck_Z;
#pragma warning disable 0169
			static Delegate GetSetErrorCheck_ZHandler ()
			{
				if (cb_setErrorCheck_Z == null)
					cb_setErrorCheck_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_L) n_SetErrorCheck_Z);
				return cb_setErrorCheck_Z;
			}

			/// <summary>
			/// Java-to-managed path for setErrorCheck, which has the same shape as n_Create but
			/// also forwards the boolean argument.
			/// </summary>
			static IntPtr n_SetErrorCheck_Z (IntPtr jnienv, IntPtr native__this, bool p0)
			{
				global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				return JNIEnv.ToLocalJniHandle (__this.SetErrorCheck (p0));
			}
#pragma warning restore 0169

			/// <summary>
			/// Passes the flag to the Java setter and wraps the Creator it returns, which need not
			/// be the same managed object as this.
			/// </summary>
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
			[Register ("setErrorCheck", "(Z)Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator;", "GetSetErrorCheck_ZHandler")]
			public virtual unsafe global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator SetErrorCheck (bool p0)
			{
				const string __id = "setErrorCheck.(Z)Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator;";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<TorrelioScanAnalyzerOptions.Creator> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			}

			static Delegate? cb_setTorrelioScanTypes_IarrayI;
#pragma warning disable 0169
			static Delegate GetSetTorrelioScanTypes_IarrayIHandler ()
			{
				if (cb_setTorrelioScanTypes_IarrayI == null)
					cb_setTorrelioScanTypes_IarrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIL_L) n_SetTorrelioScanTypes_IarrayI);
				return cb_setTorrelioScanTypes_IarrayI;
			}

			/// <summary>
			/// Java-to-managed path for setTorrelioScanTypes, so an override of the managed method
			/// runs when Java calls it.
			/// </summary>
			static IntPtr n_SetTorrelioScanTypes_IarrayI (IntPtr jnienv, IntPtr native__this, int p0, IntPtr native_p1)
			{
				global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// Java hands in its own array; it is copied to a managed int[] so an override of
				// SetTorrelioScanTypes can read it, and the result is null when Java passed null.
				int[]? p1 = (int[]?) JNIEnv.GetArray (native_p1, JniHandleOwnership.DoNotTransfer, typeof (int));
				IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.SetTorrelioScanTypes (p0, p1));
				// Copies any changes the override made to p1 back into the Java array, so the Java
				// caller sees them; this step is skipped when Java passed null.
				if (p1 != null)
					JNIEnv.CopyArray (p1, native_p1);
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Because of params, SetTorrelioScanTypes(1, 4, 7) arrives as p0 = 1 and p1 = {4, 7}.
			/// p1 is copied into a new Java int array for the call and copied back afterward.
			/// </summary>
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
			[Register ("setTorrelioScanTypes", "(I[I)Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator;", "GetSetTorrelioScanTypes_IarrayIHandler")]
			public virtual unsafe global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator SetTorrelioScanTypes (int p0, params int[] p1)
			{
				const string __id = "setTorrelioScanTypes.(I[I)Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator;";
				// The Java array is a separate copy, so writes the Java method makes to it reach
				// p1 only through the CopyArray step in finally.
				IntPtr native_p1 = JNIEnv.NewArray (p1);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue (p0);
					__args [1] = new JniArgumentValue (native_p1);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<TorrelioScanAnalyzerOptions.Creator> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
					// The finally block runs even when the Java call throws. When p1 is null, both
					// the copy-back and the release of the local reference are skipped.
					if (p1 != null) {
						JNIEnv.CopyArray (native_p1, p1);
						JNIEnv.DeleteLocalRef (native_p1);
					}
					// Keeps the managed array reachable until the copy-back has finished.
					GC.KeepAlive (p1);
				}
			}

			static Delegate? cb_setPhotoMode_Z;
#pragma warning disable 0169
			static Delegate GetSetPhotoMode_ZHandler ()
			{
				if (cb_setPhotoMode_Z == null)
					cb_setPhotoMode_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_L) n_SetPhotoMode_Z);
				return cb_setPhotoMode_Z;
			}

			/// <summary>
			/// Java-to-managed path for setPhotoMode, forwarding the boolean to a possible managed
			/// override.
			/// </summary>
			static IntPtr n_SetPhotoMode_Z (IntPtr jnienv, IntPtr native__this, bool p0)
			{
				global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				return JNIEnv.ToLocalJniHandle (__this.SetPhotoMode (p0));
			}
#pragma warning restore 0169

			/// <summary>
			/// Calls the Java setter with the flag and wraps the Creator it returns, which allows
			/// chaining.
			/// </summary>
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
			[Register ("setPhotoMode", "(Z)Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator;", "GetSetPhotoMode_ZHandler")]
			public virtual unsafe global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator SetPhotoMode (bool p0)
			{
				const string __id = "setPhotoMode.(Z)Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator;";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<TorrelioScanAnalyzerOptions.Creator> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			}

			static Delegate? cb_setViewType_I;
#pragma warning disable 0169
			static Delegate GetSetViewType_IHandler ()
			{
				if (cb_setViewType_I == null)
					cb_setViewType_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_L) n_SetViewType_I);
				return cb_setViewType_I;
			}

			/// <summary>
			/// Java-to-managed path for setViewType, forwarding the int argument unchanged.
			/// </summary>
			static IntPtr n_SetViewType_I (IntPtr jnienv, IntPtr native__this, int p0)
			{
				global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator __this = global::Java.Lang.Object.GetObject<global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				return JNIEnv.ToLocalJniHandle (__this.SetViewType (p0));
			}
#pragma warning restore 0169

			/// <summary>
			/// The int goes to Java unchecked, and the returned Creator is wrapped with ownership
			/// of its local reference.
			/// </summary>
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026", Justification = "It is expected that Java interop used with trimming will use the `[Register]` attribute to preserve the code.")]
			[Register ("setViewType", "(I)Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator;", "GetSetViewType_IHandler")]
			public virtual unsafe global::Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions.Creator SetViewType (int p0)
			{
				const string __id = "setViewType.(I)Lcom/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator;";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<TorrelioScanAnalyzerOptions.Creator> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			}

		}
	}
}
