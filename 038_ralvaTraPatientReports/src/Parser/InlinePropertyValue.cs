/*
 * An abstract inline that adds a PropertyName string, stored as a dependency property, to
 * InlineBase.
 */
using System.Runtime.Serialization;
using System.Windows;
using ralvaTra.Patient.Reports.Parser.Interfaces;

namespace ralvaTra.Patient.Reports.Parser
{
	[DataContract]
	public abstract class InlinePropertyValue : InlineBase, IPropertyValue
	{
		public static readonly DependencyProperty PropertyNameProperty =
				DependencyProperty.Register("PropertyName", typeof(string), typeof(InlinePropertyValue));

		/// <summary>
		/// The only member this class marks for data-contract serialization. The getter and setter
		/// simply read and write the dependency property.
		/// </summary>
		[DataMember]
		public string PropertyName
		{
			get { return (string)GetValue(PropertyNameProperty); }
			set { SetValue(PropertyNameProperty, value); }
		}
	}
}
