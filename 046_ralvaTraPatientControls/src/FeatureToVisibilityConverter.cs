/*
 * Binding converter that shows an element when the bound Features value shares a flag with the one
 * named in the parameter, and collapses it otherwise.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.Controls
{
	public class FeatureToVisibilityConverter:IValueConverter
	{
		#region IValueConverter Members

		public object Convert( object value
							   ,Type targetType
							   ,object parameter
							   ,CultureInfo culture )
		{
			Visibility retval=Visibility.Collapsed;

			// A missing value or parameter returns Collapsed at once, even if negation was asked
			// for.
			if( value==null || parameter==null )
				return retval;

			string paramstr=string.Empty;
			bool negation=false;
			// In a parameter such as "X,!", the first part is the flag name, and negation applies
			// only if the last part is exactly "!".
			if( parameter.ToString().Contains(",") )
			{
				string[] args=parameter.ToString().Split( ',' );
				paramstr=args.First();
				negation=args.Last()=="!";
			}
			else
				paramstr=parameter.ToString();



			Features flags=(Features)0;
			Features paramenum=(Features)0;
			// Both strings are parsed case-insensitively; a failed parse or no shared bits leaves
			// Collapsed.
			if( Enum.TryParse( value.ToString(),true,out flags )
				&& Enum.TryParse( paramstr.ToString(),true,out paramenum )
				&& (flags & paramenum)!=0 )
			{
				retval=Visibility.Visible;
			}

			if( negation )
			{
				if( retval==Visibility.Visible )
					retval=Visibility.Collapsed;
				else
					retval=Visibility.Visible;
			}

			return retval;
		}

		public object ConvertBack( object value
								   ,Type targetType
								   ,object parameter
								   ,CultureInfo culture )
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
