using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Extension of <see cref="ILocalizable"/> with support for string parametrization
	/// </summary>
	public class LocalizableMessage : ILocalizable
	{
		/// <summary>
		/// Empty constructor
		/// </summary>
		public LocalizableMessage() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="messageResourceKey">String resource key</param>
		/// <param name="messageParams">Parameters for the string</param>
		public LocalizableMessage(string messageResourceKey, string[] messageParams)
		{
			MessageResourceKey = messageResourceKey;
			MessageParams = messageParams;
		}

		/// <summary>
		/// Retrieves the localized, parametrized resource string.
		/// </summary>
		public string LocalizedMessage
		{
			get
			{
				// A null key yields null rather than throwing; a null template from the loader
				// would make string.Format throw.
				if (MessageResourceKey == null)
					return null;

				var template = StringLoader.LoadString(MessageResourceKey);
				var args = MessageParams ?? new string[0];

				// Params fill {0}, {1} in order; key "X" with params ["3"] and template "{0} left"
				// gives "3 left". Too few params throw FormatException.
				return string.Format(template, args);
			}
		}

		/// <summary>
		/// Resource key
		/// </summary>
		public string MessageResourceKey { get; set; }

		/// <summary>
		/// Parameters
		/// </summary>
		public string[] MessageParams { get; set; }

		/// <summary>
		/// Copies the parameter array reference, so both messages share it afterwards.
		/// </summary>
		public void CopyFrom(ILocalizable other)
		{
			MessageResourceKey = other.MessageResourceKey;
			MessageParams = other.MessageParams;
		}

		public override string ToString()
		{
			// May return null when no key is set.
			return LocalizedMessage;
		}
	}
}
