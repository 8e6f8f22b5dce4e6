/*
 * Lets source carry SupportedOSPlatform annotations without emitting them into compiled metadata.
 */
using System;
using System.Diagnostics;

namespace System.Runtime.Versioning {

	/// <summary>
	/// Usages are dropped unless NEVER is defined; the constructor ignores platformName.
	/// </summary>
	[Conditional ("NEVER")]
	[AttributeUsage (AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = true, Inherited = false)]
	internal sealed class SupportedOSPlatformAttribute : Attribute {
		public SupportedOSPlatformAttribute (string platformName)
		{
		}
	}
}
