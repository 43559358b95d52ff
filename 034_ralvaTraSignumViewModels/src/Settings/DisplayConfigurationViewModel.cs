/*
 * Shows or hides the major and minor gridlines by inverting the hidden flags in
 * LocalUIConfiguration.Current, which holds the actual state.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Settings
{
	public class DisplayConfigurationViewModel : ViewModelBase
	{
		#region Constructor
		public DisplayConfigurationViewModel()
		{

		}
		#endregion Constructor

		#region Bindings
		public bool IsMinorGridlinesVisible
		{
			get { return !LocalUIConfiguration.Current.IsMinorGridlinesHidden; }
			set {
				LocalUIConfiguration.Current.IsMinorGridlinesHidden = !value;
				_SendPropertyChanged( nameof(IsMinorGridlinesVisible) );
			}
		}

		/// <summary>
		/// Hiding the major gridlines goes through the IsMinorGridlinesVisible setter, so that
		/// change is announced too. Showing them leaves the minor ones as they are.
		/// </summary>
		public bool IsMajorGridlinesVisible
		{
			get { return !LocalUIConfiguration.Current.IsMajorGridlinesHidden; }
			set {
				LocalUIConfiguration.Current.IsMajorGridlinesHidden = !value;
				_SendPropertyChanged( nameof(IsMajorGridlinesVisible) );
				//hiding the major gridlines should also hide the min. gridlines
				if(!value)
					IsMinorGridlinesVisible = false;
			}
		}
		#endregion Bindings
	}
}
