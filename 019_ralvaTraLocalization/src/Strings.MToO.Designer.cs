namespace ralvaTra.Localization {
    public partial class Strings {

        public static string ManageConnectionsString {
            get {
                return ResourceManager.GetString("ManageConnectionsString", resourceCulture);
            }
        }
        
        public static string ManageFeaturesString {
            get {
                return ResourceManager.GetString("ManageFeaturesString", resourceCulture);
            }
        }

        public static string ManageSitesAndWorkareasString {
            get {
                return ResourceManager.GetString("ManageSitesAndWorkareasString", resourceCulture);
            }
        }

        public static string ManageSitesString {
            get {
                return ResourceManager.GetString("ManageSitesString", resourceCulture);
            }
        }

        public static string ManualString {
            get {
                return ResourceManager.GetString("ManualString", resourceCulture);
            }
        }

        public static string ManualUploadString {
            get {
                return ResourceManager.GetString("ManualUploadString", resourceCulture);
            }
        }

        public static string ManualUploadTextString {
            get {
                return ResourceManager.GetString("ManualUploadTextString", resourceCulture);
            }
        }

        public static string ManufacturedByString {
            get {
                return ResourceManager.GetString("ManufacturedByString", resourceCulture);
            }
        }

        public static string MarkExamAsString {
            get {
                return ResourceManager.GetString("MarkExamAsString", resourceCulture);
            }
        }

        public static string MarkPhysicianNameAsReviewerQuestion {
            get {
                return ResourceManager.GetString("MarkPhysicianNameAsReviewerQuestion", resourceCulture);
            }
        }

        public static string MatchingUnipolarAgainstBipolarString {
            get {
                return ResourceManager.GetString("MatchingUnipolarAgainstBipolarString", resourceCulture);
            }
        }

        public static string MaxIdleTimeHeaderString {
            get {
                return ResourceManager.GetString("MaxIdleTimeHeaderString", resourceCulture);
            }
        }

        public static string MaxIdleTimeString {
            get {
                return ResourceManager.GetString("MaxIdleTimeString", resourceCulture);
            }
        }

        public static string MaximizeString {
            get {
                return ResourceManager.GetString("MaximizeString", resourceCulture);
            }
        }

        public static string MaximumAmplitudeString {
            get {
                return ResourceManager.GetString("MaximumAmplitudeString", resourceCulture);
            }
        }

        public static string MaximumNumberOfReviewExamTabsReachedString {
            get {
                return ResourceManager.GetString("MaximumNumberOfReviewExamTabsReachedString", resourceCulture);
            }
        }

        public static string MaximumPasswordAgeError {
            get {
                return ResourceManager.GetString("MaximumPasswordAgeError", resourceCulture);
            }
        }

        public static string MaximumPasswordAgeInDaysString {
            get {
                return ResourceManager.GetString("MaximumPasswordAgeInDaysString", resourceCulture);
            }
        }

        public static string MaximumPowerString {
            get {
                return ResourceManager.GetString("MaximumPowerString", resourceCulture);
            }
        }

        public static string MaximumPowerToolTipString {
            get {
                return ResourceManager.GetString("MaximumPowerToolTipString", resourceCulture);
            }
        }

        public static string MaximumString {
            get {
                return ResourceManager.GetString("MaximumString", resourceCulture);
            }
        }

        public static string MaximumValueString {
            get {
                return ResourceManager.GetString("MaximumValueString", resourceCulture);
            }
        }

        public static string MeasurementToolsString {
            get {
                return ResourceManager.GetString("MeasurementToolsString", resourceCulture);
            }
        }

        public static string MeasurmentToolsString {
            get {
                return ResourceManager.GetString("MeasurmentToolsString", resourceCulture);
            }
        }

        public static string MedicationNotesString {
            get {
                return ResourceManager.GetString("MedicationNotesString", resourceCulture);
            }
        }

        public static string MedicationString {
            get {
                return ResourceManager.GetString("MedicationString", resourceCulture);
            }
        }

        public static string MediumString {
            get {
                return ResourceManager.GetString("MediumString", resourceCulture);
            }
        }

        public static string MegabytesLongString {
            get {
                return ResourceManager.GetString("MegabytesLongString", resourceCulture);
            }
        }

        public static string MegabytesShortString {
            get {
                return ResourceManager.GetString("MegabytesShortString", resourceCulture);
            }
        }

        public static string MergedExamsString {
            get {
                return ResourceManager.GetString("MergedExamsString", resourceCulture);
            }
        }

        public static string MergeExamsString {
            get {
                return ResourceManager.GetString("MergeExamsString", resourceCulture);
            }
        }

        public static string MessageBoxErrorCaptionString {
            get {
                return ResourceManager.GetString("MessageBoxErrorCaptionString", resourceCulture);
            }
        }

        public static string MessageBoxWarningCaptionString {
            get {
                return ResourceManager.GetString("MessageBoxWarningCaptionString", resourceCulture);
            }
        }

        public static string MICImpedanceString {
            get {
                return ResourceManager.GetString("MICImpedanceString", resourceCulture);
            }
        }

        public static string MicrophoneString {
            get {
                return ResourceManager.GetString("MicrophoneString", resourceCulture);
            }
        }

        public static string MiddleNamesString {
            get {
                return ResourceManager.GetString("MiddleNamesString", resourceCulture);
            }
        }

        public static string MinimizeString {
            get {
                return ResourceManager.GetString("MinimizeString", resourceCulture);
            }
        }

        public static string MinimumDurationForExportError {
            get {
                return ResourceManager.GetString("MinimumDurationForExportError", resourceCulture);
            }
        }

        public static string MinimumNumberOfCapitalLettersString {
            get {
                return ResourceManager.GetString("MinimumNumberOfCapitalLettersString", resourceCulture);
            }
        }

        public static string MinimumNumberOfCharactersError {
            get {
                return ResourceManager.GetString("MinimumNumberOfCharactersError", resourceCulture);
            }
        }

        public static string MinimumNumberOfCharactersString {
            get {
                return ResourceManager.GetString("MinimumNumberOfCharactersString", resourceCulture);
            }
        }

        public static string MinimumNumberOfNumericalDigitsString {
            get {
                return ResourceManager.GetString("MinimumNumberOfNumericalDigitsString", resourceCulture);
            }
        }

        public static string MinimumNumberOfSpecialCharactersString {
            get {
                return ResourceManager.GetString("MinimumNumberOfSpecialCharactersString", resourceCulture);
            }
        }

        public static string MinimumString {
            get {
                return ResourceManager.GetString("MinimumString", resourceCulture);
            }
        }

        public static string MinimumValueString {
            get {
                return ResourceManager.GetString("MinimumValueString", resourceCulture);
            }
        }

        public static string MininumCapitalNumberError {
            get {
                return ResourceManager.GetString("MininumCapitalNumberError", resourceCulture);
            }
        }

        public static string MininumCharacterNumberError {
            get {
                return ResourceManager.GetString("MininumCharacterNumberError", resourceCulture);
            }
        }

        public static string MininumDigitsNumberError {
            get {
                return ResourceManager.GetString("MininumDigitsNumberError", resourceCulture);
            }
        }

        public static string MininumSpecialNumberError {
            get {
                return ResourceManager.GetString("MininumSpecialNumberError", resourceCulture);
            }
        }

        public static string MinutesPartString {
            get {
                return ResourceManager.GetString("MinutesPartString", resourceCulture);
            }
        }

        public static string MirrorADGroupString {
            get {
                return ResourceManager.GetString("MirrorADGroupString", resourceCulture);
            }
        }

        public static string MisinterperatingT4AfileFormatOn23ServerString {
            get {
                return ResourceManager.GetString("MisinterperatingT4AfileFormatOn23ServerString", resourceCulture);
            }
        }

        public static string MissingWorkflowStateNameError {
            get {
                return ResourceManager.GetString("MissingWorkflowStateNameError", resourceCulture);
            }
        }

        public static string MlDbNameString {
            get {
                return ResourceManager.GetString("MlDbNameString", resourceCulture);
            }
        }

        public static string MmSecString {
            get {
                return ResourceManager.GetString("MmSecString", resourceCulture);
            }
        }

        public static string MmString {
            get {
                return ResourceManager.GetString("MmString", resourceCulture);
            }
        }

        public static string MobilePhoneString {
            get {
                return ResourceManager.GetString("MobilePhoneString", resourceCulture);
            }
        }

        public static string ModalitiesString {
            get {
                return ResourceManager.GetString("ModalitiesString", resourceCulture);
            }
        }

        public static string ModalityNameString {
            get {
                return ResourceManager.GetString("ModalityNameString", resourceCulture);
            }
        }

        public static string ModalityNotConfiguredString {
            get {
                return ResourceManager.GetString("ModalityNotConfiguredString", resourceCulture);
            }
        }

        public static string ModalityXmlFileNameString {
            get {
                return ResourceManager.GetString("ModalityXmlFileNameString", resourceCulture);
            }
        }

        public static string ModifiedString {
            get {
                return ResourceManager.GetString("ModifiedString", resourceCulture);
            }
        }

        public static string ModifyAttachementString {
            get {
                return ResourceManager.GetString("ModifyAttachementString", resourceCulture);
            }
        }

        public static string ModifyDocumentString {
            get {
                return ResourceManager.GetString("ModifyDocumentString", resourceCulture);
            }
        }

        public static string ModifyImpressionString {
            get {
                return ResourceManager.GetString("ModifyImpressionString", resourceCulture);
            }
        }

        public static string ModifyPatientString {
            get {
                return ResourceManager.GetString("ModifyPatientString", resourceCulture);
            }
        }

        public static string ModifyPermissionString {
            get {
                return ResourceManager.GetString("ModifyPermissionString", resourceCulture);
            }
        }

        public static string ModifyRemotePatientErrorString {
            get {
                return ResourceManager.GetString("ModifyRemotePatientErrorString", resourceCulture);
            }
        }

        public static string ModifyReportString {
            get {
                return ResourceManager.GetString("ModifyReportString", resourceCulture);
            }
        }

        public static string ModulesSerialNumbersString {
            get {
                return ResourceManager.GetString("ModulesSerialNumbersString", resourceCulture);
            }
        }

        public static string MonitoringLogsPopupAmplifierStatusString {
            get {
                return ResourceManager.GetString("MonitoringLogsPopupAmplifierStatusString", resourceCulture);
            }
        }

        public static string MonitoringLogsPopupCalledPatientString {
            get {
                return ResourceManager.GetString("MonitoringLogsPopupCalledPatientString", resourceCulture);
            }
        }

        public static string MonitoringLogsPopupCameraStatusString {
            get {
                return ResourceManager.GetString("MonitoringLogsPopupCameraStatusString", resourceCulture);
            }
        }

        public static string MonitoringLogsPopupCommentString {
            get {
                return ResourceManager.GetString("MonitoringLogsPopupCommentString", resourceCulture);
            }
        }

        public static string MonitoringLogsPopupConcurrentPatientsString {
            get {
                return ResourceManager.GetString("MonitoringLogsPopupConcurrentPatientsString", resourceCulture);
            }
        }

        public static string MonitoringLogsPopupDateString {
            get {
                return ResourceManager.GetString("MonitoringLogsPopupDateString", resourceCulture);
            }
        }

        public static string MonitoringLogsPopupFenvezaQualityStatusString {
            get {
                return ResourceManager.GetString("MonitoringLogsPopupFenvezaQualityStatusString", resourceCulture);
            }
        }

        public static string MonitoringLogsPopupUserString {
            get {
                return ResourceManager.GetString("MonitoringLogsPopupUserString", resourceCulture);
            }
        }

        public static string MonitoringResultAcquireExitedWithoutRequestString {
            get {
                return ResourceManager.GetString("MonitoringResultAcquireExitedWithoutRequestString", resourceCulture);
            }
        }

        public static string MonitoringResultAcquireNotResponseString {
            get {
                return ResourceManager.GetString("MonitoringResultAcquireNotResponseString", resourceCulture);
            }
        }

        public static string MonitoringResultAcquireStopPingingString {
            get {
                return ResourceManager.GetString("MonitoringResultAcquireStopPingingString", resourceCulture);
            }
        }

        public static string MonitoringResultConnectionFailureString {
            get {
                return ResourceManager.GetString("MonitoringResultConnectionFailureString", resourceCulture);
            }
        }

        public static string MonitoringResultInspectionCommentString {
            get {
                return ResourceManager.GetString("MonitoringResultInspectionCommentString", resourceCulture);
            }
        }

        public static string MonitoringResultOfflineInspectionCommentString {
            get {
                return ResourceManager.GetString("MonitoringResultOfflineInspectionCommentString", resourceCulture);
            }
        }

        public static string MonitoringTypeTitleString {
            get {
                return ResourceManager.GetString("MonitoringTypeTitleString", resourceCulture);
            }
        }

        public static string MonitorUserGroupString {
            get {
                return ResourceManager.GetString("MonitorUserGroupString", resourceCulture);
            }
        }

        public static string MontageIsUsedByPerspectivesString {
            get {
                return ResourceManager.GetString("MontageIsUsedByPerspectivesString", resourceCulture);
            }
        }

        public static string MontageListString {
            get {
                return ResourceManager.GetString("MontageListString", resourceCulture);
            }
        }

        public static string MontagesForPerspectiveString {
            get {
                return ResourceManager.GetString("MontagesForPerspectiveString", resourceCulture);
            }
        }

        public static string MontagesString {
            get {
                return ResourceManager.GetString("MontagesString", resourceCulture);
            }
        }

        public static string MontageString {
            get {
                return ResourceManager.GetString("MontageString", resourceCulture);
            }
        }

        public static string MonthString {
            get {
                return ResourceManager.GetString("MonthString", resourceCulture);
            }
        }

        public static string MoveExamBackWorkFlowTooltipString {
            get {
                return ResourceManager.GetString("MoveExamBackWorkFlowTooltipString", resourceCulture);
            }
        }

        public static string MoveExamError {
            get {
                return ResourceManager.GetString("MoveExamError", resourceCulture);
            }
        }

        public static string MoveExamToNextCustomWorkFlowTooltipString {
            get {
                return ResourceManager.GetString("MoveExamToNextCustomWorkFlowTooltipString", resourceCulture);
            }
        }
        
        public static string MoveSelectedItemDownString {
            get {
                return ResourceManager.GetString("MoveSelectedItemDownString", resourceCulture);
            }
        }
        
        public static string MoveSelectedItemUpString {
            get {
                return ResourceManager.GetString("MoveSelectedItemUpString", resourceCulture);
            }
        }

        public static string MoveString {
            get {
                return ResourceManager.GetString("MoveString", resourceCulture);
            }
        }
        
        public static string MoveToPreviousWorkflowStateQuestion {
            get {
                return ResourceManager.GetString("MoveToPreviousWorkflowStateQuestion", resourceCulture);
            }
        }
        
        public static string MoveToPreviousWorkflowStateTitleString {
            get {
                return ResourceManager.GetString("MoveToPreviousWorkflowStateTitleString", resourceCulture);
            }
        }

        public static string MoveWorkflowStateString {
            get {
                return ResourceManager.GetString("MoveWorkflowStateString", resourceCulture);
            }
        }
        
        public static string MSWord2010HeaderString {
            get {
                return ResourceManager.GetString("MSWord2010HeaderString", resourceCulture);
            }
        }
        
        public static string MSWord2010ONlyString {
            get {
                return ResourceManager.GetString("MSWord2010ONlyString", resourceCulture);
            }
        }

        public static string MSWord2010PublishString {
            get {
                return ResourceManager.GetString("MSWord2010PublishString", resourceCulture);
            }
        }

        public static string MSWordOnlyString {
            get {
                return ResourceManager.GetString("MSWordOnlyString", resourceCulture);
            }
        }

        public static string MultipleExamsClosingQuestion {
            get {
                return ResourceManager.GetString("MultipleExamsClosingQuestion", resourceCulture);
            }
        }
        
        public static string MustSelectYesToPruneString {
            get {
                return ResourceManager.GetString("MustSelectYesToPruneString", resourceCulture);
            }
        }
        
        public static string MyConfigHeader {
            get {
                return ResourceManager.GetString("MyConfigHeader", resourceCulture);
            }
        }
        
        public static string MyDefaultsHeader {
            get {
                return ResourceManager.GetString("MyDefaultsHeader", resourceCulture);
            }
        }
        
        public static string MyInformationString {
            get {
                return ResourceManager.GetString("MyInformationString", resourceCulture);
            }
        }

        public static string MySettingsString {
            get {
                return ResourceManager.GetString("MySettingsString", resourceCulture);
            }
        }

        public static string MyTest {
            get {
                return ResourceManager.GetString("MyTest", resourceCulture);
            }
        }
        
        public static string NameString {
            get {
                return ResourceManager.GetString("NameString", resourceCulture);
            }
        }

        public static string NativeString {
            get {
                return ResourceManager.GetString("NativeString", resourceCulture);
            }
        }

        public static string NeedCloseAcquireAfterSync {
            get {
                return ResourceManager.GetString("NeedCloseAcquireAfterSync", resourceCulture);
            }
        }

        public static string NeedConnectionWithLicenseServerString {
            get {
                return ResourceManager.GetString("NeedConnectionWithLicenseServerString", resourceCulture);
            }
        }
        
        public static string NegativeDurationString {
            get {
                return ResourceManager.GetString("NegativeDurationString", resourceCulture);
            }
        }

        public static string NetFxNotInstalledString {
            get {
                return ResourceManager.GetString("NetFxNotInstalledString", resourceCulture);
            }
        }
        
        public static string NetworkConnectedString {
            get {
                return ResourceManager.GetString("NetworkConnectedString", resourceCulture);
            }
        }
        
        public static string NetworkNotConnectedString {
            get {
                return ResourceManager.GetString("NetworkNotConnectedString", resourceCulture);
            }
        }
        
        public static string NewAmpSetupNameString {
            get {
                return ResourceManager.GetString("NewAmpSetupNameString", resourceCulture);
            }
        }
        
        public static string NewExamString {
            get {
                return ResourceManager.GetString("NewExamString", resourceCulture);
            }
        }

        public static string NewExamTypeString {
            get {
                return ResourceManager.GetString("NewExamTypeString", resourceCulture);
            }
        }

        public static string NewPasswordNotValidString {
            get {
                return ResourceManager.GetString("NewPasswordNotValidString", resourceCulture);
            }
        }

        public static string NewPasswordString {
            get {
                return ResourceManager.GetString("NewPasswordString", resourceCulture);
            }
        }

        public static string NewPatientString {
            get {
                return ResourceManager.GetString("NewPatientString", resourceCulture);
            }
        }

        public static string NewReportTypeString {
            get {
                return ResourceManager.GetString("NewReportTypeString", resourceCulture);
            }
        }

        public static string NewRoleString {
            get {
                return ResourceManager.GetString("NewRoleString", resourceCulture);
            }
        }

        public static string NewString {
            get {
                return ResourceManager.GetString("NewString", resourceCulture);
            }
        }

        public static string NewUserGroupString {
            get {
                return ResourceManager.GetString("NewUserGroupString", resourceCulture);
            }
        }
        
        public static string NextString {
            get {
                return ResourceManager.GetString("NextString", resourceCulture);
            }
        }
        
        public static string NicoletOneRecordingPreventingLogoutString {
            get {
                return ResourceManager.GetString("NicoletOneRecordingPreventingLogoutString", resourceCulture);
            }
        }
        
        public static string NoAccessErrorString {
            get {
                return ResourceManager.GetString("NoAccessErrorString", resourceCulture);
            }
        }

        public static string NoAccessString {
            get {
                return ResourceManager.GetString("NoAccessString", resourceCulture);
            }
        }
        
        public static string NoAmplifierInternalStorageString {
            get {
                return ResourceManager.GetString("NoAmplifierInternalStorageString", resourceCulture);
            }
        }

        public static string NoCalibrationCaption {
            get {
                return ResourceManager.GetString("NoCalibrationCaption", resourceCulture);
            }
        }

        public static string NoCalibrationWarning {
            get {
                return ResourceManager.GetString("NoCalibrationWarning", resourceCulture);
            }
        }

        public static string NoCalibrationWarningSelfContained {
            get {
                return ResourceManager.GetString("NoCalibrationWarningSelfContained", resourceCulture);
            }
        }

        public static string NoDefaultUserGroupError {
            get {
                return ResourceManager.GetString("NoDefaultUserGroupError", resourceCulture);
            }
        }

        public static string NoEmbeddedPatientInfoWarningString {
            get {
                return ResourceManager.GetString("NoEmbeddedPatientInfoWarningString", resourceCulture);
            }
        }
        
        public static string NoFilesCopiedString {
            get {
                return ResourceManager.GetString("NoFilesCopiedString", resourceCulture);
            }
        }
        
        public static string NoModuleConnectedString {
            get {
                return ResourceManager.GetString("NoModuleConnectedString", resourceCulture);
            }
        }
        
        public static string NonFENVEZASignalsHeader {
            get {
                return ResourceManager.GetString("NonFENVEZASignalsHeader", resourceCulture);
            }
        }

        public static string NoninXpodString {
            get {
                return ResourceManager.GetString("NoninXpodString", resourceCulture);
            }
        }
        
        public static string NoPatientClientError {
            get {
                return ResourceManager.GetString("NoPatientClientError", resourceCulture);
            }
        }
        
        public static string NoPruneEvents {
            get {
                return ResourceManager.GetString("NoPruneEvents", resourceCulture);
            }
        }
        
        public static string NoReportDataString {
            get {
                return ResourceManager.GetString("NoReportDataString", resourceCulture);
            }
        }
        
        public static string NormalPrintRes {
            get {
                return ResourceManager.GetString("NormalPrintRes", resourceCulture);
            }
        }
        
        public static string NormalString {
            get {
                return ResourceManager.GetString("NormalString", resourceCulture);
            }
        }
        
        public static string NoSecurityAdminString {
            get {
                return ResourceManager.GetString("NoSecurityAdminString", resourceCulture);
            }
        }
        
        public static string NoStatX24ModuleConnected {
            get {
                return ResourceManager.GetString("NoStatX24ModuleConnected", resourceCulture);
            }
        }
        
        public static string NoString {
            get {
                return ResourceManager.GetString("NoString", resourceCulture);
            }
        }

        public static string NoT4DualAndDCTogetherString {
            get {
                return ResourceManager.GetString("NoT4DualAndDCTogetherString", resourceCulture);
            }
        }
        
        public static string NotAValidDefaultDurationString {
            get {
                return ResourceManager.GetString("NotAValidDefaultDurationString", resourceCulture);
            }
        }
        
        public static string NotchFilterFrequencyString {
            get {
                return ResourceManager.GetString("NotchFilterFrequencyString", resourceCulture);
            }
        }
        
        public static string NotchFilterString {
            get {
                return ResourceManager.GetString("NotchFilterString", resourceCulture);
            }
        }
        
        public static string NotConnectedString {
            get {
                return ResourceManager.GetString("NotConnectedString", resourceCulture);
            }
        }
        
        public static string NotEnoughSpaceOnServerError {
            get {
                return ResourceManager.GetString("NotEnoughSpaceOnServerError", resourceCulture);
            }
        }
        
        public static string NotesString {
            get {
                return ResourceManager.GetString("NotesString", resourceCulture);
            }
        }
        
        public static string NotInSyncMessage {
            get {
                return ResourceManager.GetString("NotInSyncMessage", resourceCulture);
            }
        }
        
        public static string NotPossibleToGoBackToUploadedString {
            get {
                return ResourceManager.GetString("NotPossibleToGoBackToUploadedString", resourceCulture);
            }
        }
        
        public static string NotPossibleToGoUploadedManuallyString {
            get {
                return ResourceManager.GetString("NotPossibleToGoUploadedManuallyString", resourceCulture);
            }
        }
        
        public static string NotPossibleToMoveExamToAnotherSiteString {
            get {
                return ResourceManager.GetString("NotPossibleToMoveExamToAnotherSiteString", resourceCulture);
            }
        }
        
        public static string NotRecordingCameraClickString {
            get {
                return ResourceManager.GetString("NotRecordingCameraClickString", resourceCulture);
            }
        }
        
        public static string NotRecordingFENVEZADataString {
            get {
                return ResourceManager.GetString("NotRecordingFENVEZADataString", resourceCulture);
            }
        }
        
        public static string NotRecordingOnAmplifierString {
            get {
                return ResourceManager.GetString("NotRecordingOnAmplifierString", resourceCulture);
            }
        }
        
        public static string NotRecordingString {
            get {
                return ResourceManager.GetString("NotRecordingString", resourceCulture);
            }
        }
        
        public static string NOTRECORDINGStringBig {
            get {
                return ResourceManager.GetString("NOTRECORDINGStringBig", resourceCulture);
            }
        }
        
        public static string NotRecordingVideoString {
            get {
                return ResourceManager.GetString("NotRecordingVideoString", resourceCulture);
            }
        }
        
        public static string NotSeenString {
            get {
                return ResourceManager.GetString("NotSeenString", resourceCulture);
            }
        }
        
        public static string NotSupportedOnAcquireString {
            get {
                return ResourceManager.GetString("NotSupportedOnAcquireString", resourceCulture);
            }
        }
        
        public static string NoUserGroupsError {
            get {
                return ResourceManager.GetString("NoUserGroupsError", resourceCulture);
            }
        }
        
        public static string NoUserSpecifiedString {
            get {
                return ResourceManager.GetString("NoUserSpecifiedString", resourceCulture);
            }
        }
        
        public static string NoVideoMessage {
            get {
                return ResourceManager.GetString("NoVideoMessage", resourceCulture);
            }
        }
        
        public static string NRString {
            get {
                return ResourceManager.GetString("NRString", resourceCulture);
            }
        }
        
        public static string NumberBetweenString {
            get {
                return ResourceManager.GetString("NumberBetweenString", resourceCulture);
            }
        }
        
        public static string NumberingString {
            get {
                return ResourceManager.GetString("NumberingString", resourceCulture);
            }
        }
        
        public static string NumberOfExamsString {
            get {
                return ResourceManager.GetString("NumberOfExamsString", resourceCulture);
            }
        }
        
        public static string NumberOfPasswordString {
            get {
                return ResourceManager.GetString("NumberOfPasswordString", resourceCulture);
            }
        }
        
        public static string NumericalErrorString {
            get {
                return ResourceManager.GetString("NumericalErrorString", resourceCulture);
            }
        }
        
        public static string NumericalMaxLessThanNumericalMinString {
            get {
                return ResourceManager.GetString("NumericalMaxLessThanNumericalMinString", resourceCulture);
            }
        }
        
        public static string NumericalMinGreaterThanNumericalMaxString {
            get {
                return ResourceManager.GetString("NumericalMinGreaterThanNumericalMaxString", resourceCulture);
            }
        }
        
        public static string NumericalPropertiesString {
            get {
                return ResourceManager.GetString("NumericalPropertiesString", resourceCulture);
            }
        }

        public static string NumericalString {
            get {
                return ResourceManager.GetString("NumericalString", resourceCulture);
            }
        }
        
        public static string OfflineExamHugeWarningString {
            get {
                return ResourceManager.GetString("OfflineExamHugeWarningString", resourceCulture);
            }
        }
        
        public static string OfflineExamsString {
            get {
                return ResourceManager.GetString("OfflineExamsString", resourceCulture);
            }
        }
        
        public static string OfflineString {
            get {
                return ResourceManager.GetString("OfflineString", resourceCulture);
            }
        }
        
        public static string OfflineWarning1String {
            get {
                return ResourceManager.GetString("OfflineWarning1String", resourceCulture);
            }
        }
        
        public static string OfflineWarning2String {
            get {
                return ResourceManager.GetString("OfflineWarning2String", resourceCulture);
            }
        }
        
        public static string OfflineWarning3String {
            get {
                return ResourceManager.GetString("OfflineWarning3String", resourceCulture);
            }
        }
        
        public static string OffsetString {
            get {
                return ResourceManager.GetString("OffsetString", resourceCulture);
            }
        }

        public static string OffString {
            get {
                return ResourceManager.GetString("OffString", resourceCulture);
            }
        }
        
        public static string OkString {
            get {
                return ResourceManager.GetString("OkString", resourceCulture);
            }
        }

        public static string OldPasswordString {
            get {
                return ResourceManager.GetString("OldPasswordString", resourceCulture);
            }
        }

        public static string OnlineFENVEZAOnlyString {
            get {
                return ResourceManager.GetString("OnlineFENVEZAOnlyString", resourceCulture);
            }
        }

        public static string OnlineString {
            get {
                return ResourceManager.GetString("OnlineString", resourceCulture);
            }
        }
        
        public static string OnlineUploadDisabledForAmplifierNoVideoRecording {
            get {
                return ResourceManager.GetString("OnlineUploadDisabledForAmplifierNoVideoRecording", resourceCulture);
            }
        }
        
        public static string OnlineUploadDisabledForAmplifierRecording {
            get {
                return ResourceManager.GetString("OnlineUploadDisabledForAmplifierRecording", resourceCulture);
            }
        }
        
        public static string OnlineUploadHasFailedString {
            get {
                return ResourceManager.GetString("OnlineUploadHasFailedString", resourceCulture);
            }
        }
        
        public static string OnlineUploadHasntStartedYetString {
            get {
                return ResourceManager.GetString("OnlineUploadHasntStartedYetString", resourceCulture);
            }
        }
        
        public static string OnlineUploadInProcessString {
            get {
                return ResourceManager.GetString("OnlineUploadInProcessString", resourceCulture);
            }
        }

        public static string OnlineUploadNotAvailableOfflineModeString {
            get {
                return ResourceManager.GetString("OnlineUploadNotAvailableOfflineModeString", resourceCulture);
            }
        }

        public static string OnlineUploadStartedButLongSinceUpdateString {
            get {
                return ResourceManager.GetString("OnlineUploadStartedButLongSinceUpdateString", resourceCulture);
            }
        }

        public static string OnlineUploadString {
            get {
                return ResourceManager.GetString("OnlineUploadString", resourceCulture);
            }
        }
        
        public static string OnlineUploadTextString {
            get {
                return ResourceManager.GetString("OnlineUploadTextString", resourceCulture);
            }
        }

        public static string OnlyThisExamSpaceString {
            get {
                return ResourceManager.GetString("OnlyThisExamSpaceString", resourceCulture);
            }
        }

        public static string OnlyTransferFENVEZAString {
            get {
                return ResourceManager.GetString("OnlyTransferFENVEZAString", resourceCulture);
            }
        }
        
        public static string OnString {
            get {
                return ResourceManager.GetString("OnString", resourceCulture);
            }
        }
        
        public static string OpenDisconnectArchiveDialogTooltipString {
            get {
                return ResourceManager.GetString("OpenDisconnectArchiveDialogTooltipString", resourceCulture);
            }
        }

        public static string OpenEventListSettingsString {
            get {
                return ResourceManager.GetString("OpenEventListSettingsString", resourceCulture);
            }
        }
        
        public static string OpenExamString {
            get {
                return ResourceManager.GetString("OpenExamString", resourceCulture);
            }
        }
        
        public static string OpenFailedString {
            get {
                return ResourceManager.GetString("OpenFailedString", resourceCulture);
            }
        }
        
        public static string OpeningFile2MessageString {
            get {
                return ResourceManager.GetString("OpeningFile2MessageString", resourceCulture);
            }
        }

        public static string OpenInNewWindowString {
            get {
                return ResourceManager.GetString("OpenInNewWindowString", resourceCulture);
            }
        }

        public static string OpenPatientClientString {
            get {
                return ResourceManager.GetString("OpenPatientClientString", resourceCulture);
            }
        }
        
        public static string OpenReportReadOnlyString {
            get {
                return ResourceManager.GetString("OpenReportReadOnlyString", resourceCulture);
            }
        }

        public static string OpenSourceCredit {
            get {
                return ResourceManager.GetString("OpenSourceCredit", resourceCulture);
            }
        }
        
        public static string OpenString {
            get {
                return ResourceManager.GetString("OpenString", resourceCulture);
            }
        }
        
        public static string OpenVideoWindowString {
            get {
                return ResourceManager.GetString("OpenVideoWindowString", resourceCulture);
            }
        }

        public static string OperationCompletedString {
            get {
                return ResourceManager.GetString("OperationCompletedString", resourceCulture);
            }
        }

        public static string OperationFailedError {
            get {
                return ResourceManager.GetString("OperationFailedError", resourceCulture);
            }
        }
        
        public static string OrderDateString {
            get {
                return ResourceManager.GetString("OrderDateString", resourceCulture);
            }
        }
    }
}
