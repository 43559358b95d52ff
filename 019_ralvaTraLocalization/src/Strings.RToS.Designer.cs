namespace ralvaTra.Localization {
    public partial class Strings {
        
        public static string RemoveWorkflowStateQuestion {
            get {
                return Strings.ResourceManager.GetString("RemoveWorkflowStateQuestion", resourceCulture);
            }
        }
        
        public static string RemoveWorkflowStateString {
            get {
                return Strings.ResourceManager.GetString("RemoveWorkflowStateString", resourceCulture);
            }
        }
        
        public static string RenameSelectedItemString {
            get {
                return Strings.ResourceManager.GetString("RenameSelectedItemString", resourceCulture);
            }
        }
        
        public static string ReportAttachementCaptionString {
            get {
                return Strings.ResourceManager.GetString("ReportAttachementCaptionString", resourceCulture);
            }
        }
        
        public static string ReportAttachementDeleteAccessString {
            get {
                return Strings.ResourceManager.GetString("ReportAttachementDeleteAccessString", resourceCulture);
            }
        }
        
        public static string ReportAttachementToLargeString {
            get {
                return Strings.ResourceManager.GetString("ReportAttachementToLargeString", resourceCulture);
            }
        }
        
        public static string ReportCurrentlyOpenOrUploadingString {
            get {
                return Strings.ResourceManager.GetString("ReportCurrentlyOpenOrUploadingString", resourceCulture);
            }
        }
        
        public static string ReportFieldNameMissingError {
            get {
                return Strings.ResourceManager.GetString("ReportFieldNameMissingError", resourceCulture);
            }
        }
        
        public static string ReportFieldPredefinedError {
            get {
                return Strings.ResourceManager.GetString("ReportFieldPredefinedError", resourceCulture);
            }
        }
        
        public static string ReportFieldPropertiesString {
            get {
                return Strings.ResourceManager.GetString("ReportFieldPropertiesString", resourceCulture);
            }
        }
        
        public static string ReportFieldsString {
            get {
                return Strings.ResourceManager.GetString("ReportFieldsString", resourceCulture);
            }
        }
        
        public static string ReportFieldString {
            get {
                return Strings.ResourceManager.GetString("ReportFieldString", resourceCulture);
            }
        }
        
        public static string ReportFileNameString {
            get {
                return Strings.ResourceManager.GetString("ReportFileNameString", resourceCulture);
            }
        }
        
        public static string ReportHasNotBeenUploadedYetString {
            get {
                return Strings.ResourceManager.GetString("ReportHasNotBeenUploadedYetString", resourceCulture);
            }
        }
        
        public static string ReportIssueString {
            get {
                return Strings.ResourceManager.GetString("ReportIssueString", resourceCulture);
            }
        }
        
        public static string ReportNameString {
            get {
                return Strings.ResourceManager.GetString("ReportNameString", resourceCulture);
            }
        }
        
        public static string ReportResultDeleteAccessString {
            get {
                return Strings.ResourceManager.GetString("ReportResultDeleteAccessString", resourceCulture);
            }
        }
        
        public static string ReportsAndDocsString {
            get {
                return Strings.ResourceManager.GetString("ReportsAndDocsString", resourceCulture);
            }
        }
        
        public static string ReportsAndDocumentsString {
            get {
                return Strings.ResourceManager.GetString("ReportsAndDocumentsString", resourceCulture);
            }
        }
        
        public static string ReportsString {
            get {
                return Strings.ResourceManager.GetString("ReportsString", resourceCulture);
            }
        }
        
        public static string ReportTemplatesString {
            get {
                return Strings.ResourceManager.GetString("ReportTemplatesString", resourceCulture);
            }
        }
        
        public static string ReportTypeInUseError {
            get {
                return Strings.ResourceManager.GetString("ReportTypeInUseError", resourceCulture);
            }
        }
        
        public static string ReportTypeNameMissingError {
            get {
                return Strings.ResourceManager.GetString("ReportTypeNameMissingError", resourceCulture);
            }
        }
        
        public static string ReportTypeNameString {
            get {
                return Strings.ResourceManager.GetString("ReportTypeNameString", resourceCulture);
            }
        }
        
        public static string ReportTypeString {
            get {
                return Strings.ResourceManager.GetString("ReportTypeString", resourceCulture);
            }
        }
        
        public static string ResetAllAndButtonString {
            get {
                return Strings.ResourceManager.GetString("ResetAllAndButtonString", resourceCulture);
            }
        }
        
        public static string ResetAllQuestionString {
            get {
                return Strings.ResourceManager.GetString("ResetAllQuestionString", resourceCulture);
            }
        }
        
        public static string ResetAllToolTipString {
            get {
                return Strings.ResourceManager.GetString("ResetAllToolTipString", resourceCulture);
            }
        }
        
        public static string ResetPasswordString {
            get {
                return Strings.ResourceManager.GetString("ResetPasswordString", resourceCulture);
            }
        }
        
        public static string ResetString {
            get {
                return Strings.ResourceManager.GetString("ResetString", resourceCulture);
            }
        }
        
        public static string ResetToNormalButtonTooltipString {
            get {
                return Strings.ResourceManager.GetString("ResetToNormalButtonTooltipString", resourceCulture);
            }
        }
        
        public static string ResetToNormalString {
            get {
                return Strings.ResourceManager.GetString("ResetToNormalString", resourceCulture);
            }
        }
        
        public static string ResetUserPasswordString {
            get {
                return Strings.ResourceManager.GetString("ResetUserPasswordString", resourceCulture);
            }
        }
        
        public static string ResolutionToolTipString {
            get {
                return Strings.ResourceManager.GetString("ResolutionToolTipString", resourceCulture);
            }
        }
        
        public static string RestoreFromArchiveQuestionString {
            get {
                return Strings.ResourceManager.GetString("RestoreFromArchiveQuestionString", resourceCulture);
            }
        }
        
        public static string RestoreFromArchiveTitleString {
            get {
                return Strings.ResourceManager.GetString("RestoreFromArchiveTitleString", resourceCulture);
            }
        }
        
        public static string RestoreString {
            get {
                return Strings.ResourceManager.GetString("RestoreString", resourceCulture);
            }
        }
        
        public static string RestrictedReadOnlyString {
            get {
                return Strings.ResourceManager.GetString("RestrictedReadOnlyString", resourceCulture);
            }
        }
        
        public static string ResultsString {
            get {
                return Strings.ResourceManager.GetString("ResultsString", resourceCulture);
            }
        }
        
        public static string RetrieveArchivedString {
            get {
                return Strings.ResourceManager.GetString("RetrieveArchivedString", resourceCulture);
            }
        }
        
        public static string RetrieveQuestionString {
            get {
                return Strings.ResourceManager.GetString("RetrieveQuestionString", resourceCulture);
            }
        }
        
        public static string RetrieveString {
            get {
                return Strings.ResourceManager.GetString("RetrieveString", resourceCulture);
            }
        }
        
        public static string RetryString {
            get {
                return Strings.ResourceManager.GetString("RetryString", resourceCulture);
            }
        }
        
        public static string ReviewApplicationString {
            get {
                return Strings.ResourceManager.GetString("ReviewApplicationString", resourceCulture);
            }
        }
        
        public static string ReviewCouldNotBeStartedError {
            get {
                return Strings.ResourceManager.GetString("ReviewCouldNotBeStartedError", resourceCulture);
            }
        }
        
        public static string ReviewedString {
            get {
                return Strings.ResourceManager.GetString("ReviewedString", resourceCulture);
            }
        }
        
        public static string ReviewedWorkflowTooltipString {
            get {
                return Strings.ResourceManager.GetString("ReviewedWorkflowTooltipString", resourceCulture);
            }
        }
        
        public static string ReviewingPhysicianString {
            get {
                return Strings.ResourceManager.GetString("ReviewingPhysicianString", resourceCulture);
            }
        }
        
        public static string ReviewPerspectiveString {
            get {
                return Strings.ResourceManager.GetString("ReviewPerspectiveString", resourceCulture);
            }
        }
        
        public static string ReviewString {
            get {
                return Strings.ResourceManager.GetString("ReviewString", resourceCulture);
            }
        }
        
        public static string RevisionString {
            get {
                return Strings.ResourceManager.GetString("RevisionString", resourceCulture);
            }
        }
        
        public static string RevokeUserGroupPermissionString {
            get {
                return Strings.ResourceManager.GetString("RevokeUserGroupPermissionString", resourceCulture);
            }
        }
        
        public static string RightHandedString {
            get {
                return Strings.ResourceManager.GetString("RightHandedString", resourceCulture);
            }
        }
        
        public static string RightString {
            get {
                return Strings.ResourceManager.GetString("RightString", resourceCulture);
            }
        }
        
        public static string RoleInUseError {
            get {
                return Strings.ResourceManager.GetString("RoleInUseError", resourceCulture);
            }
        }
        
        public static string RoleNameMissingError {
            get {
                return Strings.ResourceManager.GetString("RoleNameMissingError", resourceCulture);
            }
        }
        
        public static string RoleNameString {
            get {
                return Strings.ResourceManager.GetString("RoleNameString", resourceCulture);
            }
        }
        
        public static string RolePropertiesString {
            get {
                return Strings.ResourceManager.GetString("RolePropertiesString", resourceCulture);
            }
        }
        
        public static string RolesString {
            get {
                return Strings.ResourceManager.GetString("RolesString", resourceCulture);
            }
        }
        
        public static string RoleString {
            get {
                return Strings.ResourceManager.GetString("RoleString", resourceCulture);
            }
        }
        
        public static string RTSString {
            get {
                return Strings.ResourceManager.GetString("RTSString", resourceCulture);
            }
        }
        
        public static string RuneSpikeAndSeizure {
            get {
                return Strings.ResourceManager.GetString("RuneSpikeAndSeizure", resourceCulture);
            }
        }
        
        public static string SafeToUnplugAmplifierString {
            get {
                return Strings.ResourceManager.GetString("SafeToUnplugAmplifierString", resourceCulture);
            }
        }
        
        public static string SalesServerUserString {
            get {
                return Strings.ResourceManager.GetString("SalesServerUserString", resourceCulture);
            }
        }
        
        public static string SalutationString {
            get {
                return Strings.ResourceManager.GetString("SalutationString", resourceCulture);
            }
        }
        
        public static string SaveAmplifierSetupQuestionString {
            get {
                return Strings.ResourceManager.GetString("SaveAmplifierSetupQuestionString", resourceCulture);
            }
        }
        
        public static string SaveAsString {
            get {
                return Strings.ResourceManager.GetString("SaveAsString", resourceCulture);
            }
        }
        
        public static string SaveAsWordString {
            get {
                return Strings.ResourceManager.GetString("SaveAsWordString", resourceCulture);
            }
        }
        
        public static string SaveChangesQuestion {
            get {
                return Strings.ResourceManager.GetString("SaveChangesQuestion", resourceCulture);
            }
        }
        
        public static string SaveChangesString {
            get {
                return Strings.ResourceManager.GetString("SaveChangesString", resourceCulture);
            }
        }
        
        public static string SaveChangesToExamQuestion {
            get {
                return Strings.ResourceManager.GetString("SaveChangesToExamQuestion", resourceCulture);
            }
        }
        
        public static string SaveConfigString {
            get {
                return Strings.ResourceManager.GetString("SaveConfigString", resourceCulture);
            }
        }
        
        public static string SaveCustomerString {
            get {
                return Strings.ResourceManager.GetString("SaveCustomerString", resourceCulture);
            }
        }
        
        public static string SavedString {
            get {
                return Strings.ResourceManager.GetString("SavedString", resourceCulture);
            }
        }
        
        public static string SaveExamTypeString {
            get {
                return Strings.ResourceManager.GetString("SaveExamTypeString", resourceCulture);
            }
        }
        
        public static string SaveFailedString {
            get {
                return Strings.ResourceManager.GetString("SaveFailedString", resourceCulture);
            }
        }
        
        public static string SaveNewSiteString {
            get {
                return Strings.ResourceManager.GetString("SaveNewSiteString", resourceCulture);
            }
        }
        
        public static string SavePatientQuestion {
            get {
                return Strings.ResourceManager.GetString("SavePatientQuestion", resourceCulture);
            }
        }
        
        public static string SaveReportFieldString {
            get {
                return Strings.ResourceManager.GetString("SaveReportFieldString", resourceCulture);
            }
        }
        
        public static string SaveReportTypeString {
            get {
                return Strings.ResourceManager.GetString("SaveReportTypeString", resourceCulture);
            }
        }
        
        public static string SaveRoleString {
            get {
                return Strings.ResourceManager.GetString("SaveRoleString", resourceCulture);
            }
        }
        
        public static string SaveServerSettingsString {
            get {
                return Strings.ResourceManager.GetString("SaveServerSettingsString", resourceCulture);
            }
        }
        
        public static string SaveString {
            get {
                return Strings.ResourceManager.GetString("SaveString", resourceCulture);
            }
        }
        
        public static string SaveToFileString {
            get {
                return Strings.ResourceManager.GetString("SaveToFileString", resourceCulture);
            }
        }
        
        public static string SaveUserError {
            get {
                return Strings.ResourceManager.GetString("SaveUserError", resourceCulture);
            }
        }
        
        public static string SaveUserGroupString {
            get {
                return Strings.ResourceManager.GetString("SaveUserGroupString", resourceCulture);
            }
        }
        
        public static string SaveWorkflowStateString {
            get {
                return Strings.ResourceManager.GetString("SaveWorkflowStateString", resourceCulture);
            }
        }
        
        public static string ScanString {
            get {
                return Strings.ResourceManager.GetString("ScanString", resourceCulture);
            }
        }
        
        public static string ScanWifiString {
            get {
                return Strings.ResourceManager.GetString("ScanWifiString", resourceCulture);
            }
        }
        
        public static string ScheduledDateString {
            get {
                return Strings.ResourceManager.GetString("ScheduledDateString", resourceCulture);
            }
        }
        
        public static string ScheduledString {
            get {
                return Strings.ResourceManager.GetString("ScheduledString", resourceCulture);
            }
        }
        
        public static string ScheduledTimeString {
            get {
                return Strings.ResourceManager.GetString("ScheduledTimeString", resourceCulture);
            }
        }
        
        public static string ScheduledWorkflowTooltipString {
            get {
                return Strings.ResourceManager.GetString("ScheduledWorkflowTooltipString", resourceCulture);
            }
        }
        
        public static string ScheduleExamError {
            get {
                return Strings.ResourceManager.GetString("ScheduleExamError", resourceCulture);
            }
        }
        
        public static string ScheduleExamsPageSize {
            get {
                return Strings.ResourceManager.GetString("ScheduleExamsPageSize", resourceCulture);
            }
        }
        
        public static string ScheduleExamsString {
            get {
                return Strings.ResourceManager.GetString("ScheduleExamsString", resourceCulture);
            }
        }
        
        public static string ScheduleHeader {
            get {
                return Strings.ResourceManager.GetString("ScheduleHeader", resourceCulture);
            }
        }
        
        public static string ScreenCalibrationHelpText {
            get {
                return Strings.ResourceManager.GetString("ScreenCalibrationHelpText", resourceCulture);
            }
        }
        
        public static string ScreenHeader {
            get {
                return Strings.ResourceManager.GetString("ScreenHeader", resourceCulture);
            }
        }
        
        public static string SDCardFailed {
            get {
                return Strings.ResourceManager.GetString("SDCardFailed", resourceCulture);
            }
        }
        
        public static string SearchForDeviceString {
            get {
                return Strings.ResourceManager.GetString("SearchForDeviceString", resourceCulture);
            }
        }
        
        public static string SearchString {
            get {
                return Strings.ResourceManager.GetString("SearchString", resourceCulture);
            }
        }
        
        public static string SecondOrderString {
            get {
                return Strings.ResourceManager.GetString("SecondOrderString", resourceCulture);
            }
        }
        
        public static string SecondsAfterString {
            get {
                return Strings.ResourceManager.GetString("SecondsAfterString", resourceCulture);
            }
        }
        
        public static string SecondsBeforeString {
            get {
                return Strings.ResourceManager.GetString("SecondsBeforeString", resourceCulture);
            }
        }
        
        public static string SecondsDefaultString {
            get {
                return Strings.ResourceManager.GetString("SecondsDefaultString", resourceCulture);
            }
        }
        
        public static string SecondsString {
            get {
                return Strings.ResourceManager.GetString("SecondsString", resourceCulture);
            }
        }
        
        public static string SecPageString {
            get {
                return Strings.ResourceManager.GetString("SecPageString", resourceCulture);
            }
        }
        
        public static string SecretaryString {
            get {
                return Strings.ResourceManager.GetString("SecretaryString", resourceCulture);
            }
        }
        
        public static string SecretKeyString {
            get {
                return Strings.ResourceManager.GetString("SecretKeyString", resourceCulture);
            }
        }
        
        public static string SecString {
            get {
                return Strings.ResourceManager.GetString("SecString", resourceCulture);
            }
        }
        
        public static string SeizureAlreadyRunning {
            get {
                return Strings.ResourceManager.GetString("SeizureAlreadyRunning", resourceCulture);
            }
        }
        
        public static string SeizureDetectionNotSupportedForLargeExamsString {
            get {
                return Strings.ResourceManager.GetString("SeizureDetectionNotSupportedForLargeExamsString", resourceCulture);
            }
        }
        
        public static string SeizureDetectionString {
            get {
                return Strings.ResourceManager.GetString("SeizureDetectionString", resourceCulture);
            }
        }
        
        public static string SeizureDetectionString2 {
            get {
                return Strings.ResourceManager.GetString("SeizureDetectionString2", resourceCulture);
            }
        }
        
        public static string SeizureProgressInfo {
            get {
                return Strings.ResourceManager.GetString("SeizureProgressInfo", resourceCulture);
            }
        }
        
        public static string SelectAllCcString {
            get {
                return Strings.ResourceManager.GetString("SelectAllCcString", resourceCulture);
            }
        }
        
        public static string SelectAllString {
            get {
                return Strings.ResourceManager.GetString("SelectAllString", resourceCulture);
            }
        }
        
        public static string SelectApplicationTypeString {
            get {
                return Strings.ResourceManager.GetString("SelectApplicationTypeString", resourceCulture);
            }
        }
        
        public static string SelectDatabaseString {
            get {
                return Strings.ResourceManager.GetString("SelectDatabaseString", resourceCulture);
            }
        }
        
        public static string SelectedDatabaseString {
            get {
                return Strings.ResourceManager.GetString("SelectedDatabaseString", resourceCulture);
            }
        }
        
        public static string SelectedLanguageString {
            get {
                return Strings.ResourceManager.GetString("SelectedLanguageString", resourceCulture);
            }
        }
        
        public static string SelectedOnlyString {
            get {
                return Strings.ResourceManager.GetString("SelectedOnlyString", resourceCulture);
            }
        }
        
        public static string SelectedPatientDoesNotMatchExamString {
            get {
                return Strings.ResourceManager.GetString("SelectedPatientDoesNotMatchExamString", resourceCulture);
            }
        }
        
        public static string SelectedSetupString {
            get {
                return Strings.ResourceManager.GetString("SelectedSetupString", resourceCulture);
            }
        }
        
        public static string SelectedSiteString {
            get {
                return Strings.ResourceManager.GetString("SelectedSiteString", resourceCulture);
            }
        }
        
        public static string SelectedString {
            get {
                return Strings.ResourceManager.GetString("SelectedString", resourceCulture);
            }
        }
        
        public static string SelectFENVEZAFileToRecordFromString {
            get {
                return Strings.ResourceManager.GetString("SelectFENVEZAFileToRecordFromString", resourceCulture);
            }
        }
        
        public static string SelectExamTypeString {
            get {
                return Strings.ResourceManager.GetString("SelectExamTypeString", resourceCulture);
            }
        }
        
        public static string SelectFileImportString {
            get {
                return Strings.ResourceManager.GetString("SelectFileImportString", resourceCulture);
            }
        }
        
        public static string SelectFileUploadString {
            get {
                return Strings.ResourceManager.GetString("SelectFileUploadString", resourceCulture);
            }
        }
        
        public static string SelectJSNAmplifierString {
            get {
                return Strings.ResourceManager.GetString("SelectJSNAmplifierString", resourceCulture);
            }
        }
        
        public static string SelectMultipleVisitsString {
            get {
                return Strings.ResourceManager.GetString("SelectMultipleVisitsString", resourceCulture);
            }
        }
        
        public static string SelectNoneString {
            get {
                return Strings.ResourceManager.GetString("SelectNoneString", resourceCulture);
            }
        }
        
        public static string SelectNotchFilterFrequencyString {
            get {
                return Strings.ResourceManager.GetString("SelectNotchFilterFrequencyString", resourceCulture);
            }
        }
        
        public static string SelectOnlineTransferBehaviorString {
            get {
                return Strings.ResourceManager.GetString("SelectOnlineTransferBehaviorString", resourceCulture);
            }
        }
        
        public static string SelectOverviewsToEnableString {
            get {
                return Strings.ResourceManager.GetString("SelectOverviewsToEnableString", resourceCulture);
            }
        }
        
        public static string SelectPanelLayoutString {
            get {
                return Strings.ResourceManager.GetString("SelectPanelLayoutString", resourceCulture);
            }
        }
        
        public static string SelectPatientString {
            get {
                return Strings.ResourceManager.GetString("SelectPatientString", resourceCulture);
            }
        }
        
        public static string SelectPerspectivesLocalString {
            get {
                return Strings.ResourceManager.GetString("SelectPerspectivesLocalString", resourceCulture);
            }
        }
        
        public static string SelectPerspectivesServerString {
            get {
                return Strings.ResourceManager.GetString("SelectPerspectivesServerString", resourceCulture);
            }
        }
        
        public static string SelectReaderString {
            get {
                return Strings.ResourceManager.GetString("SelectReaderString", resourceCulture);
            }
        }
        
        public static string SelectReportTypeString {
            get {
                return Strings.ResourceManager.GetString("SelectReportTypeString", resourceCulture);
            }
        }
        
        public static string SelectStandaloneOrConfigureMainServerString {
            get {
                return Strings.ResourceManager.GetString("SelectStandaloneOrConfigureMainServerString", resourceCulture);
            }
        }
        
        public static string SelectUploadToSiteString {
            get {
                return Strings.ResourceManager.GetString("SelectUploadToSiteString", resourceCulture);
            }
        }
        
        public static string SelectWorkflowStateString {
            get {
                return Strings.ResourceManager.GetString("SelectWorkflowStateString", resourceCulture);
            }
        }
        
        public static string SelfContainedExportExamDataString {
            get {
                return Strings.ResourceManager.GetString("SelfContainedExportExamDataString", resourceCulture);
            }
        }
        
        public static string SelfContainedExportPasswordString {
            get {
                return Strings.ResourceManager.GetString("SelfContainedExportPasswordString", resourceCulture);
            }
        }
        
        public static string SelfContainedExportString {
            get {
                return Strings.ResourceManager.GetString("SelfContainedExportString", resourceCulture);
            }
        }
        
        public static string SendEmailSuccess {
            get {
                return Strings.ResourceManager.GetString("SendEmailSuccess", resourceCulture);
            }
        }
        
        public static string SendMailError {
            get {
                return Strings.ResourceManager.GetString("SendMailError", resourceCulture);
            }
        }
        
        public static string SendString {
            get {
                return Strings.ResourceManager.GetString("SendString", resourceCulture);
            }
        }
        
        public static string SensitivityString {
            get {
                return Strings.ResourceManager.GetString("SensitivityString", resourceCulture);
            }
        }
        
        public static string SensorListString {
            get {
                return Strings.ResourceManager.GetString("SensorListString", resourceCulture);
            }
        }
        
        public static string SensorTypesDifferString {
            get {
                return Strings.ResourceManager.GetString("SensorTypesDifferString", resourceCulture);
            }
        }
        
        public static string ServerAddressString {
            get {
                return Strings.ResourceManager.GetString("ServerAddressString", resourceCulture);
            }
        }
        
        public static string ServerConfigErrorString {
            get {
                return Strings.ResourceManager.GetString("ServerConfigErrorString", resourceCulture);
            }
        }
        
        public static string ServerConfigString {
            get {
                return Strings.ResourceManager.GetString("ServerConfigString", resourceCulture);
            }
        }
        
        public static string ServerConfigurationString {
            get {
                return Strings.ResourceManager.GetString("ServerConfigurationString", resourceCulture);
            }
        }
        
        public static string ServerConfigWizardWindowTitleString {
            get {
                return Strings.ResourceManager.GetString("ServerConfigWizardWindowTitleString", resourceCulture);
            }
        }
        
        public static string ServerDomainAccessUrlString {
            get {
                return Strings.ResourceManager.GetString("ServerDomainAccessUrlString", resourceCulture);
            }
        }
        
        public static string ServerEndpointConfigurationString {
            get {
                return Strings.ResourceManager.GetString("ServerEndpointConfigurationString", resourceCulture);
            }
        }
        
        public static string ServerNameMissingError {
            get {
                return Strings.ResourceManager.GetString("ServerNameMissingError", resourceCulture);
            }
        }
        
        public static string ServerNotFoundError {
            get {
                return Strings.ResourceManager.GetString("ServerNotFoundError", resourceCulture);
            }
        }
        
        public static string ServerOutsideAccessUrlString {
            get {
                return Strings.ResourceManager.GetString("ServerOutsideAccessUrlString", resourceCulture);
            }
        }
        
        public static string ServerRequiresSslString {
            get {
                return Strings.ResourceManager.GetString("ServerRequiresSslString", resourceCulture);
            }
        }
        
        public static string ServerSerialNumberString {
            get {
                return Strings.ResourceManager.GetString("ServerSerialNumberString", resourceCulture);
            }
        }
        
        public static string ServerUDIString {
            get {
                return Strings.ResourceManager.GetString("ServerUDIString", resourceCulture);
            }
        }
        
        public static string ServerUploadModeString {
            get {
                return Strings.ResourceManager.GetString("ServerUploadModeString", resourceCulture);
            }
        }
        
        public static string ServerVersionString {
            get {
                return Strings.ResourceManager.GetString("ServerVersionString", resourceCulture);
            }
        }
        
        public static string ServicePortNumberString {
            get {
                return Strings.ResourceManager.GetString("ServicePortNumberString", resourceCulture);
            }
        }
        
        public static string ServicesPortString {
            get {
                return Strings.ResourceManager.GetString("ServicesPortString", resourceCulture);
            }
        }
        
        public static string SetCameraTimeToolTipString {
            get {
                return Strings.ResourceManager.GetString("SetCameraTimeToolTipString", resourceCulture);
            }
        }
        
        public static string SetCameraTimeWarningString {
            get {
                return Strings.ResourceManager.GetString("SetCameraTimeWarningString", resourceCulture);
            }
        }
        
        public static string SetExamsWorkflowStateToUploadedOnRecordedExamsString {
            get {
                return Strings.ResourceManager.GetString("SetExamsWorkflowStateToUploadedOnRecordedExamsString", resourceCulture);
            }
        }
        
        public static string SetPasswordString {
            get {
                return Strings.ResourceManager.GetString("SetPasswordString", resourceCulture);
            }
        }
        
        public static string SetTimeString {
            get {
                return Strings.ResourceManager.GetString("SetTimeString", resourceCulture);
            }
        }
        
        public static string SettingsHeader {
            get {
                return Strings.ResourceManager.GetString("SettingsHeader", resourceCulture);
            }
        }
        
        public static string SettingsSavedSuccessfullyString {
            get {
                return Strings.ResourceManager.GetString("SettingsSavedSuccessfullyString", resourceCulture);
            }
        }
        
        public static string SettingsSavedWithErrorsString {
            get {
                return Strings.ResourceManager.GetString("SettingsSavedWithErrorsString", resourceCulture);
            }
        }
        
        public static string SettingsString {
            get {
                return Strings.ResourceManager.GetString("SettingsString", resourceCulture);
            }
        }
        
        public static string SetupString {
            get {
                return Strings.ResourceManager.GetString("SetupString", resourceCulture);
            }
        }
        
        public static string ShareString {
            get {
                return Strings.ResourceManager.GetString("ShareString", resourceCulture);
            }
        }
        
        public static string ShortForHoursString {
            get {
                return Strings.ResourceManager.GetString("ShortForHoursString", resourceCulture);
            }
        }
        
        public static string ShowAllButtonTooltipString {
            get {
                return Strings.ResourceManager.GetString("ShowAllButtonTooltipString", resourceCulture);
            }
        }
        
        public static string ShowAllString {
            get {
                return Strings.ResourceManager.GetString("ShowAllString", resourceCulture);
            }
        }
        
        public static string ShowingItemsString {
            get {
                return Strings.ResourceManager.GetString("ShowingItemsString", resourceCulture);
            }
        }
        
        public static string ShowMajorGridlinesString {
            get {
                return Strings.ResourceManager.GetString("ShowMajorGridlinesString", resourceCulture);
            }
        }
        
        public static string ShowMinorGridlinesString {
            get {
                return Strings.ResourceManager.GetString("ShowMinorGridlinesString", resourceCulture);
            }
        }
        
        public static string ShowOnlySelectedButtonTooltipString {
            get {
                return Strings.ResourceManager.GetString("ShowOnlySelectedButtonTooltipString", resourceCulture);
            }
        }
        
        public static string ShowString {
            get {
                return Strings.ResourceManager.GetString("ShowString", resourceCulture);
            }
        }
        
        public static string ShowUnitsString {
            get {
                return Strings.ResourceManager.GetString("ShowUnitsString", resourceCulture);
            }
        }
        
        public static string ShowUsageFromString {
            get {
                return Strings.ResourceManager.GetString("ShowUsageFromString", resourceCulture);
            }
        }
        
        public static string ShuttingDownString {
            get {
                return Strings.ResourceManager.GetString("ShuttingDownString", resourceCulture);
            }
        }
        
        public static string SiteAdminString {
            get {
                return Strings.ResourceManager.GetString("SiteAdminString", resourceCulture);
            }
        }
        
        public static string SiteIdNotSuppliedForServerSideString {
            get {
                return Strings.ResourceManager.GetString("SiteIdNotSuppliedForServerSideString", resourceCulture);
            }
        }
        
        public static string SiteIdSuppliedForAcquireSideString {
            get {
                return Strings.ResourceManager.GetString("SiteIdSuppliedForAcquireSideString", resourceCulture);
            }
        }
        
        public static string SiteNameString {
            get {
                return Strings.ResourceManager.GetString("SiteNameString", resourceCulture);
            }
        }
        
        public static string SiteString {
            get {
                return Strings.ResourceManager.GetString("SiteString", resourceCulture);
            }
        }
        
        public static string SizeString {
            get {
                return Strings.ResourceManager.GetString("SizeString", resourceCulture);
            }
        }
        
        public static string SkipToFirstString {
            get {
                return Strings.ResourceManager.GetString("SkipToFirstString", resourceCulture);
            }
        }
        
        public static string SkipToLastString {
            get {
                return Strings.ResourceManager.GetString("SkipToLastString", resourceCulture);
            }
        }
        
        public static string SlowerPaperSpeedString {
            get {
                return Strings.ResourceManager.GetString("SlowerPaperSpeedString", resourceCulture);
            }
        }
        
        public static string SocialSecurityNumberString {
            get {
                return Strings.ResourceManager.GetString("SocialSecurityNumberString", resourceCulture);
            }
        }
        
        public static string SoftwareActivationString {
            get {
                return Strings.ResourceManager.GetString("SoftwareActivationString", resourceCulture);
            }
        }
        
        public static string SoftwareAlreadyActivatedString {
            get {
                return Strings.ResourceManager.GetString("SoftwareAlreadyActivatedString", resourceCulture);
            }
        }
        
        public static string SoftwareConfigurationString {
            get {
                return Strings.ResourceManager.GetString("SoftwareConfigurationString", resourceCulture);
            }
        }
        
        public static string SourcesString {
            get {
                return Strings.ResourceManager.GetString("SourcesString", resourceCulture);
            }
        }
        
        public static string SpecialString {
            get {
                return Strings.ResourceManager.GetString("SpecialString", resourceCulture);
            }
        }
        
        public static string SpectralEdgeString {
            get {
                return Strings.ResourceManager.GetString("SpectralEdgeString", resourceCulture);
            }
        }
        
        public static string SpectrumDurationError {
            get {
                return Strings.ResourceManager.GetString("SpectrumDurationError", resourceCulture);
            }
        }
        
        public static string SpectrumString {
            get {
                return Strings.ResourceManager.GetString("SpectrumString", resourceCulture);
            }
        }
        
        public static string SpikeAndSeizureString {
            get {
                return Strings.ResourceManager.GetString("SpikeAndSeizureString", resourceCulture);
            }
        }
        
        public static string SpikesConfidenceThresholdString {
            get {
                return Strings.ResourceManager.GetString("SpikesConfidenceThresholdString", resourceCulture);
            }
        }
        
        public static string SqlServerConfigPageTitleString {
            get {
                return Strings.ResourceManager.GetString("SqlServerConfigPageTitleString", resourceCulture);
            }
        }
        
        public static string SqlServerString {
            get {
                return Strings.ResourceManager.GetString("SqlServerString", resourceCulture);
            }
        }
        
        public static string StandaloneString {
            get {
                return Strings.ResourceManager.GetString("StandaloneString", resourceCulture);
            }
        }
        
        public static string StartingBSNServiceString {
            get {
                return Strings.ResourceManager.GetString("StartingBSNServiceString", resourceCulture);
            }
        }
        
        public static string StartingPatientServiceRebrandedString {
            get {
                return Strings.ResourceManager.GetString("StartingPatientServiceRebrandedString", resourceCulture);
            }
        }
        
        public static string StartingPatientServiceString {
            get {
                return Strings.ResourceManager.GetString("StartingPatientServiceString", resourceCulture);
            }
        }
        
        public static string StartingReaderServiceRebrandedString {
            get {
                return Strings.ResourceManager.GetString("StartingReaderServiceRebrandedString", resourceCulture);
            }
        }
        
        public static string StartingReaderServiceString {
            get {
                return Strings.ResourceManager.GetString("StartingReaderServiceString", resourceCulture);
            }
        }
        
        public static string StartingServerAdminString {
            get {
                return Strings.ResourceManager.GetString("StartingServerAdminString", resourceCulture);
            }
        }
        
        public static string StartingTaskServiceRebrandedString {
            get {
                return Strings.ResourceManager.GetString("StartingTaskServiceRebrandedString", resourceCulture);
            }
        }
        
        public static string StartingTaskServiceString {
            get {
                return Strings.ResourceManager.GetString("StartingTaskServiceString", resourceCulture);
            }
        }
        
        public static string StartRecorderString {
            get {
                return Strings.ResourceManager.GetString("StartRecorderString", resourceCulture);
            }
        }
        
        public static string StartRecordingFromFileString {
            get {
                return Strings.ResourceManager.GetString("StartRecordingFromFileString", resourceCulture);
            }
        }
        
        public static string StartRecordingString {
            get {
                return Strings.ResourceManager.GetString("StartRecordingString", resourceCulture);
            }
        }
        
        public static string StartServerAdminString {
            get {
                return Strings.ResourceManager.GetString("StartServerAdminString", resourceCulture);
            }
        }
        
        public static string StartServicesPageTitleString {
            get {
                return Strings.ResourceManager.GetString("StartServicesPageTitleString", resourceCulture);
            }
        }
        
        public static string StartServicesString {
            get {
                return Strings.ResourceManager.GetString("StartServicesString", resourceCulture);
            }
        }
    }
}
