/*
 * Backs a form that emails access to one exam: an address, an optional expiry date, flags for
 * including video and patient information, and a message. The send command is enabled only for an
 * address that passes VerifyEmailAddress. On execute it asks for confirmation, passes the values
 * to PatientStateManager.EmailExamAccess, clears the address and expiry, and reports success. An
 * optional pager supplies the start time that is sent with the request.
 */
using System;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels {
    public class EmailAccessViewModel : PatientViewModelBase {
        #region fields

        private Exam _exam;
        private string _message;
        private DateTime? _emailAccessExpiredDate;
        private bool _emailAccessVideo;
        private bool _emailAccessPatientInfo;
        private string _emailAccessEmailAddress;

        /// <summary>
        /// Stays null when the single-argument constructor is used, and the request then sends
        /// DateTime.MinValue as its start.
        /// </summary>
        private IPagerManager _pager = null;

        #endregion fields

        #region properties

        public Exam Exam {
            get { return _exam; }
            set {
                _exam = value;
                _SendPropertyChanged(nameof(Exam));
            }
        }

        public string Message {
            get { return _message; }
            set {
                _message = value;
                _SendPropertyChanged(nameof(Message));
            }
        }

        public DateTime? EmailAccessExpiredDate {
            get { return _emailAccessExpiredDate; }
            set {
                _emailAccessExpiredDate = value;
                _SendPropertyChanged(nameof(EmailAccessExpiredDate));
            }
        }

        public bool EmailAccessVideo {
            get { return _emailAccessVideo; }
            set {
                _emailAccessVideo = value;
                _SendPropertyChanged(nameof(EmailAccessVideo));
            }
        }

        public bool EmailAccessPatientInfo {
            get { return _emailAccessPatientInfo; }
            set {
                _emailAccessPatientInfo = value;
                _SendPropertyChanged(nameof(EmailAccessPatientInfo));
            }
        }

        public string EmailAccessEmailAddress {
            get { return _emailAccessEmailAddress; }
            set {
                _emailAccessEmailAddress = value;
                _SendPropertyChanged(nameof(EmailAccessEmailAddress));
            }
        }
       
        #endregion properties


        #region Commands

        public Command EmailAccessSendCommand { get; protected set; }

        #endregion

        public EmailAccessViewModel(PatientStateManager state)
            : base(state, true) {
            EmailAccessSendCommand = new Command(_CanEmailAccess, _ExecuteEmailAccess);
        }

        public EmailAccessViewModel(PatientStateManager state, IPagerManager pager)
            : this(state) {
            _pager = pager;
        }

        private bool _CanEmailAccess() {
            // The null check comes first so VerifyEmailAddress is never called on a null string.
            return EmailAccessEmailAddress != null && EmailAccessEmailAddress.VerifyEmailAddress();
        }

        private void _ExecuteEmailAccess() {
            IMessageBoxService messageBoxService = _GetService<IMessageBoxService>();
            if (messageBoxService.ShowYesNoQuestion(_LoadString("VerifyEmailAddressTitleString"), String.Format(_LoadString("VerifyEmailAddressMessageString"), EmailAccessEmailAddress)) ==
                MessageBoxResult.Yes) {
                // The address is copied here because it is cleared below, and the success message
                // still has to show it.
                var emailAddress = EmailAccessEmailAddress;
                using (new WaitCursor(false)) {
                    var start = DateTime.MinValue;
                    if (_pager != null)
                        start = _pager.PageStart;
                    // Exam must be set before sending, or Exam.ExamId throws. A missing expiry
                    // date is sent as DateTime.MinValue.
                    State.EmailExamAccess(
                        EmailAccessEmailAddress,
                        EmailAccessVideo,
                        EmailAccessPatientInfo,
                        true,
                        Exam.ExamId,
                        start,
                        EmailAccessExpiredDate ?? DateTime.MinValue, Message);
                    // Clearing the address also disables the send command until a new valid
                    // address is entered. Message and both flags keep their values for the next
                    // send.
                    EmailAccessEmailAddress = null;
                    EmailAccessExpiredDate = null;
                }
                messageBoxService.ShowSucceedMessage(_LoadString("SuccessString"), String.Format(_LoadString("EmailAccessSuccessful"), emailAddress));
            }
        }

        /// <summary>
        /// Nothing is reloaded when static data is refreshed.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint) {
        }
    }
}
