namespace ralvaTra.Localization {
    public partial class Strings {
        
        public static string GenAmpSetupViewReferentialFENVEZAInputsString {
            get {
                return ResourceManager.GetString("GenAmpSetupViewReferentialFENVEZAInputsString", resourceCulture);
            }
        }
        
        public static string GenAmpSetupViewSamplingRateString {
            get {
                return ResourceManager.GetString("GenAmpSetupViewSamplingRateString", resourceCulture);
            }
        }
        
        public static string GenderString {
            get {
                return ResourceManager.GetString("GenderString", resourceCulture);
            }
        }
        
        public static string GenerateAverageReferenceToolTip {
            get {
                return ResourceManager.GetString("GenerateAverageReferenceToolTip", resourceCulture);
            }
        }
        
        public static string GenerateString {
            get {
                return ResourceManager.GetString("GenerateString", resourceCulture);
            }
        }
        
        public static string GestationAgeString {
            get {
                return ResourceManager.GetString("GestationAgeString", resourceCulture);
            }
        }
        
        public static string GestationAgeUnitsString {
            get {
                return ResourceManager.GetString("GestationAgeUnitsString", resourceCulture);
            }
        }
        
        public static string GoToEndString {
            get {
                return ResourceManager.GetString("GoToEndString", resourceCulture);
            }
        }
        
        public static string GrantUserGroupPermissionString {
            get {
                return ResourceManager.GetString("GrantUserGroupPermissionString", resourceCulture);
            }
        }
        
        public static string GraticuleMaxString {
            get {
                return ResourceManager.GetString("GraticuleMaxString", resourceCulture);
            }
        }
        
        public static string GraticuleMinString {
            get {
                return ResourceManager.GetString("GraticuleMinString", resourceCulture);
            }
        }
        
        public static string HalfwaveDecompositionWindowString {
            get {
                return ResourceManager.GetString("HalfwaveDecompositionWindowString", resourceCulture);
            }
        }
        
        public static string HandDominanceString {
            get {
                return ResourceManager.GetString("HandDominanceString", resourceCulture);
            }
        }
        
        public static string HasVideoString {
            get {
                return ResourceManager.GetString("HasVideoString", resourceCulture);
            }
        }
        
        public static string HeightString {
            get {
                return ResourceManager.GetString("HeightString", resourceCulture);
            }
        }
        
        public static string HeightUnitString {
            get {
                return ResourceManager.GetString("HeightUnitString", resourceCulture);
            }
        }
        
        public static string HelpDeskContactInformationString {
            get {
                return ResourceManager.GetString("HelpDeskContactInformationString", resourceCulture);
            }
        }
        
        public static string HelpString {
            get {
                return ResourceManager.GetString("HelpString", resourceCulture);
            }
        }
        
        public static string HideSelectedButtonTooltipString {
            get {
                return ResourceManager.GetString("HideSelectedButtonTooltipString", resourceCulture);
            }
        }
        
        public static string HideSelectedString {
            get {
                return ResourceManager.GetString("HideSelectedString", resourceCulture);
            }
        }
        
        public static string HideString {
            get {
                return ResourceManager.GetString("HideString", resourceCulture);
            }
        }
        
        public static string HighCutString {
            get {
                return ResourceManager.GetString("HighCutString", resourceCulture);
            }
        }
        
        public static string HighImpedanceEventThresholdString {
            get {
                return ResourceManager.GetString("HighImpedanceEventThresholdString", resourceCulture);
            }
        }
        
        public static string HighPassFilterString {
            get {
                return ResourceManager.GetString("HighPassFilterString", resourceCulture);
            }
        }
        
        public static string HighPrintRes {
            get {
                return ResourceManager.GetString("HighPrintRes", resourceCulture);
            }
        }
        
        public static string HighString {
            get {
                return ResourceManager.GetString("HighString", resourceCulture);
            }
        }
        
        public static string HisConnectionString {
            get {
                return ResourceManager.GetString("HisConnectionString", resourceCulture);
            }
        }
        
        public static string HisDbNameString {
            get {
                return ResourceManager.GetString("HisDbNameString", resourceCulture);
            }
        }
        
        public static string HistoryString {
            get {
                return ResourceManager.GetString("HistoryString", resourceCulture);
            }
        }
        
