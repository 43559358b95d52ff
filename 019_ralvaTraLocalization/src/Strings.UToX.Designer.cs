namespace ralvaTra.Localization {
    public partial class Strings {

        public static string UpdateAvailableClickInstallString {
            get {
                return ResourceManager.GetString("UpdateAvailableClickInstallString", resourceCulture);
            }
        }

        public static string UpdateAvailableString {
            get {
                return ResourceManager.GetString("UpdateAvailableString", resourceCulture);
            }
        }

        public static string UpdateConfigDbQuestion {
            get {
                return ResourceManager.GetString("UpdateConfigDbQuestion", resourceCulture);
            }
        }

        public static string UpdateEnumerationString {
            get {
                return ResourceManager.GetString("UpdateEnumerationString", resourceCulture);
            }
        }

        public static string UpdateExamError {
            get {
                return ResourceManager.GetString("UpdateExamError", resourceCulture);
            }
        }

        public static string UpdateExamString {
            get {
                return ResourceManager.GetString("UpdateExamString", resourceCulture);
            }
        }

        public static string UpdateExistingDatabaseString {
            get {
                return ResourceManager.GetString("UpdateExistingDatabaseString", resourceCulture);
            }
        }

        public static string UpdateFeaturesFailedString {
            get {
                return ResourceManager.GetString("UpdateFeaturesFailedString", resourceCulture);
            }
        }

        public static string UpdateIsAvailableString {
            get {
                return ResourceManager.GetString("UpdateIsAvailableString", resourceCulture);
            }
        }

        public static string UpdatingQualityString {
            get {
                return ResourceManager.GetString("UpdatingQualityString", resourceCulture);
            }
        }

        public static string UpgradeSchemeString {
            get {
                return ResourceManager.GetString("UpgradeSchemeString", resourceCulture);
            }
        }

        public static string UpgradingCfgDbString {
            get {
                return ResourceManager.GetString("UpgradingCfgDbString", resourceCulture);
            }
        }

        public static string UpgradingHisDbString {
            get {
                return ResourceManager.GetString("UpgradingHisDbString", resourceCulture);
            }
        }

        public static string UpgradingMlDbString {
            get {
                return ResourceManager.GetString("UpgradingMlDbString", resourceCulture);
            }
        }

        public static string UpgradingPatientDbString {
            get {
                return ResourceManager.GetString("UpgradingPatientDbString", resourceCulture);
            }
        }

        public static string UploadCostString {
            get {
                return ResourceManager.GetString("UploadCostString", resourceCulture);
            }
        }

        public static string UploadedString {
            get {
                return ResourceManager.GetString("UploadedString", resourceCulture);
            }
        }

        public static string UploadedWorkflowTooltipString {
            get {
                return ResourceManager.GetString("UploadedWorkflowTooltipString", resourceCulture);
            }
        }

        public static string UploadExamString {
            get {
                return ResourceManager.GetString("UploadExamString", resourceCulture);
            }
        }

        public static string UploadImageString {
            get {
                return ResourceManager.GetString("UploadImageString", resourceCulture);
            }
        }

        public static string UploadOnRecordString {
            get {
                return ResourceManager.GetString("UploadOnRecordString", resourceCulture);
            }
        }

        public static string UploadOnRecordTextString {
            get {
                return ResourceManager.GetString("UploadOnRecordTextString", resourceCulture);
            }
        }

        public static string UploadString {
            get {
                return ResourceManager.GetString("UploadString", resourceCulture);
            }
        }

        public static string UpString {
            get {
                return ResourceManager.GetString("UpString", resourceCulture);
            }
        }

        public static string UrlString {
            get {
                return ResourceManager.GetString("UrlString", resourceCulture);
            }
        }

        public static string UsageString {
            get {
                return ResourceManager.GetString("UsageString", resourceCulture);
            }
        }

        public static string UseDefaultDbNamesString {
            get {
                return ResourceManager.GetString("UseDefaultDbNamesString", resourceCulture);
            }
        }

        public static string UseDefaultSettingsString {
            get {
                return ResourceManager.GetString("UseDefaultSettingsString", resourceCulture);
            }
        }

        public static string UseFileToGenerateDataString {
            get {
                return ResourceManager.GetString("UseFileToGenerateDataString", resourceCulture);
            }
        }

        public static string UseFenmerioAccountString {
            get {
                return ResourceManager.GetString("UseFenmerioAccountString", resourceCulture);
            }
        }

        public static string UseLocalhostString {
            get {
                return ResourceManager.GetString("UseLocalhostString", resourceCulture);
            }
        }

        public static string UseNextEventPaletteString {
            get {
                return ResourceManager.GetString("UseNextEventPaletteString", resourceCulture);
            }
        }

        public static string UsePreviousEventPaletteString {
            get {
                return ResourceManager.GetString("UsePreviousEventPaletteString", resourceCulture);
            }
        }

        public static string UserAdministrationString {
            get {
                return ResourceManager.GetString("UserAdministrationString", resourceCulture);
            }
        }

        public static string UserExistsError {
            get {
                return ResourceManager.GetString("UserExistsError", resourceCulture);
            }
        }

        public static string UserExistsErrorString {
            get {
                return ResourceManager.GetString("UserExistsErrorString", resourceCulture);
            }
        }

        public static string UserGroupAccessError {
            get {
                return ResourceManager.GetString("UserGroupAccessError", resourceCulture);
            }
        }

        public static string UserGroupInUseError {
            get {
                return ResourceManager.GetString("UserGroupInUseError", resourceCulture);
            }
        }

        public static string UserGroupNameMissingError {
            get {
                return ResourceManager.GetString("UserGroupNameMissingError", resourceCulture);
            }
        }

        public static string UserGroupNameString {
            get {
                return ResourceManager.GetString("UserGroupNameString", resourceCulture);
            }
        }

        public static string UserGroupPropString {
            get {
                return ResourceManager.GetString("UserGroupPropString", resourceCulture);
            }
        }

        public static string UserGroupsString {
            get {
                return ResourceManager.GetString("UserGroupsString", resourceCulture);
            }
        }

        public static string UserInformationString {
            get {
                return ResourceManager.GetString("UserInformationString", resourceCulture);
            }
        }

        public static string UserInOneMonitoringUserGroupString {
            get {
                return ResourceManager.GetString("UserInOneMonitoringUserGroupString", resourceCulture);
            }
        }

        public static string UserLockoutPolicyError {
            get {
                return ResourceManager.GetString("UserLockoutPolicyError", resourceCulture);
            }
        }

        public static string UserLockoutPolicyString {
            get {
                return ResourceManager.GetString("UserLockoutPolicyString", resourceCulture);
            }
        }

        public static string UserLockoutPropertiesString {
            get {
                return ResourceManager.GetString("UserLockoutPropertiesString", resourceCulture);
            }
        }

        public static string UserNameString {
            get {
                return ResourceManager.GetString("UserNameString", resourceCulture);
            }
        }

        public static string UserNoPerspective {
            get {
                return ResourceManager.GetString("UserNoPerspective", resourceCulture);
            }
        }

        public static string UserPasswordAuthenticationString {
            get {
                return ResourceManager.GetString("UserPasswordAuthenticationString", resourceCulture);
            }
        }

        public static string UserPropertiesString {
            get {
                return ResourceManager.GetString("UserPropertiesString", resourceCulture);
            }
        }

        public static string UserSelectedOverwriteString {
            get {
                return ResourceManager.GetString("UserSelectedOverwriteString", resourceCulture);
            }
        }

        public static string UsersString {
            get {
                return ResourceManager.GetString("UsersString", resourceCulture);
            }
        }

        public static string UserString {
            get {
                return ResourceManager.GetString("UserString", resourceCulture);
            }
        }

        public static string UserWordString {
            get {
                return ResourceManager.GetString("UserWordString", resourceCulture);
            }
        }

        public static string UseSecPageString {
            get {
                return ResourceManager.GetString("UseSecPageString", resourceCulture);
            }
        }

        public static string UseSqlServerAuthenticationString {
            get {
                return ResourceManager.GetString("UseSqlServerAuthenticationString", resourceCulture);
            }
        }

        public static string UseStratusConfigureApplicationString {
            get {
                return ResourceManager.GetString("UseStratusConfigureApplicationString", resourceCulture);
            }
        }

        public static string UseTheDefaultPasswordString {
            get {
                return ResourceManager.GetString("UseTheDefaultPasswordString", resourceCulture);
            }
        }

        public static string UseWindowsAuthenticationString {
            get {
                return ResourceManager.GetString("UseWindowsAuthenticationString", resourceCulture);
            }
        }

        public static string UvCmString {
            get {
                return ResourceManager.GetString("UvCmString", resourceCulture);
            }
        }

        public static string UvMmString {
            get {
                return ResourceManager.GetString("UvMmString", resourceCulture);
            }
        }

        public static string ValuesString {
            get {
                return ResourceManager.GetString("ValuesString", resourceCulture);
            }
        }

        public static string ValueTypeString {
            get {
                return ResourceManager.GetString("ValueTypeString", resourceCulture);
            }
        }

        public static string VerifyEmailAddressMessageString {
            get {
                return ResourceManager.GetString("VerifyEmailAddressMessageString", resourceCulture);
            }
        }

        public static string VerifyEmailAddressTitleString {
            get {
                return ResourceManager.GetString("VerifyEmailAddressTitleString", resourceCulture);
            }
        }

        public static string VerifyingString {
            get {
                return ResourceManager.GetString("VerifyingString", resourceCulture);
            }
        }

        public static string VersionString {
            get {
                return ResourceManager.GetString("VersionString", resourceCulture);
            }
        }

        public static string VideoConfigurationError {
            get {
                return ResourceManager.GetString("VideoConfigurationError", resourceCulture);
            }
        }

        public static string VideoConfigurationString {
            get {
                return ResourceManager.GetString("VideoConfigurationString", resourceCulture);
            }
        }

        public static string VideoFileFormatString {
            get {
                return ResourceManager.GetString("VideoFileFormatString", resourceCulture);
            }
        }

        public static string VideoFilesCheckedReportString {
            get {
                return ResourceManager.GetString("VideoFilesCheckedReportString", resourceCulture);
            }
        }

        public static string VideoFilesCheckedString {
            get {
                return ResourceManager.GetString("VideoFilesCheckedString", resourceCulture);
            }
        }

        public static string VideoOverviewString {
            get {
                return ResourceManager.GetString("VideoOverviewString", resourceCulture);
            }
        }

        public static string VideoPathString {
            get {
                return ResourceManager.GetString("VideoPathString", resourceCulture);
            }
        }

        public static string VideoPlayerToolTip {
            get {
                return ResourceManager.GetString("VideoPlayerToolTip", resourceCulture);
            }
        }

        public static string VideoPlayerVersionString {
            get {
                return ResourceManager.GetString("VideoPlayerVersionString", resourceCulture);
            }
        }

        public static string VideoServerPortString {
            get {
                return ResourceManager.GetString("VideoServerPortString", resourceCulture);
            }
        }

        public static string VideoStoredOnPCInAllModesString {
            get {
                return ResourceManager.GetString("VideoStoredOnPCInAllModesString", resourceCulture);
            }
        }

        public static string VideoString {
            get {
                return ResourceManager.GetString("VideoString", resourceCulture);
            }
        }

        public static string VideoVerificationFailedString {
            get {
                return ResourceManager.GetString("VideoVerificationFailedString", resourceCulture);
            }
        }

        public static string VideoVerificationString {
            get {
                return ResourceManager.GetString("VideoVerificationString", resourceCulture);
            }
        }

        public static string ViewImpedaceToolTipString {
            get {
                return ResourceManager.GetString("ViewImpedaceToolTipString", resourceCulture);
            }
        }

        public static string ViewInstructionForUseString {
            get {
                return ResourceManager.GetString("ViewInstructionForUseString", resourceCulture);
            }
        }

        public static string VisibleString {
            get {
                return ResourceManager.GetString("VisibleString", resourceCulture);
            }
        }

        public static string VisitPropertiesString {
            get {
                return ResourceManager.GetString("VisitPropertiesString", resourceCulture);
            }
        }

        public static string VisitReportsAndDocsString {
            get {
                return ResourceManager.GetString("VisitReportsAndDocsString", resourceCulture);
            }
        }

        public static string VolumeToolTip {
            get {
                return ResourceManager.GetString("VolumeToolTip", resourceCulture);
            }
        }

        public static string VS_AmpSetupTitleString {
            get {
                return ResourceManager.GetString("VS_AmpSetupTitleString", resourceCulture);
            }
        }

        public static string VS_ArticSun_1360 {
            get {
                return ResourceManager.GetString("VS_ArticSun_1360", resourceCulture);
            }
        }

        public static string VS_ArticSun_1361 {
            get {
                return ResourceManager.GetString("VS_ArticSun_1361", resourceCulture);
            }
        }

        public static string VS_ArticSun_1362 {
            get {
                return ResourceManager.GetString("VS_ArticSun_1362", resourceCulture);
            }
        }

        public static string VS_ArticSun_1363 {
            get {
                return ResourceManager.GetString("VS_ArticSun_1363", resourceCulture);
            }
        }

        public static string VS_ArticSun_1364 {
            get {
                return ResourceManager.GetString("VS_ArticSun_1364", resourceCulture);
            }
        }

        public static string VS_ArticSun_ChannelGuiTitle {
            get {
                return ResourceManager.GetString("VS_ArticSun_ChannelGuiTitle", resourceCulture);
            }
        }

        public static string VS_CaminoICP_1401 {
            get {
                return ResourceManager.GetString("VS_CaminoICP_1401", resourceCulture);
            }
        }

        public static string VS_CaminoICP_ChannelGuiTitle {
            get {
                return ResourceManager.GetString("VS_CaminoICP_ChannelGuiTitle", resourceCulture);
            }
        }

        public static string VS_ChannelGuiVisibleChannelsCBtitle {
            get {
                return ResourceManager.GetString("VS_ChannelGuiVisibleChannelsCBtitle", resourceCulture);
            }
        }

        public static string VS_CommsStatusString {
            get {
                return ResourceManager.GetString("VS_CommsStatusString", resourceCulture);
            }
        }

        public static string VS_EGOS600_1321 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1321", resourceCulture);
            }
        }

        public static string VS_EGOS600_1322 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1322", resourceCulture);
            }
        }

        public static string VS_EGOS600_1323 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1323", resourceCulture);
            }
        }

        public static string VS_EGOS600_1324 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1324", resourceCulture);
            }
        }

        public static string VS_EGOS600_1325 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1325", resourceCulture);
            }
        }

        public static string VS_EGOS600_1326 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1326", resourceCulture);
            }
        }

        public static string VS_EGOS600_1327 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1327", resourceCulture);
            }
        }

        public static string VS_EGOS600_1328 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1328", resourceCulture);
            }
        }

        public static string VS_EGOS600_1329 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1329", resourceCulture);
            }
        }

        public static string VS_EGOS600_1330 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1330", resourceCulture);
            }
        }

        public static string VS_EGOS600_1331 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1331", resourceCulture);
            }
        }

        public static string VS_EGOS600_1332 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1332", resourceCulture);
            }
        }

        public static string VS_EGOS600_1333 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1333", resourceCulture);
            }
        }

        public static string VS_EGOS600_1334 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1334", resourceCulture);
            }
        }

        public static string VS_EGOS600_1335 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1335", resourceCulture);
            }
        }

        public static string VS_EGOS600_1336 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1336", resourceCulture);
            }
        }

        public static string VS_EGOS600_1337 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1337", resourceCulture);
            }
        }

        public static string VS_EGOS600_1338 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1338", resourceCulture);
            }
        }

        public static string VS_EGOS600_1339 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1339", resourceCulture);
            }
        }

        public static string VS_EGOS600_1340 {
            get {
                return ResourceManager.GetString("VS_EGOS600_1340", resourceCulture);
            }
        }

        public static string VS_EGOS600_ChannelGuiTitle {
            get {
                return ResourceManager.GetString("VS_EGOS600_ChannelGuiTitle", resourceCulture);
            }
        }

        public static string VS_ErrorTooltipString {
            get {
                return ResourceManager.GetString("VS_ErrorTooltipString", resourceCulture);
            }
        }

        public static string VS_ForeSightOximeter2000_1301 {
            get {
                return ResourceManager.GetString("VS_ForeSightOximeter2000_1301", resourceCulture);
            }
        }

        public static string VS_ForeSightOximeter2000_1302 {
            get {
                return ResourceManager.GetString("VS_ForeSightOximeter2000_1302", resourceCulture);
            }
        }

        public static string VS_ForeSightOximeter2000_ChannelGuiTitle {
            get {
                return ResourceManager.GetString("VS_ForeSightOximeter2000_ChannelGuiTitle", resourceCulture);
            }
        }

        public static string VS_GiraffeIncubator_1101 {
            get {
                return ResourceManager.GetString("VS_GiraffeIncubator_1101", resourceCulture);
            }
        }

        public static string VS_GiraffeIncubator_1102 {
            get {
                return ResourceManager.GetString("VS_GiraffeIncubator_1102", resourceCulture);
            }
        }

        public static string VS_GiraffeIncubator_1103 {
            get {
                return ResourceManager.GetString("VS_GiraffeIncubator_1103", resourceCulture);
            }
        }

        public static string VS_GiraffeIncubator_1104 {
            get {
                return ResourceManager.GetString("VS_GiraffeIncubator_1104", resourceCulture);
            }
        }

        public static string VS_GiraffeIncubator_1105 {
            get {
                return ResourceManager.GetString("VS_GiraffeIncubator_1105", resourceCulture);
            }
        }

        public static string VS_GiraffeIncubator_1106 {
            get {
                return ResourceManager.GetString("VS_GiraffeIncubator_1106", resourceCulture);
            }
        }

        public static string VS_GiraffeIncubator_1107 {
            get {
                return ResourceManager.GetString("VS_GiraffeIncubator_1107", resourceCulture);
            }
        }

        public static string VS_GiraffeIncubator_1108 {
            get {
                return ResourceManager.GetString("VS_GiraffeIncubator_1108", resourceCulture);
            }
        }

        public static string VS_GiraffeIncubator_ChannelGuiTitle {
            get {
                return ResourceManager.GetString("VS_GiraffeIncubator_ChannelGuiTitle", resourceCulture);
            }
        }

        public static string VS_InvosNirs5100C_1201 {
            get {
                return ResourceManager.GetString("VS_InvosNirs5100C_1201", resourceCulture);
            }
        }

        public static string VS_InvosNirs5100C_1202 {
            get {
                return ResourceManager.GetString("VS_InvosNirs5100C_1202", resourceCulture);
            }
        }

        public static string VS_InvosNirs5100C_1203 {
            get {
                return ResourceManager.GetString("VS_InvosNirs5100C_1203", resourceCulture);
            }
        }

        public static string VS_InvosNirs5100C_1204 {
            get {
                return ResourceManager.GetString("VS_InvosNirs5100C_1204", resourceCulture);
            }
        }

        public static string VS_InvosNirs5100C_ChannelGuiTitle {
            get {
                return ResourceManager.GetString("VS_InvosNirs5100C_ChannelGuiTitle", resourceCulture);
            }
        }

        public static string VS_NirsPortPanelTitleString {
            get {
                return ResourceManager.GetString("VS_NirsPortPanelTitleString", resourceCulture);
            }
        }

        public static string VS_NirsSlotSettingsGuiTitle {
            get {
                return ResourceManager.GetString("VS_NirsSlotSettingsGuiTitle", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1051 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1051", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1052 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1052", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1053 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1053", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1054 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1054", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1055 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1055", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1056 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1056", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1057 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1057", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1058 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1058", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1059 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1059", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1060 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1060", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1061 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1061", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1062 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1062", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1063 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1063", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1064 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1064", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1065 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1065", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1066 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1066", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1067 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1067", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_1068 {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_1068", resourceCulture);
            }
        }

        public static string VS_PhilipsMPseries_ChannelGuiTitle {
            get {
                return ResourceManager.GetString("VS_PhilipsMPseries_ChannelGuiTitle", resourceCulture);
            }
        }

        public static string VS_PhilipsPortPanelTitleString {
            get {
                return ResourceManager.GetString("VS_PhilipsPortPanelTitleString", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1001 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1001", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1002 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1002", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1003 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1003", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1004 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1004", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1005 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1005", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1006 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1006", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1007 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1007", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1008 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1008", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1009 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1009", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1010 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1010", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1011 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1011", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_1012 {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_1012", resourceCulture);
            }
        }

        public static string VS_PhilipsV24serial_ChannelGuiTitle {
            get {
                return ResourceManager.GetString("VS_PhilipsV24serial_ChannelGuiTitle", resourceCulture);
            }
        }

        public static string VS_SerialIO_ErrorComPortAlreadyOpenString {
            get {
                return ResourceManager.GetString("VS_SerialIO_ErrorComPortAlreadyOpenString", resourceCulture);
            }
        }

        public static string VS_SerialIO_ErrorComPortNameInvalidString {
            get {
                return ResourceManager.GetString("VS_SerialIO_ErrorComPortNameInvalidString", resourceCulture);
            }
        }

        public static string VS_SerialIO_ErrorComPortPropertiesInvalidString {
            get {
                return ResourceManager.GetString("VS_SerialIO_ErrorComPortPropertiesInvalidString", resourceCulture);
            }
        }

        public static string VS_SerialIO_ErrorUnknownErrorString {
            get {
                return ResourceManager.GetString("VS_SerialIO_ErrorUnknownErrorString", resourceCulture);
            }
        }

        public static string VS_SerialPortString {
            get {
                return ResourceManager.GetString("VS_SerialPortString", resourceCulture);
            }
        }

        public static string VS_Slot1SettingsGuiTitle {
            get {
                return ResourceManager.GetString("VS_Slot1SettingsGuiTitle", resourceCulture);
            }
        }

        public static string VS_Slot2SettingsGuiTitle {
            get {
                return ResourceManager.GetString("VS_Slot2SettingsGuiTitle", resourceCulture);
            }
        }

        public static string VS_StatusCOMMS_LostString {
            get {
                return ResourceManager.GetString("VS_StatusCOMMS_LostString", resourceCulture);
            }
        }

        public static string VS_StatusConnectedString {
            get {
                return ResourceManager.GetString("VS_StatusConnectedString", resourceCulture);
            }
        }

        public static string VS_StatusConnectingString {
            get {
                return ResourceManager.GetString("VS_StatusConnectingString", resourceCulture);
            }
        }

        public static string VS_StatusDisconnectedString {
            get {
                return ResourceManager.GetString("VS_StatusDisconnectedString", resourceCulture);
            }
        }

        public static string VS_StatusDisconnectingString {
            get {
                return ResourceManager.GetString("VS_StatusDisconnectingString", resourceCulture);
            }
        }

        public static string VS_StatusNotConnectedString {
            get {
                return ResourceManager.GetString("VS_StatusNotConnectedString", resourceCulture);
            }
        }

        public static string VS_StatusTryConnectingString {
            get {
                return ResourceManager.GetString("VS_StatusTryConnectingString", resourceCulture);
            }
        }

        public static string VS_WarningTooltipString {
            get {
                return ResourceManager.GetString("VS_WarningTooltipString", resourceCulture);
            }
        }

        public static string WaitingString {
            get {
                return ResourceManager.GetString("WaitingString", resourceCulture);
            }
        }

        public static string WANURLString {
            get {
                return ResourceManager.GetString("WANURLString", resourceCulture);
            }
        }

        public static string WarningString {
            get {
                return ResourceManager.GetString("WarningString", resourceCulture);
            }
        }

        public static string WebServiceString {
            get {
                return ResourceManager.GetString("WebServiceString", resourceCulture);
            }
        }

        public static string WeekString {
            get {
                return ResourceManager.GetString("WeekString", resourceCulture);
            }
        }

        public static string WeightString {
            get {
                return ResourceManager.GetString("WeightString", resourceCulture);
            }
        }

        public static string WeightUnitString {
            get {
                return ResourceManager.GetString("WeightUnitString", resourceCulture);
            }
        }

        public static string WelcomeToAcquireWizardString {
            get {
                return ResourceManager.GetString("WelcomeToAcquireWizardString", resourceCulture);
            }
        }

        public static string WelcomeToDesktopWizardString {
            get {
                return ResourceManager.GetString("WelcomeToDesktopWizardString", resourceCulture);
            }
        }

        public static string WelcomeToWizard2String {
            get {
                return ResourceManager.GetString("WelcomeToWizard2String", resourceCulture);
            }
        }

        public static string WelcomeToWizardString {
            get {
                return ResourceManager.GetString("WelcomeToWizardString", resourceCulture);
            }
        }

        public static string WordNotInstalled {
            get {
                return ResourceManager.GetString("WordNotInstalled", resourceCulture);
            }
        }

        public static string WorkareaPathString {
            get {
                return ResourceManager.GetString("WorkareaPathString", resourceCulture);
            }
        }

        public static string WorkareasString {
            get {
                return ResourceManager.GetString("WorkareasString", resourceCulture);
            }
        }

        public static string WorkflowArchiveString {
            get {
                return ResourceManager.GetString("WorkflowArchiveString", resourceCulture);
            }
        }

        public static string WorkflowRecordString {
            get {
                return ResourceManager.GetString("WorkflowRecordString", resourceCulture);
            }
        }

        public static string WorkflowScheduleString {
            get {
                return ResourceManager.GetString("WorkflowScheduleString", resourceCulture);
            }
        }

        public static string WorkflowStateApplicationTypeString {
            get {
                return ResourceManager.GetString("WorkflowStateApplicationTypeString", resourceCulture);
            }
        }

        public static string WorkflowStateInUseError {
            get {
                return ResourceManager.GetString("WorkflowStateInUseError", resourceCulture);
            }
        }

        public static string WorkflowStateNameString {
            get {
                return ResourceManager.GetString("WorkflowStateNameString", resourceCulture);
            }
        }

        public static string WorkflowStateReportTypeString {
            get {
                return ResourceManager.GetString("WorkflowStateReportTypeString", resourceCulture);
            }
        }

        public static string WorkflowStatesString {
            get {
                return ResourceManager.GetString("WorkflowStatesString", resourceCulture);
            }
        }

        public static string WorkflowStateString {
            get {
                return ResourceManager.GetString("WorkflowStateString", resourceCulture);
            }
        }

        public static string WrongExamSelectedString {
            get {
                return ResourceManager.GetString("WrongExamSelectedString", resourceCulture);
            }
        }

        public static string XamlViewString {
            get {
                return ResourceManager.GetString("XamlViewString", resourceCulture);
            }
        }
    }
}
