/*
 * Carries a second, nested exception alongside the inner one and round-trips it through
 * serialization under the key NestedException. ToString lays out the type, message, inner
 * exception text and nested exception text in marked sections.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;

namespace c
{
	#region ModuleLoadExceptionHandlerException
	[Serializable()]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// Format arguments: {0} is the type, {1} the message, {2} the inner exception text and {3}
		/// the nested exception text.
		/// </summary>
		const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private System.Exception nestedException;

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// This key must match the one written in GetObjectData, or deserialization throws.
			this.NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
			GC.KeepAlive(this);
		}
		public ModuleLoadExceptionHandlerException(String message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
		{
			this.NestedException = nestedException;
		}

		public System.Exception NestedException
		{
			get
			{
				return this.nestedException;
			}
			set
			{
				this.nestedException = value;
			}
		}
		public override String ToString()
		{
			// A missing inner or nested exception becomes an empty string, but its start and end
			// markers are still printed.
			string innerExceptionString = (this.InnerException != null)
				? this.InnerException.ToString()
				: String.Empty;
			string nestedExceptionString = (this.NestedException != null)
				? this.NestedException.ToString()
				: String.Empty;

			// Example: a message m with no inner or nested exception gives the type and m,
			// followed by two pairs of markers that each enclose an empty line.
			string str = String.Format(
				formatString,
				this.GetType(),
				(this.Message != null) ? this.Message : String.Empty,
				(innerExceptionString != null) ? innerExceptionString : String.Empty,
				(nestedExceptionString != null) ? nestedExceptionString : String.Empty);
			GC.KeepAlive(this);
			return str;
		}

		[SecurityCritical()]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The value is stored with its declared type System.Exception, matching the read in
			// the serialization constructor.
			info.AddValue("NestedException", this.NestedException, typeof(System.Exception));
			GC.KeepAlive(this);
		}
	}
	#endregion
}