        public static string HostString {
            get {
                return ResourceManager.GetString("HostString", resourceCulture);
            }
        }
        
        public static string HoursPartString {
            get {
                return ResourceManager.GetString("HoursPartString", resourceCulture);
            }
        }
        
        public static string HoursSinceLastMealString {
            get {
                return ResourceManager.GetString("HoursSinceLastMealString", resourceCulture);
            }
        }
        
        public static string HoursString {
            get {
                return ResourceManager.GetString("HoursString", resourceCulture);
            }
        }
        
        public static string HVString {
            get {
                return ResourceManager.GetString("HVString", resourceCulture);
            }
        }
        
        public static string HzString {
            get {
                return ResourceManager.GetString("HzString", resourceCulture);
            }
        }
        
        public static string IdentityAcquisitionString {
            get {
                return ResourceManager.GetString("IdentityAcquisitionString", resourceCulture);
            }
        }
        
        public static string IdentityAnalysisString {
            get {
                return ResourceManager.GetString("IdentityAnalysisString", resourceCulture);
            }
        }
        
        public static string IdentityMedicalString {
            get {
                return ResourceManager.GetString("IdentityMedicalString", resourceCulture);
            }
        }
        
        public static string IdleTimeParameterError {
            get {
                return ResourceManager.GetString("IdleTimeParameterError", resourceCulture);
            }
        }
        
        public static string IdString {
            get {
                return ResourceManager.GetString("IdString", resourceCulture);
            }
        }
        
        public static string IfTheProblemPersistsContactYourDistributorString {
            get {
                return ResourceManager.GetString("IfTheProblemPersistsContactYourDistributorString", resourceCulture);
            }
        }
        
        public static string IISNotInstalledString {
            get {
                return ResourceManager.GetString("IISNotInstalledString", resourceCulture);
            }
        }
        
        public static string ImagesString {
            get {
                return ResourceManager.GetString("ImagesString", resourceCulture);
            }
        }
        
        public static string ImpedanceCheckedString {
            get {
                return ResourceManager.GetString("ImpedanceCheckedString", resourceCulture);
            }
        }
        
        public static string ImpedanceOKString {
            get {
                return ResourceManager.GetString("ImpedanceOKString", resourceCulture);
            }
        }
        
        public static string ImpedanceString {
            get {
                return ResourceManager.GetString("ImpedanceString", resourceCulture);
            }
        }
        
        public static string ImpedanceThresholdString {
            get {
                return ResourceManager.GetString("ImpedanceThresholdString", resourceCulture);
            }
        }
        
        public static string ImpedanceUnitString {
            get {
                return ResourceManager.GetString("ImpedanceUnitString", resourceCulture);
            }
        }
        
        public static string ImportCostString {
            get {
                return ResourceManager.GetString("ImportCostString", resourceCulture);
            }
        }
        
        public static string ImportedString {
            get {
                return ResourceManager.GetString("ImportedString", resourceCulture);
            }
        }
        
        public static string ImportFENVEZADataToTheSelectedExamString {
            get {
                return ResourceManager.GetString("ImportFENVEZADataToTheSelectedExamString", resourceCulture);
            }
        }
        
        public static string ImportError {
            get {
                return ResourceManager.GetString("ImportError", resourceCulture);
            }
        }
        
        public static string ImportExamString {
            get {
                return ResourceManager.GetString("ImportExamString", resourceCulture);
            }
        }
        
        public static string ImportHeader {
            get {
                return ResourceManager.GetString("ImportHeader", resourceCulture);
            }
        }
        
        public static string ImportPrunedDataCaptionString {
            get {
                return ResourceManager.GetString("ImportPrunedDataCaptionString", resourceCulture);
            }
        }
        
        public static string ImportPrunedDataQuestionString {
            get {
                return ResourceManager.GetString("ImportPrunedDataQuestionString", resourceCulture);
            }
        }
        
        public static string ImportString {
            get {
                return ResourceManager.GetString("ImportString", resourceCulture);
            }
        }
        
        public static string ImportUrlString {
            get {
                return ResourceManager.GetString("ImportUrlString", resourceCulture);
            }
        }
        
        public static string InactivityLogoutString {
            get {
                return ResourceManager.GetString("InactivityLogoutString", resourceCulture);
            }
        }
        
