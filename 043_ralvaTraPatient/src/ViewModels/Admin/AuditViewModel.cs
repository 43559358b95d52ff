/*
 * Drives the audit-trail search screen. The lists of sites, users, trail types and actions each
 * put an "all" entry first (sites only for admins), and each read resets the matching part of
 * Filter to the list's first entry. ExecuteSearch serializes Filter, compresses it and sends it to
 * the data source. It then decompresses and deserializes the reply and swaps the stored action and
 * type names for localized strings before publishing Results. Login sets whether sites are
 * supported and whether the site UI shows, and logout drops the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;
using ralvaTra.Patient.Data;
using System.Windows;
using System.Windows.Threading;
using Toolbox.Utils.Compression;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin
{
	//======================================================================
	public class AuditViewModel : PatientViewModelBase
	{
        /// <summary>
        /// Built once with the configured expansion factor and used in both directions of each
        /// search.
        /// </summary>
        private CompressionLogics _compression;
        #region Fields

        /// <summary>
        /// Backs SiteUIVisible.
        /// </summary>
        private bool _siteColumnVisible;
        /// <summary>
        /// Backs SitesSupported.
        /// </summary>
        private bool _serverSupportSites;

        #endregion Fields


        //======================================================================
		public Command SearchCommand { get; private set; }
		
		//============================ Constructor ==========================
		public AuditViewModel(IPatientData source,
                              PatientStateManager state)
            : base(source, state, true)
        {
            // Starts with an empty filter; the list getters fill in its selections when they are
            // read.
            Filter = new AuditTrailFilter();

			// Searching is always allowed.
			SearchCommand = new Command(() => true, ExecuteSearch);
            _compression = new CompressionLogics(Properties.Settings.Default.DecompressExpansionFactor);
		}

		//------------------------------------------------------------------
		public void ExecuteSearch()
		{
			try
			{
                using (new WaitCursor())
                {
                    FindAuditTrailsEx_Result[] searchResult = null;

                    // Returns an array even on failure, so translation and assignment still run.
                    searchResult = _GetResultsFromServer(Filter);
                    // Translates in place before Results is set, so bound views only see the
                    // localized names.
                    _TranslateResults(searchResult);
                    Results = searchResult;
                }
			}
			catch (Exception ex)
			{
                State.Error = ex;
			}

			// Sent outside the try, so the view is notified whether or not the search succeeded.
			_SendPropertyChanged("Results");
		}

        //------------------------------------------------------------------
        private FindAuditTrailsEx_Result[] _GetResultsFromServer(AuditTrailFilter filter)
        {
            try
            {
                // The request travels as compressed DataContract bytes, and the reply is
                // decompressed and deserialized in the reverse order.
                byte[] data = Tools.DataContractSerialize(filter);
                data = _compression.Compress(data);
                data = _PatientDataSource.FindAuditTrailsEx(data);
                data =_compression.Decompress(data);
                return Tools.DataContractDeserialize<FindAuditTrailsEx_Result[]>(data);
            }
            catch(Exception ex)
            {
                // The error goes to State and a one-element array is returned in place of results;
                // its single slot is null.
                State.Error = ex;
                return new FindAuditTrailsEx_Result[1];
            }
        }
        //------------------------------------------------------------------
        private FindAuditTrailsEx_Result ConvertViewToSearchResult(AuditActionView view)
        {

            // Copies the view's fields into a search result and leaves SiteName empty.
            return new FindAuditTrailsEx_Result
            {
                AuditActionName=view?.AuditActionName,
                AuditTrailTypeName=view?.AuditTrailTypeName,
                Date=view.Date,
                Description=view?.Description,
                EId=view?.EId,
                PId=view?.PId,
                SiteName=null,
                UserName=view?.UserName
            };
        }
        //------------------------------------------------------------------
        private void _TranslateResults(FindAuditTrailsEx_Result[] results)
        {
            // Each stored name is used as a resource key and replaced by its localized text; the
            // per-item catch keeps one failing item from stopping the rest.
            foreach (FindAuditTrailsEx_Result r in results)
            {
                try
                {
                    r.AuditActionName = _LoadString(r.AuditActionName);
                    r.AuditTrailTypeName = _LoadString(r.AuditTrailTypeName);
                }
                catch { }
            }
        }

        //======================================================================
        public FindAuditTrailsEx_Result[] Results { get; private set; }
        
        //------------------------------------------------------------------
        public Site[] Sites
        {
            get
            {
                // Admins get an "all sites" entry with an empty Guid ahead of the real sites;
                // other users see only State.Sites.
                var sites = new List<Site>();

                if (State.LoginViewModel.IsAdmin)
                {
                    var site = new Site();
                    site.SiteId = Guid.Empty;
                    site.Name = _LoadString("AllSitesString");
                    sites.Add(site);
                }

                sites.AddRange(State.Sites);
                // Every read resets the site filter to the first entry: the all-sites entry for
                // admins, the first real site for others, or null if there are none.
                Filter.Site = sites.FirstOrDefault();
                return sites.ToArray();
            }
        }
        
       //------------------------------------------------------------------
        public User[] Users
        {
            get
            {
                var users = new List<User>();
                // The all-users entry has an empty Guid and an empty login and is rebuilt on each
                // read, so Filter.User is set to a new object every time.
                var user = new User();
                user.UserId = Guid.Empty;
                user.UserName = _LoadString("AllUsersString");
                user.Login = "";
                users.Add(user);
                users.AddRange( State.Users);
                Filter.User = user;
                return users.ToArray();
            }
        }

        //------------------------------------------------------------------
        public AuditTrailFilter Filter { get; private set; }
        
        //------------------------------------------------------------------
        public AuditTrailType[] AuditTrailTypes
        {
            get
            {
                var types = new List<AuditTrailType>();
                var type = new AuditTrailType();
                // An id of -1 marks the all-categories entry in this list.
                type.AuditTrailTypeId = -1;
                type.AuditTrailTypeName = _LoadString("AllCategoriesString");
                types.Add(type);
                types.AddRange( State.AuditTrailTypes);
                Filter.AuditTrailType = type;
                return types.ToArray();
            }
        }

        //------------------------------------------------------------------
        public AuditAction[] AuditActions
        {
            get
            {
                // Returns null while logged out and leaves Filter.AuditAction untouched.
                if (!State.LoginViewModel.IsLoggedIn)
                {
                    return null;
                }
                var actions = new List<AuditAction>();
                var action = new AuditAction();
                action.AuditActionId = Guid.Empty;
                action.AuditActionName = _LoadString("AllActionsString");
                actions.Add(action);
                // State.AuditActions may be null, and then only the all-actions entry is offered.
                if (State.AuditActions != null)
                {
                    actions.AddRange(State.AuditActions);
                }
                Filter.AuditAction = action;
                return actions.ToArray();
            }
        }

        //------------------------------------------------------------------
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // Only a hint equal to HL7 alone is ignored; any other hint, including one that
            // combines HL7 with other flags, re-announces every list.
            if(hint== RefreshHint.HL7)
            {
                return;
            }
            // Views that re-read these lists run their getters, which reset the filter selections
            // as described above.
            _SendPropertyChanged("Sites");
            _SendPropertyChanged("Users");
            _SendPropertyChanged("AuditActions");
            _SendPropertyChanged("AuditTrailTypes");
            _SendPropertyChanged("Filter");
            _SendPropertyChanged("Results");
        }

        //------------------------------------------------------------------
        protected override void _LoggedOut(object sender, EventArgs e)
        {
            // Drops the previous session's results before the base logout handling runs.
            Results = null;
            base._LoggedOut(sender, e);
        }

        //------------------------------------------------------------------
        protected override void _LoggedIn(object sender, EventArgs e)
        {
            // Sites are supported unless State reports standalone acquisition, and the site UI
            // shows only when they are supported and the user is an admin; both are set before the
            // base login handling runs.
            SitesSupported = !State.IsStandaloneAcquisition;
            SiteUIVisible = SitesSupported && State.LoginViewModel.IsAdmin;
            base._LoggedIn(sender, e);
        }
        //------------------------------------------------------------------

        public bool SiteUIVisible
        {
            get { return _siteColumnVisible; }
            set
            {
                // Notifies only on an actual change.
                if (_siteColumnVisible != value)
                {
                    _siteColumnVisible = value;
                    _SendPropertyChanged("SiteUIVisible");
                }
            }
        }

        //------------------------------------------------------------------
        public bool SitesSupported
        {
            get { return _serverSupportSites; }
            private set
            {
                if (_serverSupportSites != value)
                {
                    _serverSupportSites = value;
                    _SendPropertyChanged("SitesSupported");
                }
            }
        }
    }
}
