/*
 * Formats a name as "Last, First Middle" or "First Middle Last", skipping parts that are null or
 * whitespace.
 */
using System.Text;

namespace ralvaTra.Patient.Extensions
{
	public static class NameBuilder
	{
		public static string GetFullNameString(string firstName, string middleNames, string lastName, bool lastNameFirst = true)
		{
			// All three parts blank gives an empty string, never null.
			if (string.IsNullOrWhiteSpace(firstName) && string.IsNullOrWhiteSpace(middleNames) && string.IsNullOrWhiteSpace(lastName))
			{
				return string.Empty;
			}

			var bld = new StringBuilder();
			if (lastNameFirst)
			{
				if (!string.IsNullOrWhiteSpace(lastName))
				{
					bld.Append(lastName);
				}
				// Middle names are written only after a first name, e.g. (null, "Ann", "Lee")
				// gives "Lee".
				if (!string.IsNullOrWhiteSpace(firstName))
				{
					bld.AppendFormat(", {0}", firstName);
					if (!string.IsNullOrWhiteSpace(middleNames))
					{
						bld.AppendFormat(" {0}", middleNames);
					}
				}
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(firstName))
				{
					// Each part is followed by a space so the last name ends the string, e.g.
					// ("John", "Paul", "Doe", false) gives "John Paul Doe".
					bld.AppendFormat("{0} ", firstName);
					if (!string.IsNullOrWhiteSpace(middleNames))
					{
						bld.AppendFormat("{0} ", middleNames);
					}
				}
				if (!string.IsNullOrWhiteSpace(lastName))
				{
					bld.Append(lastName); 
				}
			}
			return bld.ToString();
		}
	}
}