        public static string IncludeArchivedString {
            get {
                return ResourceManager.GetString("IncludeArchivedString", resourceCulture);
            }
        }
        
        public static string IncludeAttachmentsString {
            get {
                return ResourceManager.GetString("IncludeAttachmentsString", resourceCulture);
            }
        }
        
        public static string IncludeString {
            get {
                return ResourceManager.GetString("IncludeString", resourceCulture);
            }
        }
        
        public static string IncludeVideoString {
            get {
                return ResourceManager.GetString("IncludeVideoString", resourceCulture);
            }
        }
        
        public static string IncompatibleClientVersionString {
            get {
                return ResourceManager.GetString("IncompatibleClientVersionString", resourceCulture);
            }
        }
        
        public static string IncompatibleServerVersionString {
            get {
                return ResourceManager.GetString("IncompatibleServerVersionString", resourceCulture);
            }
        }
        
        public static string IncorrectPasswordLoginAttemptString {
            get {
                return ResourceManager.GetString("IncorrectPasswordLoginAttemptString", resourceCulture);
            }
        }
        
        public static string IncreaseFontSizeString {
            get {
                return ResourceManager.GetString("IncreaseFontSizeString", resourceCulture);
            }
        }
        
        public static string IncreaseSensitivityString {
            get {
                return ResourceManager.GetString("IncreaseSensitivityString", resourceCulture);
            }
        }
        
        public static string InitializingOnlineUploadString {
            get {
                return ResourceManager.GetString("InitializingOnlineUploadString", resourceCulture);
            }
        }
        
        public static string InitializingString {
            get {
                return ResourceManager.GetString("InitializingString", resourceCulture);
            }
        }
        
        public static string InitiatedString {
            get {
                return ResourceManager.GetString("InitiatedString", resourceCulture);
            }
        }
        
        public static string InitiatedWorkflowTooltipString {
            get {
                return ResourceManager.GetString("InitiatedWorkflowTooltipString", resourceCulture);
            }
        }
        
        public static string InitiateString {
            get {
                return ResourceManager.GetString("InitiateString", resourceCulture);
            }
        }
        
        public static string InsertImageString {
            get {
                return ResourceManager.GetString("InsertImageString", resourceCulture);
            }
        }
        
        public static string InsertReportFieldString {
            get {
                return ResourceManager.GetString("InsertReportFieldString", resourceCulture);
            }
        }
        
        public static string InsertString {
            get {
                return ResourceManager.GetString("InsertString", resourceCulture);
            }
        }
        
        public static string InsertTableString {
            get {
                return ResourceManager.GetString("InsertTableString", resourceCulture);
            }
        }
        
        public static string InstalledCertificateInformationString {
            get {
                return ResourceManager.GetString("InstalledCertificateInformationString", resourceCulture);
            }
        }
        
        public static string InstructionsForUseString {
            get {
                return ResourceManager.GetString("InstructionsForUseString", resourceCulture);
            }
        }
        
        public static string InsufficientLicenseCapacityCaptionString {
            get {
                return ResourceManager.GetString("InsufficientLicenseCapacityCaptionString", resourceCulture);
            }
        }
        
        public static string InsufficientLicenseCapacityMessageString {
            get {
                return ResourceManager.GetString("InsufficientLicenseCapacityMessageString", resourceCulture);
            }
        }
        
        public static string InsufficientPrivilegesString {
            get {
                return ResourceManager.GetString("InsufficientPrivilegesString", resourceCulture);
            }
        }
        
        public static string InsufficientSpaceToCompressCaptionString {
            get {
                return ResourceManager.GetString("InsufficientSpaceToCompressCaptionString", resourceCulture);
            }
        }
        
        public static string InsufficientSpaceToCompressQuestionString {
            get {
                return ResourceManager.GetString("InsufficientSpaceToCompressQuestionString", resourceCulture);
            }
        }
        
        public static string InterferenceString {
            get {
                return ResourceManager.GetString("InterferenceString", resourceCulture);
            }
        }
        
        public static string InternationalContactInformationString {
            get {
                return ResourceManager.GetString("InternationalContactInformationString", resourceCulture);
            }
        }
        
        public static string InternetServiceLocationString {
            get {
                return ResourceManager.GetString("InternetServiceLocationString", resourceCulture);
            }
        }
        
