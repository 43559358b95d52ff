/*
 * Validation rule that accepts a value when its string form matches Pattern, ignoring case, and
 * rejects null. Setting Pattern builds the Regex, so Pattern must be set before Validate runs.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace ralvaTra.Patient.CommonUI.ValidationRules
{
	public class RegExValidationRule : ValidationRule
	{
		private Regex _regex;
		private string _pattern;

		public string Pattern
		{
			get
			{
				return _pattern;
			}
			set 
			{
				_pattern = value;
				_regex = new Regex(_pattern, RegexOptions.IgnoreCase);
			}
		}

		public RegExValidationRule()
		{
		}

		public RegExValidationRule(string pattern)
		{
			Pattern = pattern;
		}

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// Match succeeds on any matching substring unless the pattern is anchored.
			if (value == null || !_regex.Match(value.ToString()).Success)
			{
				// The failure message is the same text whatever Pattern holds.
				return new ValidationResult(false, "The value is not a valid e-mail address");
			}
			return new ValidationResult(true, null);
		}
	}
}
