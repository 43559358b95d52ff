namespace ralvaTra.Localization {
    
    
    public partial class Strings {
        
        /// <summary>
        ///   Looks up a localized string similar to Order history.
        /// </summary>
        public static string OrderHistoryString {
            get {
                return ResourceManager.GetString("OrderHistoryString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Order number.
        /// </summary>
        public static string OrderNumberString {
            get {
                return ResourceManager.GetString("OrderNumberString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Order overview.
        /// </summary>
        public static string OrderOverviewString {
            get {
                return ResourceManager.GetString("OrderOverviewString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Order Total.
        /// </summary>
        public static string OrderTotalString {
            get {
                return ResourceManager.GetString("OrderTotalString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ORIGINAL DURATION.
        /// </summary>
        public static string OriginalDurationString {
            get {
                return ResourceManager.GetString("OriginalDurationString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OTHER SIGNALS.
        /// </summary>
        public static string OtherSignalsHeader {
            get {
                return ResourceManager.GetString("OtherSignalsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outgoing server requires authentication.
        /// </summary>
        public static string OutgoingServerRequiresAuthenticationString {
            get {
                return ResourceManager.GetString("OutgoingServerRequiresAuthenticationString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out of.
        /// </summary>
        public static string OutOfString {
            get {
                return ResourceManager.GetString("OutOfString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Override.
        /// </summary>
        public static string OverrideString {
            get {
                return ResourceManager.GetString("OverrideString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite Existing ExamData?.
        /// </summary>
        public static string OverwriteExamDataString {
            get {
                return ResourceManager.GetString("OverwriteExamDataString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite newer perspectives on Local PC?.
        /// </summary>
        public static string OverwriteNewerPerspectivesLocalString {
            get {
                return ResourceManager.GetString("OverwriteNewerPerspectivesLocalString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite newer perspectives on Server?.
        /// </summary>
        public static string OverwriteNewerPerspectivesServerString {
            get {
                return ResourceManager.GetString("OverwriteNewerPerspectivesServerString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite perspectives on local PC?.
        /// </summary>
        public static string OverwritePerspectivesLocalString {
            get {
                return ResourceManager.GetString("OverwritePerspectivesLocalString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite perspectives on server?.
        /// </summary>
        public static string OverwritePerspectivesServerString {
            get {
                return ResourceManager.GetString("OverwritePerspectivesServerString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This FENVEZA file has already been transferred to the receiving application. Do you want to overwrite the previously transferred data?.
        /// </summary>
        public static string OverwritePreviousDataQuestionString {
            get {
                return ResourceManager.GetString("OverwritePreviousDataQuestionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite.
        /// </summary>
        public static string OverwriteString {
            get {
                return ResourceManager.GetString("OverwriteString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Page duration.
        /// </summary>
        public static string PageDurationString {
            get {
                return ResourceManager.GetString("PageDurationString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected:.
        /// </summary>
        public static string PageInfoString {
            get {
                return ResourceManager.GetString("PageInfoString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pages.
        /// </summary>
        public static string PagesString {
            get {
                return ResourceManager.GetString("PagesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Palettes.
        /// </summary>
        public static string PalettesString {
            get {
                return ResourceManager.GetString("PalettesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paper Copy.
        /// </summary>
        public static string PaperCopyString {
            get {
                return ResourceManager.GetString("PaperCopyString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paperspeed.
        /// </summary>
        public static string PaperspeedString {
            get {
                return ResourceManager.GetString("PaperspeedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your password was changed successfully, please log in using you new password..
        /// </summary>
        public static string PasswordChangedSuccessfullyMessageString {
            get {
                return ResourceManager.GetString("PasswordChangedSuccessfullyMessageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password complexity.
        /// </summary>
        public static string PasswordComplexityString {
            get {
                return ResourceManager.GetString("PasswordComplexityString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account is yet to be activated, your account will become active in approximately 30 minutes..
        /// </summary>
        public static string PasswordExpiredInfoString {
            get {
                return ResourceManager.GetString("PasswordExpiredInfoString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account is yet to be activated, please contact your security administrator to activate your account..
        /// </summary>
        public static string PasswordExpiredNoServerString {
            get {
                return ResourceManager.GetString("PasswordExpiredNoServerString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your Sensing Unit firmware is no longer supported. Please update to latest version..
        /// </summary>
        public static string PasswordExpiredString {
            get {
                return ResourceManager.GetString("PasswordExpiredString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In order to select your montage and start recording, without interruption, please change your password. You can also change your password via the Account tab in the configurations menu under File..
        /// </summary>
        public static string PasswordExpireSelectMessageString {
            get {
                return ResourceManager.GetString("PasswordExpireSelectMessageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your password will expire in creater 24 hours, please change your password..
        /// </summary>
        public static string PasswordExpiresSoonMessageString {
            get {
                return ResourceManager.GetString("PasswordExpiresSoonMessageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password expires soon.
        /// </summary>
        public static string PasswordExpiresSoonString {
            get {
                return ResourceManager.GetString("PasswordExpiresSoonString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passwords do not match.
        /// </summary>
        public static string PasswordMismatchString {
            get {
                return ResourceManager.GetString("PasswordMismatchString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password must contain characters from any 3 of 4 categories: [uppercase letters, lowercase letters, numbers, special characters].
        /// </summary>
        public static string PasswordMustContainString {
            get {
                return ResourceManager.GetString("PasswordMustContainString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password does not follow the current password policy. A password must:.
        /// </summary>
        public static string PasswordNotValidString {
            get {
                return ResourceManager.GetString("PasswordNotValidString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Have at least.
        /// </summary>
        public static string PasswordPolicyAtLeastString {
            get {
                return ResourceManager.GetString("PasswordPolicyAtLeastString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to capital letters, to comply with your password policy.
        /// </summary>
        public static string PasswordPolicyCapitalString {
            get {
                return ResourceManager.GetString("PasswordPolicyCapitalString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to characters.
        /// </summary>
        public static string PasswordPolicyCharactersString {
            get {
                return ResourceManager.GetString("PasswordPolicyCharactersString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to numbers, to comply with your password policy.
        /// </summary>
        public static string PasswordPolicyNumericalString {
            get {
                return ResourceManager.GetString("PasswordPolicyNumericalString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to special charactesr (@#%,...), to comply with your password policy.
        /// </summary>
        public static string PasswordPolicySpecialString {
            get {
                return ResourceManager.GetString("PasswordPolicySpecialString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password policy.
        /// </summary>
        public static string PasswordPolicyString {
            get {
                return ResourceManager.GetString("PasswordPolicyString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        public static string PasswordString {
            get {
                return ResourceManager.GetString("PasswordString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your password has expired, please change your password to log in..
        /// </summary>
        public static string PasswordTooOldMessageString {
            get {
                return ResourceManager.GetString("PasswordTooOldMessageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password too old.
        /// </summary>
        public static string PasswordTooOldString {
            get {
                return ResourceManager.GetString("PasswordTooOldString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password was reset.
        /// </summary>
        public static string PasswordWasResetString {
            get {
                return ResourceManager.GetString("PasswordWasResetString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient admission.
        /// </summary>
        public static string PatientAdmissionHeader {
            get {
                return ResourceManager.GetString("PatientAdmissionHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to start or resume an examination for that Patient?.
        /// </summary>
        public static string PatientAdmissionString {
            get {
                return ResourceManager.GetString("PatientAdmissionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto shutdown cancelled, Patient is not selected..
        /// </summary>
        public static string PatientClientAutoShutdownCancelledString {
            get {
                return ResourceManager.GetString("PatientClientAutoShutdownCancelledString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System will automatically shutdown in &lt;span class=&quot;highlight&quot;&gt;15 minutes&lt;/span&gt;, unless Patient is selected..
        /// </summary>
        public static string PatientClientAutoShutdownMessageString {
            get {
                return ResourceManager.GetString("PatientClientAutoShutdownMessageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System auto shutdown.
        /// </summary>
        public static string PatientClientAutoShutdownTitleString {
            get {
                return ResourceManager.GetString("PatientClientAutoShutdownTitleString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection to Server is lost!.
        /// </summary>
        public static string PatientClientConnectionLost {
            get {
                return ResourceManager.GetString("PatientClientConnectionLost", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient database server.
        /// </summary>
        public static string PatientDatabaseServerString {
            get {
                return ResourceManager.GetString("PatientDatabaseServerString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient database.
        /// </summary>
        public static string PatientDatabaseString {
            get {
                return ResourceManager.GetString("PatientDatabaseString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient error.
        /// </summary>
        public static string PatientErrorString {
            get {
                return ResourceManager.GetString("PatientErrorString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient history.
        /// </summary>
        public static string PatientHistoryString {
            get {
                return ResourceManager.GetString("PatientHistoryString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There&apos;s already a patient with that ID with different details.
        ///
        ///Please make sure you have an optimal WIFI signal for the Sensing unit while you are editing this page..
        /// </summary>
        public static string PatientIDExistingButSomeDifferentFieldsWarningStrarnining {
            get {
                return ResourceManager.GetString("PatientIDExistingButSomeDifferentFieldsWarningStrarnining", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;span class=&quot;regular&quot;&gt;Patient ID above &lt;/span&gt;&lt;span class=&quot;highlight&quot;&gt;already exist with different details&lt;/span&gt;&lt;span class=&quot;regular&quot;&gt; on the server.&lt;/span&gt;&lt;br/&gt;&lt;br/&gt;&lt;span class=&quot;highlight&quot;&gt;Please make sure you have an optimal WIFI signal for the Sensing Unit while editing this patient info.&lt;/span&gt;.
        /// </summary>
        public static string PatientIDExistingButSomeDifferentFieldsWarningString {
            get {
                return ResourceManager.GetString("PatientIDExistingButSomeDifferentFieldsWarningString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient identification.
        /// </summary>
        public static string PatientIdString {
            get {
                return ResourceManager.GetString("PatientIdString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patients info.
        /// </summary>
        public static string PatientInfoString {
            get {
                return ResourceManager.GetString("PatientInfoString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient is in use! Please release the patient from other exams and try again..
        /// </summary>
        public static string PatientInUseString {
            get {
                return ResourceManager.GetString("PatientInUseString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient list.
        /// </summary>
        public static string PatientListHeader {
            get {
                return ResourceManager.GetString("PatientListHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient notes.
        /// </summary>
        public static string PatientNotesString {
            get {
                return ResourceManager.GetString("PatientNotesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Properties.
        /// </summary>
        public static string PatientPropertiesString {
            get {
                return ResourceManager.GetString("PatientPropertiesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient seen on.
        /// </summary>
        public static string PatientSeenOn {
            get {
                return ResourceManager.GetString("PatientSeenOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient Seen on.
        /// </summary>
        public static string PatientSeenOnString {
            get {
                return ResourceManager.GetString("PatientSeenOnString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client connected to &apos;{0}&apos; on &apos;{1}&apos;..
        /// </summary>
        public static string PatientServerConfigInfoString {
            get {
                return ResourceManager.GetString("PatientServerConfigInfoString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patients.
        /// </summary>
        public static string PatientsString {
            get {
                return ResourceManager.GetString("PatientsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient state.
        /// </summary>
        public static string PatientStateString {
            get {
                return ResourceManager.GetString("PatientStateString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient.
        /// </summary>
        public static string PatientString {
            get {
                return ResourceManager.GetString("PatientString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NA.
        /// </summary>
        public static string PatientVideoCoverageNA {
            get {
                return ResourceManager.GetString("PatientVideoCoverageNA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video coverage.
        /// </summary>
        public static string PatientVideoCoverageString {
            get {
                return ResourceManager.GetString("PatientVideoCoverageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient view.
        /// </summary>
        public static string PatientViewString {
            get {
                return ResourceManager.GetString("PatientViewString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient visits.
        /// </summary>
        public static string PatientVisitsString {
            get {
                return ResourceManager.GetString("PatientVisitsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient with ID &quot;{0}&quot; already exists.
        ///
        ///Please use another identification..
        /// </summary>
        public static string PatientWithIdExistsString {
            get {
                return ResourceManager.GetString("PatientWithIdExistsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient management database.
        /// </summary>
        public static string PatManDbNameString {
            get {
                return ResourceManager.GetString("PatManDbNameString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PMS configuration page.
        /// </summary>
        public static string PatManServerConfigPageTitleString {
            get {
                return ResourceManager.GetString("PatManServerConfigPageTitleString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paused.
        /// </summary>
        public static string PausedString {
            get {
                return ResourceManager.GetString("PausedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pause.
        /// </summary>
        public static string PauseString {
            get {
                return ResourceManager.GetString("PauseString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pausing is disabled when recording from amplifier.
        /// </summary>
        public static string PausingDisabledForAmplifierRecordingString {
            get {
                return ResourceManager.GetString("PausingDisabledForAmplifierRecordingString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PC.
        /// </summary>
        public static string PCString {
            get {
                return ResourceManager.GetString("PCString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Peak frequency.
        /// </summary>
        public static string PeakFrequencyString {
            get {
                return ResourceManager.GetString("PeakFrequencyString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Peak.
        /// </summary>
        public static string PeakString {
            get {
                return ResourceManager.GetString("PeakString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PENDING CHANGES.
        /// </summary>
        public static string PendingChangesString {
            get {
                return ResourceManager.GetString("PendingChangesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pending.
        /// </summary>
        public static string PendingString {
            get {
                return ResourceManager.GetString("PendingString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permissions determine which features are made available to the user of this application.
        ///
        ///Permissions are configured in the User configurations menu under File..
        /// </summary>
        public static string PermissionsDescriptionString {
            get {
                return ResourceManager.GetString("PermissionsDescriptionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permissions.
        /// </summary>
        public static string PermissionsString {
            get {
                return ResourceManager.GetString("PermissionsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Per month.
        /// </summary>
        public static string PerMonthString {
            get {
                return ResourceManager.GetString("PerMonthString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perspectives name.
        /// </summary>
        public static string PerspectiveNameString {
            get {
                return ResourceManager.GetString("PerspectiveNameString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perspectives.
        /// </summary>
        public static string PerspectivesString {
            get {
                return ResourceManager.GetString("PerspectivesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perspectives synchronization.
        /// </summary>
        public static string PerspectivesSynchronization {
            get {
                return ResourceManager.GetString("PerspectivesSynchronization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perspective.
        /// </summary>
        public static string PerspectiveString {
            get {
                return ResourceManager.GetString("PerspectiveString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Acquisition.
        /// </summary>
        public static string PerspectiveTypeAcquisitionString {
            get {
                return ResourceManager.GetString("PerspectiveTypeAcquisitionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Review.
        /// </summary>
        public static string PerspectiveTypeReviewString {
            get {
                return ResourceManager.GetString("PerspectiveTypeReviewString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perspective type.
        /// </summary>
        public static string PerspectiveTypeString {
            get {
                return ResourceManager.GetString("PerspectiveTypeString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Persyst Spike Seizure Detection.
        /// </summary>
        public static string PersystSpikeSeizureString {
            get {
                return ResourceManager.GetString("PersystSpikeSeizureString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flashing frequencies.
        /// </summary>
        public static string PhoticFlashingString {
            get {
                return ResourceManager.GetString("PhoticFlashingString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pause too long.
        /// </summary>
        public static string PhoticPauseTooLongString {
            get {
                return ResourceManager.GetString("PhoticPauseTooLongString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not delete this Photic Stimulator Program because it is used by one or more Perspectives.
        ///
        ///Please remove the Perspective(s) before you try again..
        /// </summary>
        public static string PhoticProgramIsUsedByPerspectivesString {
            get {
                return ResourceManager.GetString("PhoticProgramIsUsedByPerspectivesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Photic stimulator programs.
        /// </summary>
        public static string PhoticProgramsString {
            get {
                return ResourceManager.GetString("PhoticProgramsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Photic stimulator program.
        /// </summary>
        public static string PhoticProgramString {
            get {
                return ResourceManager.GetString("PhoticProgramString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Photic.
        /// </summary>
        public static string PhoticString {
            get {
                return ResourceManager.GetString("PhoticString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin.
        /// </summary>
        public static string PinString {
            get {
                return ResourceManager.GetString("PinString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin measurement to chart.
        /// </summary>
        public static string PinToChartString {
            get {
                return ResourceManager.GetString("PinToChartString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pixel height.
        /// </summary>
        public static string PixelHeightString {
            get {
                return ResourceManager.GetString("PixelHeightString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pixel width.
        /// </summary>
        public static string PixelWidthString {
            get {
                return ResourceManager.GetString("PixelWidthString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Place event (&apos;E&apos;).
        /// </summary>
        public static string PlaceEventString {
            get {
                return ResourceManager.GetString("PlaceEventString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Playback speed.
        /// </summary>
        public static string PlaybackSpeedToolTip {
            get {
                return ResourceManager.GetString("PlaybackSpeedToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PLAYBACKWARD.
        /// </summary>
        public static string PlayBackwardsString {
            get {
                return ResourceManager.GetString("PlayBackwardsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PLAY/FORWARD.
        /// </summary>
        public static string PlayForwardsString {
            get {
                return ResourceManager.GetString("PlayForwardsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Play.
        /// </summary>
        public static string PlayString {
            get {
                return ResourceManager.GetString("PlayString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter a name for &apos;Other&apos; Sensor.
        /// </summary>
        public static string PleaseEnterNameForOtherSensorString {
            get {
                return ResourceManager.GetString("PleaseEnterNameForOtherSensorString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter a name for Reference.
        /// </summary>
        public static string PleaseEnterNameForReferenceString {
            get {
                return ResourceManager.GetString("PleaseEnterNameForReferenceString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter a value between.
        /// </summary>
        public static string PleaseEnterValueBetweenString {
            get {
                return ResourceManager.GetString("PleaseEnterValueBetweenString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter a value greater than or equal to.
        /// </summary>
        public static string PleaseEnterValueGreaterThanOrEqualToString {
            get {
                return ResourceManager.GetString("PleaseEnterValueGreaterThanOrEqualToString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter a value greater than.
        /// </summary>
        public static string PleaseEnterValueGreaterThanString {
            get {
                return ResourceManager.GetString("PleaseEnterValueGreaterThanString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select an active label before adding a reference.
        /// </summary>
        public static string PleaseSelectActiveLabelBeforeReferenceString {
            get {
                return ResourceManager.GetString("PleaseSelectActiveLabelBeforeReferenceString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Polarity.
        /// </summary>
        public static string PolarityString {
            get {
                return ResourceManager.GetString("PolarityString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Polygraphic.
        /// </summary>
        public static string PolygraphicString {
            get {
                return ResourceManager.GetString("PolygraphicString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter a port between 1-65535.
        /// </summary>
        public static string PortError {
            get {
                return ResourceManager.GetString("PortError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Portrait.
        /// </summary>
        public static string Portrait {
            get {
                return ResourceManager.GetString("Portrait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        public static string PortString {
            get {
                return ResourceManager.GetString("PortString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Post code.
        /// </summary>
        public static string PostCodeString {
            get {
                return ResourceManager.GetString("PostCodeString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power (+ indicates the current the device consumed from the ground).
        /// </summary>
        public static string PowerPlusUnitString {
            get {
                return ResourceManager.GetString("PowerPlusUnitString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Power.
        /// </summary>
        public static string PowerString {
            get {
                return ResourceManager.GetString("PowerString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Predefined customization can not be modified..
        /// </summary>
        public static string PredefinedString {
            get {
                return ResourceManager.GetString("PredefinedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prefix.
        /// </summary>
        public static string PrefixString {
            get {
                return ResourceManager.GetString("PrefixString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preparing print....
        /// </summary>
        public static string PreparingPrintString {
            get {
                return ResourceManager.GetString("PreparingPrintString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When preview is enabled the corresponding audio &amp; video will automatically play together with the FENVEZA-tracing. Preview is currently available for the actively marked sequence of FENVEZA only..
        /// </summary>
        public static string PreviewDescriptionString {
            get {
                return ResourceManager.GetString("PreviewDescriptionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preview.
        /// </summary>
        public static string PreviewString {
            get {
                return ResourceManager.GetString("PreviewString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The preview video is not available..
        /// </summary>
        public static string PreviewVideoIsNotAvailable {
            get {
                return ResourceManager.GetString("PreviewVideoIsNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;.
        /// </summary>
        public static string PreviousString {
            get {
                return ResourceManager.GetString("PreviousString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer settings.
        /// </summary>
        public static string PrinterSettingsString {
            get {
                return ResourceManager.GetString("PrinterSettingsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printer.
        /// </summary>
        public static string PrinterString {
            get {
                return ResourceManager.GetString("PrinterString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print preview.
        /// </summary>
        public static string PrintPreviewDotString {
            get {
                return ResourceManager.GetString("PrintPreviewDotString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print preview.
        /// </summary>
        public static string PrintPreviewString {
            get {
                return ResourceManager.GetString("PrintPreviewString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All.
        /// </summary>
        public static string PrintRangeAll {
            get {
                return ResourceManager.GetString("PrintRangeAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current.
        /// </summary>
        public static string PrintRangeCurrent {
            get {
                return ResourceManager.GetString("PrintRangeCurrent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Custom.
        /// </summary>
        public static string PrintRangeCustom {
            get {
                return ResourceManager.GetString("PrintRangeCustom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Events.
        /// </summary>
        public static string PrintRangeEvents {
            get {
                return ResourceManager.GetString("PrintRangeEvents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print.
        /// </summary>
        public static string PrintString {
            get {
                return ResourceManager.GetString("PrintString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Print &apos;Device Label&apos; back - Select front, then back.
        /// </summary>
        public static string PrintTheDeviceLabelString {
            get {
                return ResourceManager.GetString("PrintTheDeviceLabelString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Priority.
        /// </summary>
        public static string PriorityString {
            get {
                return ResourceManager.GetString("PriorityString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finalizing examination.
        /// </summary>
        public static string ProcessingHeader {
            get {
                return ResourceManager.GetString("ProcessingHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Properties.
        /// </summary>
        public static string PropertiesString {
            get {
                return ResourceManager.GetString("PropertiesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Proxy.
        /// </summary>
        public static string ProxyString {
            get {
                return ResourceManager.GetString("ProxyString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pruned.
        /// </summary>
        public static string PrunedString {
            get {
                return ResourceManager.GetString("PrunedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pruned.
        ///
        ///We have removed unwanted FENVEZA data from this Examination..
        /// </summary>
        public static string PrunedWorkflowTooltipString {
            get {
                return ResourceManager.GetString("PrunedWorkflowTooltipString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prune event (&apos;R&apos;).
        /// </summary>
        public static string PruneEventString {
            get {
                return ResourceManager.GetString("PruneEventString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prune examination.
        /// </summary>
        public static string PruneExamString {
            get {
                return ResourceManager.GetString("PruneExamString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prune preview.
        /// </summary>
        public static string PrunePreviewString {
            get {
                return ResourceManager.GetString("PrunePreviewString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prune properties.
        /// </summary>
        public static string PrunePropertiesString {
            get {
                return ResourceManager.GetString("PrunePropertiesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prune examination.
        /// </summary>
        public static string PruneString {
            get {
                return ResourceManager.GetString("PruneString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PTZ (Pan-tilt-zoom) speed.
        /// </summary>
        public static string PTZSpeedString {
            get {
                return ResourceManager.GetString("PTZSpeedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Published.
        /// </summary>
        public static string PublishedString {
            get {
                return ResourceManager.GetString("PublishedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Publish report.
        /// </summary>
        public static string PublishReportString {
            get {
                return ResourceManager.GetString("PublishReportString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Publish.
        /// </summary>
        public static string PublishString {
            get {
                return ResourceManager.GetString("PublishString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;Teksten vil ændre sig, som Ario deltaljer præcis&gt;.
        /// </summary>
        public static string PurchaseFeaturesExplanationString {
            get {
                return ResourceManager.GetString("PurchaseFeaturesExplanationString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Purchase.
        /// </summary>
        public static string PurchaseString {
            get {
                return ResourceManager.GetString("PurchaseString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quality.
        /// </summary>
        public static string QualityString {
            get {
                return ResourceManager.GetString("QualityString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick Insert Duration.
        /// </summary>
        public static string QuickInsertDurationString {
            get {
                return ResourceManager.GetString("QuickInsertDurationString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Patient identification11, please update.
        /// </summary>
        public static string QuickPatientIdMustBeUpdatedString {
            get {
                return ResourceManager.GetString("QuickPatientIdMustBeUpdatedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick patient.
        /// </summary>
        public static string QuickPatientString {
            get {
                return ResourceManager.GetString("QuickPatientString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select &quot;Ok&quot; to continue, then update identification in info page before saving..
        /// </summary>
        public static string QuickPatientWarningMessageString {
            get {
                return ResourceManager.GetString("QuickPatientWarningMessageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick patient warning.
        /// </summary>
        public static string QuickPatientWarningString {
            get {
                return ResourceManager.GetString("QuickPatientWarningString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lost remote control connection, please try again.
        /// </summary>
        public static string RCAcquireLostConnectionString {
            get {
                return ResourceManager.GetString("RCAcquireLostConnectionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control user will be notified a recording has been done..
        /// </summary>
        public static string RCRecordingFinishedString {
            get {
                return ResourceManager.GetString("RCRecordingFinishedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reaction time stimulator.
        /// </summary>
        public static string ReactionTimeStimulatorString {
            get {
                return ResourceManager.GetString("ReactionTimeStimulatorString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reader error.
        /// </summary>
        public static string ReaderErrorString {
            get {
                return ResourceManager.GetString("ReaderErrorString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reader server address.
        /// </summary>
        public static string ReaderServerAddressString {
            get {
                return ResourceManager.GetString("ReaderServerAddressString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ReaderServer url is set to: &apos;{0}&apos; , but must be set to: &apos;{1}&apos;..
        /// </summary>
        public static string ReaderServerUrlNotSetCorrectlyError {
            get {
                return ResourceManager.GetString("ReaderServerUrlNotSetCorrectlyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ReaderServer url is not set, reader will not be online..
        /// </summary>
        public static string ReaderServerUrlNotSetError {
            get {
                return ResourceManager.GetString("ReaderServerUrlNotSetError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reading physician.
        /// </summary>
        public static string ReadingPhysicianString {
            get {
                return ResourceManager.GetString("ReadingPhysicianString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read-only.
        /// </summary>
        public static string ReadOnlyString {
            get {
                return ResourceManager.GetString("ReadOnlyString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ready to transfer.
        /// </summary>
        public static string ReadyToTransferString {
            get {
                return ResourceManager.GetString("ReadyToTransferString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ready to upload.
        /// </summary>
        public static string ReadyToUploadString {
            get {
                return ResourceManager.GetString("ReadyToUploadString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reassign.
        /// </summary>
        public static string ReassignString {
            get {
                return ResourceManager.GetString("ReassignString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recall last montage.
        /// </summary>
        public static string RecallLastMontageString {
            get {
                return ResourceManager.GetString("RecallLastMontageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reconnect archive.
        /// </summary>
        public static string ReconnectArchiveString {
            get {
                return ResourceManager.GetString("ReconnectArchiveString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reconnect offline archive server.
        /// </summary>
        public static string ReconnectArchiveTooltipString {
            get {
                return ResourceManager.GetString("ReconnectArchiveTooltipString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reconnect failed.
        /// </summary>
        public static string ReconnectFailedString {
            get {
                return ResourceManager.GetString("ReconnectFailedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reconnect.
        /// </summary>
        public static string ReconnectString {
            get {
                return ResourceManager.GetString("ReconnectString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recorded by.
        /// </summary>
        public static string RecordedByString {
            get {
                return ResourceManager.GetString("RecordedByString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recorded date.
        /// </summary>
        public static string RecordedDateString {
            get {
                return ResourceManager.GetString("RecordedDateString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recorded filter.
        /// </summary>
        public static string RecordedFilterString {
            get {
                return ResourceManager.GetString("RecordedFilterString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RECORDED.
        /// </summary>
        public static string RecordedHeader {
            get {
                return ResourceManager.GetString("RecordedHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recorded.
        /// </summary>
        public static string RecordedString {
            get {
                return ResourceManager.GetString("RecordedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recorded.
        ///
        ///We have received FENVEZA and optional Video data for this Examination..
        /// </summary>
        public static string RecordedWorkflowTooltipString {
            get {
                return ResourceManager.GetString("RecordedWorkflowTooltipString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trying to start a recording while a recording is already running. Please cancel your current recording before starting a new..
        /// </summary>
        public static string RecorderAlreadyRunningString {
            get {
                return ResourceManager.GetString("RecorderAlreadyRunningString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recorder service is not reachable, please restart ARIO service..
        /// </summary>
        public static string RecorderServiceUnreachableString {
            get {
                return ResourceManager.GetString("RecorderServiceUnreachableString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Record from file.
        /// </summary>
        public static string RecordFromFileString {
            get {
                return ResourceManager.GetString("RecordFromFileString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recording application.
        /// </summary>
        public static string RecordingApplicationString {
            get {
                return ResourceManager.GetString("RecordingApplicationString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recordingcamera click.
        /// </summary>
        public static string RecordingCameraClickString {
            get {
                return ResourceManager.GetString("RecordingCameraClickString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recording mode.
        /// </summary>
        public static string RecordingModeString {
            get {
                return ResourceManager.GetString("RecordingModeString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recording start failed, please try again.
        /// </summary>
        public static string RecordingStartFailedString {
            get {
                return ResourceManager.GetString("RecordingStartFailedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recording stop time.
        /// </summary>
        public static string RecordingStopTime {
            get {
                return ResourceManager.GetString("RecordingStopTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recording.
        /// </summary>
        public static string RecordingString {
            get {
                return ResourceManager.GetString("RecordingString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RECORDING TO AMPLIFIER.
        /// </summary>
        public static string RECORDINGTOAMPLIFIERString {
            get {
                return ResourceManager.GetString("RECORDINGTOAMPLIFIERString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recording when it shouldn&apos;t. ClientID Mismatch!.
        /// </summary>
        public static string RecordingWhenShouldNotBeMessageString {
            get {
                return ResourceManager.GetString("RecordingWhenShouldNotBeMessageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recording.
        ///
        ///We are currently recording FENVEZA and optional Video data for this Examination..
        /// </summary>
        public static string RecordingWorkflowTooltipString {
            get {
                return ResourceManager.GetString("RecordingWorkflowTooltipString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Record now.
        /// </summary>
        public static string RecordNowString {
            get {
                return ResourceManager.GetString("RecordNowString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Record protocol.
        /// </summary>
        public static string RecordProtocolString {
            get {
                return ResourceManager.GetString("RecordProtocolString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Write inspection comment.
        /// </summary>
        public static string RecordTypeInspectionCommentString {
            get {
                return ResourceManager.GetString("RecordTypeInspectionCommentString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ARIO PC does not support Sampling Rate above 500Hz through Bluetooth connection. Current data is recorded with {0}Hz. For 1000Hz please use USB or Wi-Fi cable..
        /// </summary>
        public static string ReducedSamplingRateDueToBluetoothPCLimitString {
            get {
                return ResourceManager.GetString("ReducedSamplingRateDueToBluetoothPCLimitString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference list.
        /// </summary>
        public static string ReferenceListString {
            get {
                return ResourceManager.GetString("ReferenceListString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to References.
        /// </summary>
        public static string ReferenceString {
            get {
                return ResourceManager.GetString("ReferenceString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Referential header.
        /// </summary>
        public static string ReferentialHeadString {
            get {
                return ResourceManager.GetString("ReferentialHeadString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Referential.
        /// </summary>
        public static string ReferentialString {
            get {
                return ResourceManager.GetString("ReferentialString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Referrals.
        /// </summary>
        public static string ReferralsString {
            get {
                return ResourceManager.GetString("ReferralsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Referring physician.
        /// </summary>
        public static string ReferringPhysicianString {
            get {
                return ResourceManager.GetString("ReferringPhysicianString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please refer to the Server installation guide..
        /// </summary>
        public static string ReferToServerInstallationGuideString {
            get {
                return ResourceManager.GetString("ReferToServerInstallationGuideString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refreshing layout.
        /// </summary>
        public static string RefreshingLayoutString {
            get {
                return ResourceManager.GetString("RefreshingLayoutString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refresh list.
        /// </summary>
        public static string RefreshListString {
            get {
                return ResourceManager.GetString("RefreshListString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refresh.
        /// </summary>
        public static string RefreshString {
            get {
                return ResourceManager.GetString("RefreshString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Region.
        /// </summary>
        public static string RegionString {
            get {
                return ResourceManager.GetString("RegionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Release exam access.
        /// </summary>
        public static string ReleaseExamAccessString {
            get {
                return ResourceManager.GetString("ReleaseExamAccessString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control not available in offline mode.
        /// </summary>
        public static string RemateControlNotAvailableOfflineModeString {
            get {
                return ResourceManager.GetString("RemateControlNotAvailableOfflineModeString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control available.
        /// </summary>
        public static string RemoteControlAvailableString {
            get {
                return ResourceManager.GetString("RemoteControlAvailableString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control not available, but will be when recording starts.
        /// </summary>
        public static string RemoteControlAvailableWhenRecordingStartsString {
            get {
                return ResourceManager.GetString("RemoteControlAvailableWhenRecordingStartsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control exam.
        /// </summary>
        public static string RemoteControlExamString {
            get {
                return ResourceManager.GetString("RemoteControlExamString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control not available.
        /// </summary>
        public static string RemoteControlNotAvailableString {
            get {
                return ResourceManager.GetString("RemoteControlNotAvailableString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control ongoing.
        /// </summary>
        public static string RemoteControlOngoingString {
            get {
                return ResourceManager.GetString("RemoteControlOngoingString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote control service is not reachable, please restart ARIO service..
        /// </summary>
        public static string RemoteControlServiceUnreachableString {
            get {
                return ResourceManager.GetString("RemoteControlServiceUnreachableString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote &apos;Review&apos; perspectives may not have been synchronized from patient management database.
        ///
        ///To obtain correct information, please connect to patient management server..
        /// </summary>
        public static string RemotePerspectivesString {
            get {
                return ResourceManager.GetString("RemotePerspectivesString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove all from list.
        /// </summary>
        public static string RemoveAllFromListString {
            get {
                return ResourceManager.GetString("RemoveAllFromListString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove artifacts.
        /// </summary>
        public static string RemoveArtifactsString {
            get {
                return ResourceManager.GetString("RemoveArtifactsString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove from list.
        /// </summary>
        public static string RemoveFromListString {
            get {
                return ResourceManager.GetString("RemoveFromListString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove headbox recording.
        /// </summary>
        public static string RemoveHeadboxRecordingWarningString {
            get {
                return ResourceManager.GetString("RemoveHeadboxRecordingWarningString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to remove the montage from the perspective?.
        /// </summary>
        public static string RemoveMontageFromPerspectiveString {
            get {
                return ResourceManager.GetString("RemoveMontageFromPerspectiveString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Offline.
        /// </summary>
        public static string RemoveOfflineAbbreviatedString {
            get {
                return ResourceManager.GetString("RemoveOfflineAbbreviatedString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove.
        /// </summary>
        public static string RemoveString {
            get {
                return ResourceManager.GetString("RemoveString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not remove Workflow State because it is used by one or more examinations. Please use another Workflow State..
        /// </summary>
        public static string RemoveWorkflowStateInUseError {
            get {
                return ResourceManager.GetString("RemoveWorkflowStateInUseError", resourceCulture);
            }
        }
    }
}