        public static string InternetSetupFilesLocationString {
            get {
                return ResourceManager.GetString("InternetSetupFilesLocationString", resourceCulture);
            }
        }
        
        public static string IntranetSetupFilesLocationString {
            get {
                return ResourceManager.GetString("IntranetSetupFilesLocationString", resourceCulture);
            }
        }
        
        public static string InvalidAmplifierSetupString {
            get {
                return ResourceManager.GetString("InvalidAmplifierSetupString", resourceCulture);
            }
        }
        
        public static string InvalidBedComputerNameString {
            get {
                return ResourceManager.GetString("InvalidBedComputerNameString", resourceCulture);
            }
        }
        
        public static string InvalidBedNameNotUniqueString {
            get {
                return ResourceManager.GetString("InvalidBedNameNotUniqueString", resourceCulture);
            }
        }
        
        public static string InvalidBedNameString {
            get {
                return ResourceManager.GetString("InvalidBedNameString", resourceCulture);
            }
        }
        
        public static string InvalidCertificateNameEmptyString {
            get {
                return ResourceManager.GetString("InvalidCertificateNameEmptyString", resourceCulture);
            }
        }
        
        public static string InvalidConnectionFileErrorString {
            get {
                return ResourceManager.GetString("InvalidConnectionFileErrorString", resourceCulture);
            }
        }
        
        public static string InvalidConnectionNameEmptyString {
            get {
                return ResourceManager.GetString("InvalidConnectionNameEmptyString", resourceCulture);
            }
        }
        
        public static string InvalidConnectionNameNotUniqueString {
            get {
                return ResourceManager.GetString("InvalidConnectionNameNotUniqueString", resourceCulture);
            }
        }
        
        public static string InvalidDurationString {
            get {
                return ResourceManager.GetString("InvalidDurationString", resourceCulture);
            }
        }
        
        public static string InvalidEmailString {
            get {
                return ResourceManager.GetString("InvalidEmailString", resourceCulture);
            }
        }
        
        public static string InvalidExamAnesthesiologistString {
            get {
                return ResourceManager.GetString("InvalidExamAnesthesiologistString", resourceCulture);
            }
        }
        
        public static string InvalidExamClinicalReasonString {
            get {
                return ResourceManager.GetString("InvalidExamClinicalReasonString", resourceCulture);
            }
        }
        
        public static string InvalidExamHoursSinceLastMealString {
            get {
                return ResourceManager.GetString("InvalidExamHoursSinceLastMealString", resourceCulture);
            }
        }
        
        public static string InvalidExamIdString {
            get {
                return ResourceManager.GetString("InvalidExamIdString", resourceCulture);
            }
        }
        
        public static string InvalidExamNotesString {
            get {
                return ResourceManager.GetString("InvalidExamNotesString", resourceCulture);
            }
        }
        
        public static string InvalidExamPatientStateString {
            get {
                return ResourceManager.GetString("InvalidExamPatientStateString", resourceCulture);
            }
        }
        
        public static string InvalidExamReferredByString {
            get {
                return ResourceManager.GetString("InvalidExamReferredByString", resourceCulture);
            }
        }
        
        public static string InvalidExamSurgeonString {
            get {
                return ResourceManager.GetString("InvalidExamSurgeonString", resourceCulture);
            }
        }
        
        public static string InvalidExamTypeNameNotUniqueString {
            get {
                return ResourceManager.GetString("InvalidExamTypeNameNotUniqueString", resourceCulture);
            }
        }
        
        public static string InvalidExamTypeNameString {
            get {
                return ResourceManager.GetString("InvalidExamTypeNameString", resourceCulture);
            }
        }
        
        public static string InvalidHostNameEmptyString {
            get {
                return ResourceManager.GetString("InvalidHostNameEmptyString", resourceCulture);
            }
        }
        
        public static string InvalidLabelNameHeaderString {
            get {
                return ResourceManager.GetString("InvalidLabelNameHeaderString", resourceCulture);
            }
        }
        
        public static string InvalidLabelNameString {
            get {
                return ResourceManager.GetString("InvalidLabelNameString", resourceCulture);
            }
        }
        
        public static string InvalidModalityConfigurationRegistryKeyNotFoundString {
            get {
                return ResourceManager.GetString("InvalidModalityConfigurationRegistryKeyNotFoundString", resourceCulture);
            }
        }
        
