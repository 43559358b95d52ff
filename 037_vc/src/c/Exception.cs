/*
 * Internal exception in namespace c that adds nothing to System.Exception; each constructor, the
 * serialization one included, hands its arguments to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace c
{
	#region Exception
	[Serializable()]
	internal class Exception : System.Exception
	{
		protected Exception(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			return;
		}
		public Exception(String message, System.Exception innerException) : base(message, innerException)
		{
			return;
		}
		public Exception(String message) : base(message)
		{
			return;
		}
	}
	#endregion
}
