using System;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Logics {
	/// <summary>
	/// Abstract class with common functionality for EventPager and PagedEventList
	/// </summary>
	public abstract class APager : NotifyPropertyChanged, IPager {
		/// <summary>
		/// This name is used when comparing states
		/// </summary>
		public abstract string PagerName {
			get;
		}

		/// <summary>
		/// Arguments of the most recent page seek
		/// </summary>
		protected PagerEventArgs _CurrentPagerArgs {
			get;
			set;
		}

		/// <summary>
		/// Triggers a new loading of next/previous page of events.
		/// </summary>
		/// <param name="args">Next/Previous event, and base for loading</param>
		public virtual void PageSeek(PagerEventArgs args) {
			// The arguments are stored before any handler runs, so a handler reading
			// _CurrentPagerArgs sees this request.
			_CurrentPagerArgs = args;
			// With no subscribers the request is still recorded but nothing loads.
			if (PagerSeek != null) {
				PagerSeek(this, args);
			}
		}

		/// <summary>
		/// Class is loading new events for requested page
		/// </summary>
		public event EventHandler<PagerEventArgs> PagerSeek;

		/// <summary>
		/// All items for requested page is loaded.
		/// </summary>
		public event EventHandler<PagerEventArgs> PageRendered;

		/// <summary>
		/// Raised by a derived pager once the requested page is loaded.
		/// </summary>
		protected void _OnPageRendered(PagerEventArgs args) {
			if (PageRendered != null) {
				PageRendered(this, args);
			}
		}

		/// <summary>
		/// Protected so only derived pagers construct it.
		/// </summary>
		protected APager() { }
	}
}