        public static string InvalidModuleConnectedString {
            get {
                return ResourceManager.GetString("InvalidModuleConnectedString", resourceCulture);
            }
        }
        
        public static string InvalidPasswordString {
            get {
                return ResourceManager.GetString("InvalidPasswordString", resourceCulture);
            }
        }
        
        public static string InvalidPatientCityString {
            get {
                return ResourceManager.GetString("InvalidPatientCityString", resourceCulture);
            }
        }
        
        public static string InvalidPatientDOBTooLargeString {
            get {
                return ResourceManager.GetString("InvalidPatientDOBTooLargeString", resourceCulture);
            }
        }
        
        public static string InvalidPatientDOBTooSmallString {
            get {
                return ResourceManager.GetString("InvalidPatientDOBTooSmallString", resourceCulture);
            }
        }
        
        public static string InvalidPatientEmailString {
            get {
                return ResourceManager.GetString("InvalidPatientEmailString", resourceCulture);
            }
        }
        
        public static string InvalidPatientFirstNameString {
            get {
                return ResourceManager.GetString("InvalidPatientFirstNameString", resourceCulture);
            }
        }
        
        public static string InvalidPatientHeightTooLargeString {
            get {
                return ResourceManager.GetString("InvalidPatientHeightTooLargeString", resourceCulture);
            }
        }
        
        public static string InvalidPatientHeightTooSmallString {
            get {
                return ResourceManager.GetString("InvalidPatientHeightTooSmallString", resourceCulture);
            }
        }
        
        public static string InvalidPatientIdNotUniqueString {
            get {
                return ResourceManager.GetString("InvalidPatientIdNotUniqueString", resourceCulture);
            }
        }
        
        public static string InvalidPatientIdString {
            get {
                return ResourceManager.GetString("InvalidPatientIdString", resourceCulture);
            }
        }
        
        public static string InvalidPatientLastNameString {
            get {
                return ResourceManager.GetString("InvalidPatientLastNameString", resourceCulture);
            }
        }
        
        public static string InvalidPatientMiddleNameString {
            get {
                return ResourceManager.GetString("InvalidPatientMiddleNameString", resourceCulture);
            }
        }
        
        public static string InvalidPatientMobilePhoneString {
            get {
                return ResourceManager.GetString("InvalidPatientMobilePhoneString", resourceCulture);
            }
        }
        
        public static string InvalidPatientNotesString {
            get {
                return ResourceManager.GetString("InvalidPatientNotesString", resourceCulture);
            }
        }
        
        public static string InvalidPatientSalutationString {
            get {
                return ResourceManager.GetString("InvalidPatientSalutationString", resourceCulture);
            }
        }
        
        public static string InvalidPatientSSNString {
            get {
                return ResourceManager.GetString("InvalidPatientSSNString", resourceCulture);
            }
        }
        
        public static string InvalidPatientStreetAddressString {
            get {
                return ResourceManager.GetString("InvalidPatientStreetAddressString", resourceCulture);
            }
        }
        
        public static string InvalidPatientTelephoneString {
            get {
                return ResourceManager.GetString("InvalidPatientTelephoneString", resourceCulture);
            }
        }
        
        public static string InvalidPatientWeightTooLargeString {
            get {
                return ResourceManager.GetString("InvalidPatientWeightTooLargeString", resourceCulture);
            }
        }
        
        public static string InvalidPatientWeightTooSmallString {
            get {
                return ResourceManager.GetString("InvalidPatientWeightTooSmallString", resourceCulture);
            }
        }
        
        public static string InvalidPatientZipString {
            get {
                return ResourceManager.GetString("InvalidPatientZipString", resourceCulture);
            }
        }
        
        public static string InvalidRoleNameNotUniqueString {
            get {
                return ResourceManager.GetString("InvalidRoleNameNotUniqueString", resourceCulture);
            }
        }
        
        public static string InvalidRoleNameString {
            get {
                return ResourceManager.GetString("InvalidRoleNameString", resourceCulture);
            }
        }
        
        public static string InvalidStatX24ModuleConnected {
            get {
                return ResourceManager.GetString("InvalidStatX24ModuleConnected", resourceCulture);
            }
        }
        
        public static string InvalidSyncServerString {
            get {
                return ResourceManager.GetString("InvalidSyncServerString", resourceCulture);
            }
        }
        
