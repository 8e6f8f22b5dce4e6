/*
 * Maps Java class names in eight packages to the managed types that represent them.
 * RegisterPackages hands TypeManager the package prefixes together with one converter per package.
 * When the runtime later needs a type in one of those packages, it calls the matching converter
 * with the Java class name. Each converter builds its own table of "javaName:managedName" strings
 * on first use, keeps it in a static field and passes it to Lookup, which resolves the managed
 * name through Type.GetType. The converters are reachable only through the delegates created in
 * RegisterPackages, so that call must come first.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace Java.Interop {
	/// <summary>
	/// All state is static: one lazily filled table per registered package, shared by every caller
	/// of that package's converter.
	/// </summary>
	class __TypeRegistrations {
		/// <summary>
		/// Each of these fields stays null until its package's converter first runs, then keeps
		/// that table for the rest of the process; nothing here resets it.
		/// </summary>
		static string[]? package_com_galvorio_torrelio_feature_mappings;
		static string[]? package_com_galvorio_torrelio_hmsscankit_api_mappings;
		static string[]? package_com_galvorio_torrelio_hmsscankit_mappings;
		static string[]? package_com_galvorio_torrelio_ml_scan_mappings;
		static string[]? package_com_galvorio_torrelio_scankit_aiscan_common_mappings;
		static string[]? package_com_galvorio_torrelio_scankit_mappings;
		static string[]? package_com_galvorio_torrelio_scankit_drawable_mappings;
		static string[]? package_com_galvorio_torrelio_scankit_util_mappings;

		/// <summary>
		/// The two arrays are matched by index, so the package at position 3
		/// ("com/galvorio/torrelio/ml/scan") is served by the fourth converter; adding, removing or
		/// reordering one side without the other routes lookups to the wrong table.
		/// </summary>
		public static void RegisterPackages ()
		{
			// Package strings use "/" separators, the same form as the Java half of every table
			// entry below.
			TypeManager.RegisterPackages (
					new string[]{
						"com/galvorio/torrelio/feature",
						"com/galvorio/torrelio/hmsscankit/api",
						"com/galvorio/torrelio/hmsscankit",
						"com/galvorio/torrelio/ml/scan",
						"com/galvorio/torrelio/scankit/aiscan/common",
						"com/galvorio/torrelio/scankit",
						"com/galvorio/torrelio/scankit/drawable",
						"com/galvorio/torrelio/scankit/util"
					},
					new Converter<string, Type>[]{
						new Converter<string, Type> (lookup_com_galvorio_torrelio_feature_package),
						new Converter<string, Type> (lookup_com_galvorio_torrelio_hmsscankit_api_package),
						new Converter<string, Type> (lookup_com_galvorio_torrelio_hmsscankit_package),
						new Converter<string, Type> (lookup_com_galvorio_torrelio_ml_scan_package),
						new Converter<string, Type> (lookup_com_galvorio_torrelio_scankit_aiscan_common_package),
						new Converter<string, Type> (lookup_com_galvorio_torrelio_scankit_package),
						new Converter<string, Type> (lookup_com_galvorio_torrelio_scankit_drawable_package),
						new Converter<string, Type> (lookup_com_galvorio_torrelio_scankit_util_package),
					}
			);
		}

		/// <summary>
		/// Returns null in two cases: the table has no entry for javaType, or Type.GetType cannot
		/// resolve the managed name it found. Each converter passes that null back to the runtime
		/// unchanged.
		/// </summary>
		static Type? Lookup (string[]? mappings, string javaType)
		{
			// Yields the managed half of the matching entry, or null when none matches; for
			// "com/galvorio/torrelio/scankit/Creator" in the scankit table that is
			// "Galvorio.Torrelio.Scankit.Creator".
			var convValue = TypeManager.LookupTypeMapping (mappings, javaType);
			// Nested managed types use "/" here, as in "Galvorio.Torrelio.Ml.Scan.TorrelioScan/AddressInfo",
			// so the string must be in the form Type.GetType accepts or the lookup yields null.
			return convValue == null ? null : Type.GetType (convValue);
		}

		/// <summary>
		/// Each of the eight converters follows the same pattern: fill its own field once, then
		/// delegate to Lookup, so only the table and the field differ between them.
		/// </summary>
		static Type? lookup_com_galvorio_torrelio_feature_package (string klass)
		{
			// The null test makes each table a one-time allocation that later calls reuse. Two
			// threads arriving together could each build an array, but both hold the same entries
			// and the later assignment just replaces the earlier one.
			if (package_com_galvorio_torrelio_feature_mappings == null) {
				// The managed names carry no assembly name, so Type.GetType searches only the
				// assembly containing Lookup and the core library for them.
				package_com_galvorio_torrelio_feature_mappings = new string[]{
					"com/galvorio/torrelio/feature/DynamicModuleInitializer:Galvorio.Torrelio.Feature.DynamicModuleInitializer"
				};
			}
			// For "com/galvorio/torrelio/feature/DynamicModuleInitializer" this returns
			// Galvorio.Torrelio.Feature.DynamicModuleInitializer; any other class name in this
			// package gives null.
			return Lookup (package_com_galvorio_torrelio_feature_mappings, klass);
		}

		/// <summary>
		/// Here a Java nested class such as "IOnErrorCallback$Stub" maps to a top-level managed
		/// type, "OnErrorCallbackStub". The leading "I" and the "$" are dropped, so no entry in
		/// this table uses "/" nesting.
		/// </summary>
		static Type? lookup_com_galvorio_torrelio_hmsscankit_api_package (string klass)
		{
			if (package_com_galvorio_torrelio_hmsscankit_api_mappings == null) {
				package_com_galvorio_torrelio_hmsscankit_api_mappings = new string[]{
					"com/galvorio/torrelio/hmsscankit/api/IOnErrorCallback$Default:Galvorio.Torrelio.Hmsscankit.Api.OnErrorCallbackDefault",
					"com/galvorio/torrelio/hmsscankit/api/IOnErrorCallback$Stub:Galvorio.Torrelio.Hmsscankit.Api.OnErrorCallbackStub",
					"com/galvorio/torrelio/hmsscankit/api/IOnLightCallback$Default:Galvorio.Torrelio.Hmsscankit.Api.OnLightCallbackDefault",
					"com/galvorio/torrelio/hmsscankit/api/IOnLightCallback$Stub:Galvorio.Torrelio.Hmsscankit.Api.OnLightCallbackStub",
					"com/galvorio/torrelio/hmsscankit/api/IOnResultCallback$Default:Galvorio.Torrelio.Hmsscankit.Api.OnResultCallbackDefault",
					"com/galvorio/torrelio/hmsscankit/api/IOnResultCallback$Stub:Galvorio.Torrelio.Hmsscankit.Api.OnResultCallbackStub",
					"com/galvorio/torrelio/hmsscankit/api/IRemoteCreator$Default:Galvorio.Torrelio.Hmsscankit.Api.RemoteCreatorDefault",
					"com/galvorio/torrelio/hmsscankit/api/IRemoteCreator$Stub:Galvorio.Torrelio.Hmsscankit.Api.RemoteCreatorStub",
					"com/galvorio/torrelio/hmsscankit/api/IRemoteDecoderDelegate$Default:Galvorio.Torrelio.Hmsscankit.Api.RemoteDecoderDelegateDefault",
					"com/galvorio/torrelio/hmsscankit/api/IRemoteDecoderDelegate$Stub:Galvorio.Torrelio.Hmsscankit.Api.RemoteDecoderDelegateStub",
					"com/galvorio/torrelio/hmsscankit/api/IRemoteTorrelioDecoderDelegate$Default:Galvorio.Torrelio.Hmsscankit.Api.RemoteTorrelioDecoderDelegateDefault",
					"com/galvorio/torrelio/hmsscankit/api/IRemoteTorrelioDecoderDelegate$Stub:Galvorio.Torrelio.Hmsscankit.Api.RemoteTorrelioDecoderDelegateStub",
					"com/galvorio/torrelio/hmsscankit/api/IRemoteViewDelegate$Default:Galvorio.Torrelio.Hmsscankit.Api.RemoteViewDelegateDefault",
					"com/galvorio/torrelio/hmsscankit/api/IRemoteViewDelegate$Stub:Galvorio.Torrelio.Hmsscankit.Api.RemoteViewDelegateStub"
				};
			}
			// For example, "com/galvorio/torrelio/hmsscankit/api/IRemoteViewDelegate$Default"
			// resolves to Galvorio.Torrelio.Hmsscankit.Api.RemoteViewDelegateDefault.
			return Lookup (package_com_galvorio_torrelio_hmsscankit_api_mappings, klass);
		}

		/// <summary>
		/// Unlike the api table, the Java nested class "RemoteView$Builder" maps onto a nested
		/// managed type, so its "$" becomes "/" on the managed side.
		/// </summary>
		static Type? lookup_com_galvorio_torrelio_hmsscankit_package (string klass)
		{
			if (package_com_galvorio_torrelio_hmsscankit_mappings == null) {
				package_com_galvorio_torrelio_hmsscankit_mappings = new string[]{
					"com/galvorio/torrelio/hmsscankit/DetailRect:Galvorio.Torrelio.Hmsscankit.DetailRect",
					"com/galvorio/torrelio/hmsscankit/RemoteView:Galvorio.Torrelio.Hmsscankit.RemoteView",
					"com/galvorio/torrelio/hmsscankit/RemoteView$Builder:Galvorio.Torrelio.Hmsscankit.RemoteView/Builder",
					"com/galvorio/torrelio/hmsscankit/ScanKitActivity:Galvorio.Torrelio.Hmsscankit.ScanKitActivity",
					"com/galvorio/torrelio/hmsscankit/ScanUtil:Galvorio.Torrelio.Hmsscankit.ScanUtil",
					"com/galvorio/torrelio/hmsscankit/WriterException:Galvorio.Torrelio.Hmsscankit.WriterException"
				};
			}
			return Lookup (package_com_galvorio_torrelio_hmsscankit_mappings, klass);
		}

		/// <summary>
		/// This is the largest table, with 25 entries. Nesting can go two levels deep:
		/// "TorrelioScan$AddressInfo$ADDRESS_TYPE" becomes "TorrelioScan/AddressInfo/ADDRESS_TYPE",
		/// each "$" turning into "/".
		/// </summary>
		static Type? lookup_com_galvorio_torrelio_ml_scan_package (string klass)
		{
			if (package_com_galvorio_torrelio_ml_scan_mappings == null) {
				package_com_galvorio_torrelio_ml_scan_mappings = new string[]{
					"com/galvorio/torrelio/ml/scan/TorrelioBuildBitmapOption:Galvorio.Torrelio.Ml.Scan.TorrelioBuildBitmapOption",
					"com/galvorio/torrelio/ml/scan/TorrelioBuildBitmapOption$Creator:Galvorio.Torrelio.Ml.Scan.TorrelioBuildBitmapOption/Creator",
					"com/galvorio/torrelio/ml/scan/TorrelioBuildBitmapOption$ErrorCorrectionLevel:Galvorio.Torrelio.Ml.Scan.TorrelioBuildBitmapOption/ErrorCorrectionLevel",
					"com/galvorio/torrelio/ml/scan/TorrelioScan:Galvorio.Torrelio.Ml.Scan.TorrelioScan",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$AddressInfo:Galvorio.Torrelio.Ml.Scan.TorrelioScan/AddressInfo",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$AddressInfo$ADDRESS_TYPE:Galvorio.Torrelio.Ml.Scan.TorrelioScan/AddressInfo/ADDRESS_TYPE",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$ContactDetail:Galvorio.Torrelio.Ml.Scan.TorrelioScan/ContactDetail",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$DriverInfo:Galvorio.Torrelio.Ml.Scan.TorrelioScan/DriverInfo",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$EmailContent:Galvorio.Torrelio.Ml.Scan.TorrelioScan/EmailContent",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$EmailContent$EMAIL_TYPE:Galvorio.Torrelio.Ml.Scan.TorrelioScan/EmailContent/EMAIL_TYPE",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$EventInfo:Galvorio.Torrelio.Ml.Scan.TorrelioScan/EventInfo",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$EventTime:Galvorio.Torrelio.Ml.Scan.TorrelioScan/EventTime",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$LinkUrl:Galvorio.Torrelio.Ml.Scan.TorrelioScan/LinkUrl",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$LocationCoordinate:Galvorio.Torrelio.Ml.Scan.TorrelioScan/LocationCoordinate",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$PeopleName:Galvorio.Torrelio.Ml.Scan.TorrelioScan/PeopleName",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$SmsContent:Galvorio.Torrelio.Ml.Scan.TorrelioScan/SmsContent",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$TelPhoneNumber:Galvorio.Torrelio.Ml.Scan.TorrelioScan/TelPhoneNumber",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$TelPhoneNumber$USE_TYPE:Galvorio.Torrelio.Ml.Scan.TorrelioScan/TelPhoneNumber/USE_TYPE",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$WiFiConnectionInfo:Galvorio.Torrelio.Ml.Scan.TorrelioScan/WiFiConnectionInfo",
					"com/galvorio/torrelio/ml/scan/TorrelioScan$WiFiConnectionInfo$CIPHER_MODE:Galvorio.Torrelio.Ml.Scan.TorrelioScan/WiFiConnectionInfo/CIPHER_MODE",
					"com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzer:Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzer",
					"com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzer$Creator:Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzer/Creator",
					"com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions:Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions",
					"com/galvorio/torrelio/ml/scan/TorrelioScanAnalyzerOptions$Creator:Galvorio.Torrelio.Ml.Scan.TorrelioScanAnalyzerOptions/Creator",
					"com/galvorio/torrelio/ml/scan/TorrelioScanBase:Galvorio.Torrelio.Ml.Scan.TorrelioScanBase"
				};
			}
			return Lookup (package_com_galvorio_torrelio_ml_scan_mappings, klass);
		}

		/// <summary>
		/// This table has a single entry, so any class in this package other than BarcodeFormat
		/// resolves to null.
		/// </summary>
		static Type? lookup_com_galvorio_torrelio_scankit_aiscan_common_package (string klass)
		{
			if (package_com_galvorio_torrelio_scankit_aiscan_common_mappings == null) {
				package_com_galvorio_torrelio_scankit_aiscan_common_mappings = new string[]{
					"com/galvorio/torrelio/scankit/aiscan/common/BarcodeFormat:Galvorio.Torrelio.Scankit.Aiscan.Common.BarcodeFormat"
				};
			}
			return Lookup (package_com_galvorio_torrelio_scankit_aiscan_common_mappings, klass);
		}

		/// <summary>
		/// The three Java classes here map to managed types of the same simple name directly under
		/// Galvorio.Torrelio.Scankit, with no nesting.
		/// </summary>
		static Type? lookup_com_galvorio_torrelio_scankit_package (string klass)
		{
			if (package_com_galvorio_torrelio_scankit_mappings == null) {
				package_com_galvorio_torrelio_scankit_mappings = new string[]{
					"com/galvorio/torrelio/scankit/Creator:Galvorio.Torrelio.Scankit.Creator",
					"com/galvorio/torrelio/scankit/ProviderRemoteView:Galvorio.Torrelio.Scankit.ProviderRemoteView",
					"com/galvorio/torrelio/scankit/ViewfinderView:Galvorio.Torrelio.Scankit.ViewfinderView"
				};
			}
			return Lookup (package_com_galvorio_torrelio_scankit_mappings, klass);
		}

		/// <summary>
		/// This table has a single entry: only ScanDrawable resolves, and any other name in this
		/// package yields null.
		/// </summary>
		static Type? lookup_com_galvorio_torrelio_scankit_drawable_package (string klass)
		{
			if (package_com_galvorio_torrelio_scankit_drawable_mappings == null) {
				package_com_galvorio_torrelio_scankit_drawable_mappings = new string[]{
					"com/galvorio/torrelio/scankit/drawable/ScanDrawable:Galvorio.Torrelio.Scankit.Drawable.ScanDrawable"
				};
			}
			return Lookup (package_com_galvorio_torrelio_scankit_drawable_mappings, klass);
		}

		/// <summary>
		/// These two entries keep the Java simple names unchanged under the
		/// Galvorio.Torrelio.Scankit.Util namespace.
		/// </summary>
		static Type? lookup_com_galvorio_torrelio_scankit_util_package (string klass)
		{
			if (package_com_galvorio_torrelio_scankit_util_mappings == null) {
				package_com_galvorio_torrelio_scankit_util_mappings = new string[]{
					"com/galvorio/torrelio/scankit/util/LoadOpencvJNIUtil:Galvorio.Torrelio.Scankit.Util.LoadOpencvJNIUtil",
					"com/galvorio/torrelio/scankit/util/OpencvJNI:Galvorio.Torrelio.Scankit.Util.OpencvJNI"
				};
			}
			return Lookup (package_com_galvorio_torrelio_scankit_util_mappings, klass);
		}
	}
}
