/*
 * Assembly-only attribute with AllowMultiple set; the constructor returns at once and keeps
 * nothing from the name, so the argument lives only in metadata.
 */
#pragma warning disable 0105
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;
#pragma warning restore 0105

namespace vc.cppcli.attributes.j {
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
	internal class CppInlineNamespaceAttribute : Attribute {
		
		// Methods
		public CppInlineNamespaceAttribute(String name)
		{
			return;
		}
	}
}
