using System.Collections.Generic;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels.Settings
{
	/// <summary>
	/// Chosen perspectives for syncronization
	/// 1) What will be synchronized
	/// 2) Target for availability 
	/// </summary>
	public class SelectedPerspectivesForSync
	{
		public IEnumerable<Perspective> SelectedLocalPerspectives { get; set; }
		public IEnumerable<Perspective> SelectedRemotePerspectives { get; set; }
	}
}