        public static string InvalidURLError {
            get {
                return ResourceManager.GetString("InvalidURLError", resourceCulture);
            }
        }
        
        public static string InvalidUserEmailTooLongString {
            get {
                return ResourceManager.GetString("InvalidUserEmailTooLongString", resourceCulture);
            }
        }
        
        public static string InvalidUserGroupNameNotUniqueString {
            get {
                return ResourceManager.GetString("InvalidUserGroupNameNotUniqueString", resourceCulture);
            }
        }
        
        public static string InvalidUserGroupNameString {
            get {
                return ResourceManager.GetString("InvalidUserGroupNameString", resourceCulture);
            }
        }
        
        public static string InvalidUserLoginNameString {
            get {
                return ResourceManager.GetString("InvalidUserLoginNameString", resourceCulture);
            }
        }
        
        public static string InvalidUserMustBeMemberOfGroupsString {
            get {
                return ResourceManager.GetString("InvalidUserMustBeMemberOfGroupsString", resourceCulture);
            }
        }
        
        public static string InvalidUserMustHaveDefaultGroupString {
            get {
                return ResourceManager.GetString("InvalidUserMustHaveDefaultGroupString", resourceCulture);
            }
        }
        
        public static string InvalidUserNameCannotBeChangedString {
            get {
                return ResourceManager.GetString("InvalidUserNameCannotBeChangedString", resourceCulture);
            }
        }
        
        public static string InvalidUserNameNotUniqueString {
            get {
                return ResourceManager.GetString("InvalidUserNameNotUniqueString", resourceCulture);
            }
        }
        
        public static string InvalidUserNameOrPassword {
            get {
                return ResourceManager.GetString("InvalidUserNameOrPassword", resourceCulture);
            }
        }
        
        public static string InvalidUserNameString {
            get {
                return ResourceManager.GetString("InvalidUserNameString", resourceCulture);
            }
        }
        
        public static string InvalidUserRoleMustBeAssignedString {
            get {
                return ResourceManager.GetString("InvalidUserRoleMustBeAssignedString", resourceCulture);
            }
        }
        
        public static string InvalidWorkflowStateNameNotUniqueString {
            get {
                return ResourceManager.GetString("InvalidWorkflowStateNameNotUniqueString", resourceCulture);
            }
        }
        
        public static string IPAddressError {
            get {
                return ResourceManager.GetString("IPAddressError", resourceCulture);
            }
        }
        
        public static string ItalicString {
            get {
                return ResourceManager.GetString("ItalicString", resourceCulture);
            }
        }
        
        public static string ItemsPerPageString {
            get {
                return ResourceManager.GetString("ItemsPerPageString", resourceCulture);
            }
        }
        
        public static string SOLTEZAImpedanceWarning {
            get {
                return ResourceManager.GetString("SOLTEZAImpedanceWarning", resourceCulture);
            }
        }
        
        public static string KeepFENVEZAAndVideoString {
            get {
                return ResourceManager.GetString("KeepFENVEZAAndVideoString", resourceCulture);
            }
        }
        
        public static string KeepFENVEZAOnlyString {
            get {
                return ResourceManager.GetString("KeepFENVEZAOnlyString", resourceCulture);
            }
        }
        
        public static string LabelAzimuthInputErrorString {
            get {
                return ResourceManager.GetString("LabelAzimuthInputErrorString", resourceCulture);
            }
        }
        
        public static string LabelLongitudeInputErrorString {
            get {
                return ResourceManager.GetString("LabelLongitudeInputErrorString", resourceCulture);
            }
        }
        
        public static string LabelNameAlreadyExistsMessage {
            get {
                return ResourceManager.GetString("LabelNameAlreadyExistsMessage", resourceCulture);
            }
        }
        
        public static string LabelNameAlreadyInUseForFENVEZAElectrodeMessage {
            get {
                return ResourceManager.GetString("LabelNameAlreadyInUseForFENVEZAElectrodeMessage", resourceCulture);
            }
        }
        
        public static string LabelNameAlreadyInUseForOtherOrReferenceElectrodeMessage {
            get {
                return ResourceManager.GetString("LabelNameAlreadyInUseForOtherOrReferenceElectrodeMessage", resourceCulture);
            }
        }
        
        public static string LabelNameHasLeadingOrTrailingSpaces {
            get {
                return ResourceManager.GetString("LabelNameHasLeadingOrTrailingSpaces", resourceCulture);
            }
        }
        
        public static string LabelOffsetInputErrorString {
            get {
                return ResourceManager.GetString("LabelOffsetInputErrorString", resourceCulture);
            }
        }
        
        public static string LabelsString {
            get {
                return ResourceManager.GetString("LabelsString", resourceCulture);
            }
        }
        
        public static string LabelSystemIsUsedByPerspectivesString {
            get {
                return ResourceManager.GetString("LabelSystemIsUsedByPerspectivesString", resourceCulture);
            }
        }
        
        public static string LabelSystemString {
            get {
                return ResourceManager.GetString("LabelSystemString", resourceCulture);
            }
        }
        
        public static string LabelUnitsPerMicroVoltInputErrorString {
            get {
                return ResourceManager.GetString("LabelUnitsPerMicroVoltInputErrorString", resourceCulture);
            }
        }
        
        public static string Landscape {
            get {
                return ResourceManager.GetString("Landscape", resourceCulture);
            }
        }
        
        public static string LanguageChangedMessageString {
            get {
                return ResourceManager.GetString("LanguageChangedMessageString", resourceCulture);
            }
        }
        
        public static string LanguageChangedString {
            get {
                return ResourceManager.GetString("LanguageChangedString", resourceCulture);
            }
        }
        
        public static string LANURLExecutableString {
            get {
                return ResourceManager.GetString("LANURLExecutableString", resourceCulture);
            }
        }
        
        public static string LaplaceString {
            get {
                return ResourceManager.GetString("LaplaceString", resourceCulture);
            }
        }
        
        public static string LastNameString {
            get {
                return ResourceManager.GetString("LastNameString", resourceCulture);
            }
        }
        
        public static string LayoutSettingsString {
            get {
                return ResourceManager.GetString("LayoutSettingsString", resourceCulture);
            }
        }
        
        public static string LdapDescriptionsString {
            get {
                return ResourceManager.GetString("LdapDescriptionsString", resourceCulture);
            }
        }
        
        public static string LdapFullNameString {
            get {
                return ResourceManager.GetString("LdapFullNameString", resourceCulture);
            }
        }
        
        public static string LdapUserNameString {
            get {
                return ResourceManager.GetString("LdapUserNameString", resourceCulture);
            }
        }
        
        public static string LeadMovementsString {
            get {
                return ResourceManager.GetString("LeadMovementsString", resourceCulture);
            }
        }
        
        public static string LeftHandedString {
            get {
                return ResourceManager.GetString("LeftHandedString", resourceCulture);
            }
        }
        
        public static string LeftString {
            get {
                return ResourceManager.GetString("LeftString", resourceCulture);
            }
        }
        
        public static string LicensedOperationsDisabledMessageString {
            get {
                return ResourceManager.GetString("LicensedOperationsDisabledMessageString", resourceCulture);
            }
        }
        
        public static string LicensesString {
            get {
                return ResourceManager.GetString("LicensesString", resourceCulture);
            }
        }
        
        public static string LifelinesSelfContainedExportString {
            get {
                return ResourceManager.GetString("LifelinesSelfContainedExportString", resourceCulture);
            }
        }
        
        public static string LiveLabelBarWidthString {
            get {
                return ResourceManager.GetString("LiveLabelBarWidthString", resourceCulture);
            }
        }
        
        public static string LiveString {
            get {
                return ResourceManager.GetString("LiveString", resourceCulture);
            }
        }
        
        public static string LoadADGroupsString {
            get {
                return ResourceManager.GetString("LoadADGroupsString", resourceCulture);
            }
        }
        
        public static string LoadingEventsString {
            get {
                return ResourceManager.GetString("LoadingEventsString", resourceCulture);
            }
        }
        
        public static string LocalConnectionOnlyString {
            get {
                return ResourceManager.GetString("LocalConnectionOnlyString", resourceCulture);
            }
        }
        
        public static string LocalOperationNotAllowedString {
            get {
                return ResourceManager.GetString("LocalOperationNotAllowedString", resourceCulture);
            }
        }
        
        public static string LocalPerspectivesString {
            get {
                return ResourceManager.GetString("LocalPerspectivesString", resourceCulture);
            }
        }
        
        public static string LockedOutString {
            get {
                return ResourceManager.GetString("LockedOutString", resourceCulture);
            }
        }
        
        public static string LockedUserLoginAttemptString {
            get {
                return ResourceManager.GetString("LockedUserLoginAttemptString", resourceCulture);
            }
        }
        
        public static string LockString {
            get {
                return ResourceManager.GetString("LockString", resourceCulture);
            }
        }
        
        public static string LoggedInMessageString {
            get {
                return ResourceManager.GetString("LoggedInMessageString", resourceCulture);
            }
        }
        
        public static string LoginFailedString {
            get {
                return ResourceManager.GetString("LoginFailedString", resourceCulture);
            }
        }
        
        public static string LoginInProgressString {
            get {
                return ResourceManager.GetString("LoginInProgressString", resourceCulture);
            }
        }
        
        public static string LoginProgressString {
            get {
                return ResourceManager.GetString("LoginProgressString", resourceCulture);
            }
        }
        
        public static string LoginString {
            get {
                return ResourceManager.GetString("LoginString", resourceCulture);
            }
        }
        
        public static string LoginToDatabaseString {
            get {
                return ResourceManager.GetString("LoginToDatabaseString", resourceCulture);
            }
        }
        
        public static string LogInToString {
            get {
                return ResourceManager.GetString("LogInToString", resourceCulture);
            }
        }
        
        public static string LogonInformationString {
            get {
                return ResourceManager.GetString("LogonInformationString", resourceCulture);
            }
        }
        
        public static string LogoutString {
            get {
                return ResourceManager.GetString("LogoutString", resourceCulture);
            }
        }
        
        public static string LongitudeString {
            get {
                return ResourceManager.GetString("LongitudeString", resourceCulture);
            }
        }
        
        public static string LowCutString {
            get {
                return ResourceManager.GetString("LowCutString", resourceCulture);
            }
        }
        
        public static string LowestString {
            get {
                return ResourceManager.GetString("LowestString", resourceCulture);
            }
        }
        
        public static string LowPassFilterString {
            get {
                return ResourceManager.GetString("LowPassFilterString", resourceCulture);
            }
        }
        
        public static string LowString {
            get {
                return ResourceManager.GetString("LowString", resourceCulture);
            }
        }
        
        public static string MachineLearningConnectionString {
            get {
                return ResourceManager.GetString("MachineLearningConnectionString", resourceCulture);
            }
        }
        
        public static string MadeByString {
            get {
                return ResourceManager.GetString("MadeByString", resourceCulture);
            }
        }
        
        public static string MailPortBodyError {
            get {
                return ResourceManager.GetString("MailPortBodyError", resourceCulture);
            }
        }
        
        public static string MailPortCaptionError {
            get {
                return ResourceManager.GetString("MailPortCaptionError", resourceCulture);
            }
        }
        
        public static string MailServerBodyError {
            get {
                return ResourceManager.GetString("MailServerBodyError", resourceCulture);
            }
        }
        
        public static string MailServerCaptionError {
            get {
                return ResourceManager.GetString("MailServerCaptionError", resourceCulture);
            }
        }
        
        public static string MailServerPortString {
            get {
                return ResourceManager.GetString("MailServerPortString", resourceCulture);
            }
        }
        
        public static string MailServerSettingsString {
            get {
                return ResourceManager.GetString("MailServerSettingsString", resourceCulture);
            }
        }
        
        public static string MailServerSmtpString {
            get {
                return ResourceManager.GetString("MailServerSmtpString", resourceCulture);
            }
        }
        
        public static string MakeDefaultApplicationString {
            get {
                return ResourceManager.GetString("MakeDefaultApplicationString", resourceCulture);
            }
        }
        
        public static string MakeSureWorkareaExistsString {
            get {
                return ResourceManager.GetString("MakeSureWorkareaExistsString", resourceCulture);
            }
        }
        
        public static string MakeTheSelectedExamAvailableOfflineString {
            get {
                return ResourceManager.GetString("MakeTheSelectedExamAvailableOfflineString", resourceCulture);
            }
        }
        
        public static string MaleString {
            get {
                return ResourceManager.GetString("MaleString", resourceCulture);
            }
        }
    }
}
