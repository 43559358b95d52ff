/*
 * Static read-only properties on Strings expose a fixed set of named text entries. Each property
 * fetches its text by calling ResourceManager.GetString with a key literal and resourceCulture. No
 * property stores its result, so every read repeats the lookup and reflects whatever
 * resourceCulture holds at that moment. All accessors share the same ResourceManager and
 * resourceCulture and none depends on another, so they can be read in any order. Callers bind to
 * the property names, while the lookup binds to the key literals, which here are spelled
 * identically to the property names.
 */
namespace ralvaTra.Localization {
    public partial class Strings {
        
        /// <summary>
        /// The key literal passed to GetString is spelled exactly like the property name. Renaming
        /// the property leaves the lookup intact as long as the literal stays, but editing the
        /// literal changes which stored entry is fetched.
        /// </summary>
        public static string ConnectedString {
            get {
                // Each read performs a new lookup and hands back the result as is, with no
                // caching, trimming or formatting here. A caller that changes resourceCulture
                // between two reads of this property can receive two different texts.
                return ResourceManager.GetString("ConnectedString", resourceCulture);
            }
        }
        
        /// <summary>
        /// ConnectedSuccessfullyString shares the stem of ConnectedString but is a separate key, so
        /// editing one entry's text never shows up through the other accessor.
        /// </summary>
        public static string ConnectedSuccessfullyString {
            get {
                return ResourceManager.GetString("ConnectedSuccessfullyString", resourceCulture);
            }
        }
        
        /// <summary>
        /// ConnectError, ConnectionError and ConnectionBodyError are three distinct keys. Swapping
        /// one accessor for another at a call site changes which entry is displayed, even if their
        /// texts happen to match in one culture.
        /// </summary>
        public static string ConnectError {
            get {
                return ResourceManager.GetString("ConnectError", resourceCulture);
            }
        }
        
        public static string ConnectingToServerString {
            get {
                return ResourceManager.GetString("ConnectingToServerString", resourceCulture);
            }
        }
        
        public static string ConnectingToServerWizardString {
            get {
                return ResourceManager.GetString("ConnectingToServerWizardString", resourceCulture);
            }
        }
        
        /// <summary>
        /// ConnectionBodyError and the ConnectionCaptionError accessor below are fetched
        /// independently. Code that needs both must read both properties, and each read is its own
        /// lookup against the current resourceCulture.
        /// </summary>
        public static string ConnectionBodyError {
            get {
                return ResourceManager.GetString("ConnectionBodyError", resourceCulture);
            }
        }
        
        public static string ConnectionCaptionError {
            get {
                return ResourceManager.GetString("ConnectionCaptionError", resourceCulture);
            }
        }
        
        public static string ConnectionError {
            get {
                return ResourceManager.GetString("ConnectionError", resourceCulture);
            }
        }
        
        public static string ConnectionListString {
            get {
                return ResourceManager.GetString("ConnectionListString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The lookup uses the whole literal, including its length, so a shortened or reworded key
        /// names a different entry. For long keys like this one, the literal has to be copied
        /// character for character when it is moved or duplicated.
        /// </summary>
        public static string ConnectionLostWaitingToRetryString {
            get {
                return ResourceManager.GetString("ConnectionLostWaitingToRetryString", resourceCulture);
            }
        }
        
        public static string ConnectionPropertiesString {
            get {
                return ResourceManager.GetString("ConnectionPropertiesString", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key differs from ConnectionLostWaitingToRetryString and
        /// ConnectionToServerLostExamWillBeClosedString in full. None of these accessors falls back
        /// to another when its own entry is fetched.
        /// </summary>
        public static string ConnectionTemporarilyLostErrorMessageString {
            get {
                return ResourceManager.GetString("ConnectionTemporarilyLostErrorMessageString", resourceCulture);
            }
        }
        
        public static string ConnectionToPatientClientLostError {
            get {
                return ResourceManager.GetString("ConnectionToPatientClientLostError", resourceCulture);
            }
        }
        
        public static string ConnectionToServerLostExamWillBeClosedString {
            get {
                return ResourceManager.GetString("ConnectionToServerLostExamWillBeClosedString", resourceCulture);
            }
        }
        
        /// <summary>
        /// ConnectivityAnalysisString and ConnectivityAnalysisWarningString differ only by the
        /// inserted word Warning, yet they are unrelated lookups that each need their own stored
        /// entry.
        /// </summary>
        public static string ConnectivityAnalysisString {
            get {
                return ResourceManager.GetString("ConnectivityAnalysisString", resourceCulture);
            }
        }
        
        public static string ConnectivityAnalysisWarningString {
            get {
                return ResourceManager.GetString("ConnectivityAnalysisWarningString", resourceCulture);
            }
        }
        
        public static string ConnectivityIssuesString {
            get {
                return ResourceManager.GetString("ConnectivityIssuesString", resourceCulture);
            }
        }
        
        /// <summary>
        /// ConnectString comes after ConnectivityIssuesString because the accessors are ordered by
        /// key with letter case ignored. After the shared stem 'connect', 's' sorts after 'i'.
        /// Placing a new accessor where its key sorts keeps that order intact.
        /// </summary>
        public static string ConnectString {
            get {
                return ResourceManager.GetString("ConnectString", resourceCulture);
            }
        }
        
        /// <summary>
        /// ConnectToServerString follows ConnectString: after 'connect', 't' sorts after 's', so
        /// inserting a key starting with 'ConnectT' belongs after this group.
        /// </summary>
        public static string ConnectToServerString {
            get {
                return ResourceManager.GetString("ConnectToServerString", resourceCulture);
            }
        }
        
        public static string ConsoleString {
            get {
                return ResourceManager.GetString("ConsoleString", resourceCulture);
            }
        }
        
        public static string ContactInformationString {
            get {
                return ResourceManager.GetString("ContactInformationString", resourceCulture);
            }
        }
        
        /// <summary>
        /// ContextEventString follows ContactInformationString because, comparing 'conte' with
        /// 'conta', 'e' sorts after 'a'.
        /// </summary>
        public static string ContextEventString {
            get {
                return ResourceManager.GetString("ContextEventString", resourceCulture);
            }
        }
        
        public static string ContinueRecordingQuestionString {
            get {
                return ResourceManager.GetString("ContinueRecordingQuestionString", resourceCulture);
            }
        }
        
        public static string ContinueRecordingString {
            get {
                return ResourceManager.GetString("ContinueRecordingString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three ContinuousImpedanceNotSupported accessors differ only by their final segment
        /// (DC, RecMode, SamplingRate). Each segment is part of its own key, so each variant needs
        /// its own stored entry.
        /// </summary>
        public static string ContinuousImpedanceNotSupportedDCString {
            get {
                return ResourceManager.GetString("ContinuousImpedanceNotSupportedDCString", resourceCulture);
            }
        }
        
        public static string ContinuousImpedanceNotSupportedRecModeString {
            get {
                return ResourceManager.GetString("ContinuousImpedanceNotSupportedRecModeString", resourceCulture);
            }
        }
        
        public static string ContinuousImpedanceNotSupportedSamplingRateString {
            get {
                return ResourceManager.GetString("ContinuousImpedanceNotSupportedSamplingRateString", resourceCulture);
            }
        }
        
        /// <summary>
        /// ContinuousImpedanceString sorts after the three NotSupported keys. Comparing
        /// 'continuousimpedances' with 'continuousimpedancen', 's' comes after 'n'.
        /// </summary>
        public static string ContinuousImpedanceString {
            get {
                return ResourceManager.GetString("ContinuousImpedanceString", resourceCulture);
            }
        }
        
        /// <summary>
        /// ControlString follows the Continuous keys because 'contr' sorts after 'conti'. The
        /// accessor order is purely lexical and says nothing about how the texts relate.
        /// </summary>
        public static string ControlString {
            get {
                return ResourceManager.GetString("ControlString", resourceCulture);
            }
        }
        
        public static string ConvertExamVideoAuditDescriptionString {
            get {
                return ResourceManager.GetString("ConvertExamVideoAuditDescriptionString", resourceCulture);
            }
        }
        
        public static string ConvertExamVideoString {
            get {
                return ResourceManager.GetString("ConvertExamVideoString", resourceCulture);
            }
        }
        
        public static string CopyEventListString {
            get {
                return ResourceManager.GetString("CopyEventListString", resourceCulture);
            }
        }
        
        /// <summary>
        /// CopyInternetFileError and the CopyIntranetFileError accessor below differ by only a few
        /// letters mid-key. A slip in either literal silently points it at the other's entry or at
        /// no entry.
        /// </summary>
        public static string CopyInternetFileError {
            get {
                return ResourceManager.GetString("CopyInternetFileError", resourceCulture);
            }
        }
        
        public static string CopyIntranetFileError {
            get {
                return ResourceManager.GetString("CopyIntranetFileError", resourceCulture);
            }
        }
        
        public static string CopyOfString {
            get {
                return ResourceManager.GetString("CopyOfString", resourceCulture);
            }
        }
        
        public static string CopyrightString {
            get {
                return ResourceManager.GetString("CopyrightString", resourceCulture);
            }
        }
        
        public static string CopyString {
            get {
                return ResourceManager.GetString("CopyString", resourceCulture);
            }
        }
        
        public static string CopyToClipboardString {
            get {
                return ResourceManager.GetString("CopyToClipboardString", resourceCulture);
            }
        }
        
        public static string CopyToLocalString {
            get {
                return ResourceManager.GetString("CopyToLocalString", resourceCulture);
            }
        }
        
        public static string CopyToServerString {
            get {
                return ResourceManager.GetString("CopyToServerString", resourceCulture);
            }
        }
        
        public static string CorruptedDataUploadAgainString {
            get {
                return ResourceManager.GetString("CorruptedDataUploadAgainString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The literal here must stay identical, letter for letter, to the name of the stored
        /// entry. Any change to its spelling has to be made in the stored entry's name at the same
        /// time, or the lookup no longer finds it.
        /// </summary>
        public static string CreateAttachementString {
            get {
                return ResourceManager.GetString("CreateAttachementString", resourceCulture);
            }
        }
        
        /// <summary>
        /// CreateDatabase2Question sorts before CreateDatabaseCaptionError because, after
        /// 'createdatabase', the digit '2' precedes the letter 'c'.
        /// </summary>
        public static string CreateDatabase2Question {
            get {
                return ResourceManager.GetString("CreateDatabase2Question", resourceCulture);
            }
        }
        
        /// <summary>
        /// The CreateDatabase group has five keys with different suffixes (2Question, CaptionError,
        /// Question, String, Succeeded). Each is a separate lookup, and none is derived from
        /// another.
        /// </summary>
        public static string CreateDatabaseCaptionError {
            get {
                return ResourceManager.GetString("CreateDatabaseCaptionError", resourceCulture);
            }
        }
        
        public static string CreateDatabaseQuestion {
            get {
                return ResourceManager.GetString("CreateDatabaseQuestion", resourceCulture);
            }
        }
        
        public static string CreateDatabaseString {
            get {
                return ResourceManager.GetString("CreateDatabaseString", resourceCulture);
            }
        }
        
        public static string CreateDatabaseSucceeded {
            get {
                return ResourceManager.GetString("CreateDatabaseSucceeded", resourceCulture);
            }
        }
        
        /// <summary>
        /// CreatedByString follows CreateDatabaseSucceeded with case ignored. Comparing 'createdb'
        /// with 'createda', 'b' sorts after 'a', so the extra 'd' in 'Created' does not move it
        /// ahead.
        /// </summary>
        public static string CreatedByString {
            get {
                return ResourceManager.GetString("CreatedByString", resourceCulture);
            }
        }
        
        /// <summary>
        /// CreateDestinationFileFailedString sorts after CreatedByString because 'createde' comes
        /// after 'createdb'. CreateDocumentString follows with 'createdo'.
        /// </summary>
        public static string CreateDestinationFileFailedString {
            get {
                return ResourceManager.GetString("CreateDestinationFileFailedString", resourceCulture);
            }
        }
        
        public static string CreateDocumentString {
            get {
                return ResourceManager.GetString("CreateDocumentString", resourceCulture);
            }
        }
        
        /// <summary>
        /// CreatedString and CreatedTimeString sort after CreateDocumentString: 'createds' and
        /// 'createdt' both come after 'createdo'.
        /// </summary>
        public static string CreatedString {
            get {
                return ResourceManager.GetString("CreatedString", resourceCulture);
            }
        }
        
        public static string CreatedTimeString {
            get {
                return ResourceManager.GetString("CreatedTimeString", resourceCulture);
            }
        }
        
        /// <summary>
        /// CreateExamString comes after CreatedTimeString. At the seventh letter, 'e' in 'createe'
        /// sorts after 'd' in 'created'.
        /// </summary>
        public static string CreateExamString {
            get {
                return ResourceManager.GetString("CreateExamString", resourceCulture);
            }
        }
        
        public static string CreateNewAmpSetupString {
            get {
                return ResourceManager.GetString("CreateNewAmpSetupString", resourceCulture);
            }
        }
        
        public static string CreateNewDatabaseString {
            get {
                return ResourceManager.GetString("CreateNewDatabaseString", resourceCulture);
            }
        }
        
        public static string CreateNewPerspectiveString {
            get {
                return ResourceManager.GetString("CreateNewPerspectiveString", resourceCulture);
            }
        }
        
        public static string CreateOrderForActivationString {
            get {
                return ResourceManager.GetString("CreateOrderForActivationString", resourceCulture);
            }
        }
        
        public static string CreatePatientString {
            get {
                return ResourceManager.GetString("CreatePatientString", resourceCulture);
            }
        }
        
        public static string CreateReportErrorString {
            get {
                return ResourceManager.GetString("CreateReportErrorString", resourceCulture);
            }
        }
        
        /// <summary>
        /// CreateReportErrorString and CreateReportString share the stem CreateReport. The full
        /// literal decides which entry is returned, so the shorter name never matches the longer
        /// key.
        /// </summary>
        public static string CreateReportString {
            get {
                return ResourceManager.GetString("CreateReportString", resourceCulture);
            }
        }
        
        public static string CreateString {
            get {
                return ResourceManager.GetString("CreateString", resourceCulture);
            }
        }
        
        public static string CreateUserString {
            get {
                return ResourceManager.GetString("CreateUserString", resourceCulture);
            }
        }
        
        public static string CreateVaultString {
            get {
                return ResourceManager.GetString("CreateVaultString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The four Creating accessors (Cfg, His, Ml, Patient) use abbreviated key segments that
        /// must be reproduced exactly. They sort after CreateVaultString because 'creati' comes
        /// after 'create'.
        /// </summary>
        public static string CreatingCfgDbString {
            get {
                return ResourceManager.GetString("CreatingCfgDbString", resourceCulture);
            }
        }
        
        public static string CreatingHisDbString {
            get {
                return ResourceManager.GetString("CreatingHisDbString", resourceCulture);
            }
        }
        
        public static string CreatingMlDbString {
            get {
                return ResourceManager.GetString("CreatingMlDbString", resourceCulture);
            }
        }
        
        public static string CreatingPatientDbString {
            get {
                return ResourceManager.GetString("CreatingPatientDbString", resourceCulture);
            }
        }
        
        /// <summary>
        /// CriticalError has no 'String' suffix, like several other keys here. Keys follow no
        /// single suffix rule, so a key can't be derived from a pattern and must be read from the
        /// accessor's literal.
        /// </summary>
        public static string CriticalError {
            get {
                return ResourceManager.GetString("CriticalError", resourceCulture);
            }
        }
        
        public static string CurrentArchivePathString {
            get {
                return ResourceManager.GetString("CurrentArchivePathString", resourceCulture);
            }
        }
        
        public static string CurrentCapacityString {
            get {
                return ResourceManager.GetString("CurrentCapacityString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The mixed-case run 'CRCno' is copied into the literal exactly as in the property name,
        /// and the lookup uses that literal verbatim.
        /// </summary>
        public static string CurrentExamDaisyChainCRCnoMatchString {
            get {
                return ResourceManager.GetString("CurrentExamDaisyChainCRCnoMatchString", resourceCulture);
            }
        }
        
        public static string CurrentPageString {
            get {
                return ResourceManager.GetString("CurrentPageString", resourceCulture);
            }
        }
        
        public static string CurrentPerspectiveToolTip {
            get {
                return ResourceManager.GetString("CurrentPerspectiveToolTip", resourceCulture);
            }
        }
        
        public static string CurrentSettingsString {
            get {
                return ResourceManager.GetString("CurrentSettingsString", resourceCulture);
            }
        }
        
        /// <summary>
        /// This long key shares only the stem 'Current' with its neighbours. Its position after
        /// CurrentSettingsString follows from 'currentu' sorting after 'currents'.
        /// </summary>
        public static string CurrentUserNotProperPermissionsOnSqlServerString {
            get {
                return ResourceManager.GetString("CurrentUserNotProperPermissionsOnSqlServerString", resourceCulture);
            }
        }
        
        public static string CurrentWizardStatusString {
            get {
                return ResourceManager.GetString("CurrentWizardStatusString", resourceCulture);
            }
        }
        
        public static string CurrentWorkareaPathString {
            get {
                return ResourceManager.GetString("CurrentWorkareaPathString", resourceCulture);
            }
        }
        
        /// <summary>
        /// CurruptedExamString sorts after CurrentWorkareaPathString because the fifth letters
        /// compare 'u' after 'e'. The literal matches the property name as spelled.
        /// </summary>
        public static string CurruptedExamString {
            get {
                return ResourceManager.GetString("CurruptedExamString", resourceCulture);
            }
        }
        
        public static string CustomerString {
            get {
                return ResourceManager.GetString("CustomerString", resourceCulture);
            }
        }
        
        /// <summary>
        /// CustomString follows CustomerString: after 'custom', 's' sorts after 'e'.
        /// </summary>
        public static string CustomString {
            get {
                return ResourceManager.GetString("CustomString", resourceCulture);
            }
        }
        
        public static string DatabaseActionString {
            get {
                return ResourceManager.GetString("DatabaseActionString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Database accessors from DatabaseActionString to
        /// DatabaseWithSpecifiedNameAlreadyExistsMessage each fetch a separate entry. Only the last
        /// uses a 'Message' suffix, so the suffix is part of its key.
        /// </summary>
        public static string DatabaseConnectionsString {
            get {
                return ResourceManager.GetString("DatabaseConnectionsString", resourceCulture);
            }
        }
        
        public static string DatabaseExistsString {
            get {
                return ResourceManager.GetString("DatabaseExistsString", resourceCulture);
            }
        }
        
        public static string DatabaseHasNoSystemTypeParameterString {
            get {
                return ResourceManager.GetString("DatabaseHasNoSystemTypeParameterString", resourceCulture);
            }
        }
        
        public static string DatabaseNameString {
            get {
                return ResourceManager.GetString("DatabaseNameString", resourceCulture);
            }
        }
        
        public static string DatabaseString {
            get {
                return ResourceManager.GetString("DatabaseString", resourceCulture);
            }
        }
        
        public static string DatabaseTypeString {
            get {
                return ResourceManager.GetString("DatabaseTypeString", resourceCulture);
            }
        }
        
        public static string DatabaseWithSpecifiedNameAlreadyExistsMessage {
            get {
                return ResourceManager.GetString("DatabaseWithSpecifiedNameAlreadyExistsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// DataExportCaptionString sorts after DatabaseWithSpecifiedNameAlreadyExistsMessage
        /// because 'datae' comes after 'datab'. The pair ends with DataExportWarningString, which
        /// is fetched independently.
        /// </summary>
        public static string DataExportCaptionString {
            get {
                return ResourceManager.GetString("DataExportCaptionString", resourceCulture);
            }
        }
        
        public static string DataExportWarningString {
            get {
                return ResourceManager.GetString("DataExportWarningString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DateAndTimeString begins the Date group, which sorts after the Data group because 'date'
        /// comes after 'data'.
        /// </summary>
        public static string DateAndTimeString {
            get {
                return ResourceManager.GetString("DateAndTimeString", resourceCulture);
            }
        }
        
        public static string DateFromString {
            get {
                return ResourceManager.GetString("DateFromString", resourceCulture);
            }
        }
        
        public static string DateOfBirthString {
            get {
                return ResourceManager.GetString("DateOfBirthString", resourceCulture);
            }
        }
        
        public static string DateString {
            get {
                return ResourceManager.GetString("DateString", resourceCulture);
            }
        }
        
        public static string DateToString {
            get {
                return ResourceManager.GetString("DateToString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DaysPartString precedes DayString. After 'days', the next letters are 'p' in 'dayspart'
        /// and 't' in 'daystring', and 'p' sorts first.
        /// </summary>
        public static string DaysPartString {
            get {
                return ResourceManager.GetString("DaysPartString", resourceCulture);
            }
        }
        
        public static string DayString {
            get {
                return ResourceManager.GetString("DayString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DCFilterString follows DayString, which shows the order ignores case. Compared as 'dc'
        /// against 'da', 'c' follows 'a'. By raw character codes, uppercase 'C' would have placed
        /// it before 'Date'.
        /// </summary>
        public static string DCFilterString {
            get {
                return ResourceManager.GetString("DCFilterString", resourceCulture);
            }
        }
        
        public static string DCFilterTypeString {
            get {
                return ResourceManager.GetString("DCFilterTypeString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeblockDCFilterString sorts after DCFilterTypeString because 'deb' comes after 'dcf' at
        /// the second letter ('e' after 'c').
        /// </summary>
        public static string DeblockDCFilterString {
            get {
                return ResourceManager.GetString("DeblockDCFilterString", resourceCulture);
            }
        }
        
        public static string DecreaseFontString {
            get {
                return ResourceManager.GetString("DecreaseFontString", resourceCulture);
            }
        }
        
        public static string DecreaseSensitivityString {
            get {
                return ResourceManager.GetString("DecreaseSensitivityString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Default accessors from here through DefaultValueString each look up their own key. A
        /// new Default entry belongs where its key sorts among them, compared without case.
        /// </summary>
        public static string DefaultApplicationString {
            get {
                return ResourceManager.GetString("DefaultApplicationString", resourceCulture);
            }
        }
        
        public static string DefaultExamTypeString {
            get {
                return ResourceManager.GetString("DefaultExamTypeString", resourceCulture);
            }
        }
        
        public static string DefaultFontString {
            get {
                return ResourceManager.GetString("DefaultFontString", resourceCulture);
            }
        }
        
        public static string DefaultGroupString {
            get {
                return ResourceManager.GetString("DefaultGroupString", resourceCulture);
            }
        }
        
        public static string DefaultImpedanceThresholdString {
            get {
                return ResourceManager.GetString("DefaultImpedanceThresholdString", resourceCulture);
            }
        }
        
        public static string DefaultMontageString {
            get {
                return ResourceManager.GetString("DefaultMontageString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DefaultPagingSpeedString and DefaultPaperspeedString are separate keys that differ at
        /// 'pag' versus 'pap'. Note the lower-case 's' in 'Paperspeed', which the literal keeps as
        /// written.
        /// </summary>
        public static string DefaultPagingSpeedString {
            get {
                return ResourceManager.GetString("DefaultPagingSpeedString", resourceCulture);
            }
        }
        
        public static string DefaultPaperspeedString {
            get {
                return ResourceManager.GetString("DefaultPaperspeedString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DefaultPerspectivesString precedes DefaultPerspectiveString. After the shared
        /// 'perspective', both continue with 's', and the next letters 's' and 't' decide the
        /// order.
        /// </summary>
        public static string DefaultPerspectivesString {
            get {
                return ResourceManager.GetString("DefaultPerspectivesString", resourceCulture);
            }
        }
        
        public static string DefaultPerspectiveString {
            get {
                return ResourceManager.GetString("DefaultPerspectiveString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DefaultPrintRes is another key without a 'String' suffix. Its literal is exactly the
        /// property name.
        /// </summary>
        public static string DefaultPrintRes {
            get {
                return ResourceManager.GetString("DefaultPrintRes", resourceCulture);
            }
        }
        
        public static string DefaultSensitivityString {
            get {
                return ResourceManager.GetString("DefaultSensitivityString", resourceCulture);
            }
        }
        
        public static string DefaultValueString {
            get {
                return ResourceManager.GetString("DefaultValueString", resourceCulture);
            }
        }
        
        public static string DefinitionsString {
            get {
                return ResourceManager.GetString("DefinitionsString", resourceCulture);
            }
        }
        
        public static string DeflectionString {
            get {
                return ResourceManager.GetString("DeflectionString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Delete group pairs many Question and String keys, such as DeleteApplicationQuestion
        /// and DeleteApplicationString. Each pair member is looked up separately, so both stored
        /// entries must exist for both accessors to return text.
        /// </summary>
        public static string DeleteApplicationQuestion {
            get {
                return ResourceManager.GetString("DeleteApplicationQuestion", resourceCulture);
            }
        }
        
        public static string DeleteApplicationString {
            get {
                return ResourceManager.GetString("DeleteApplicationString", resourceCulture);
            }
        }
        
        public static string DeleteAttachementString {
            get {
                return ResourceManager.GetString("DeleteAttachementString", resourceCulture);
            }
        }
        
        public static string DeleteBedQuestion {
            get {
                return ResourceManager.GetString("DeleteBedQuestion", resourceCulture);
            }
        }
        
        public static string DeleteBedString {
            get {
                return ResourceManager.GetString("DeleteBedString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteCachedPatientDataFilesString and DeleteCombinationLabelInUseWarningString sort by
        /// their fifth-word letters ('ca' before 'co').
        /// </summary>
        public static string DeleteCachedPatientDataFilesString {
            get {
                return ResourceManager.GetString("DeleteCachedPatientDataFilesString", resourceCulture);
            }
        }
        
        public static string DeleteCombinationLabelInUseWarningString {
            get {
                return ResourceManager.GetString("DeleteCombinationLabelInUseWarningString", resourceCulture);
            }
        }
        
        public static string DeleteDocumentString {
            get {
                return ResourceManager.GetString("DeleteDocumentString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeletedString sits between DeleteDocumentString and DeleteEnumerationString. Comparing
        /// 'deleted' with 'deletedo', the shorter string sorts first only when it is a prefix, and
        /// here 'deleteds' follows 'deletedo'.
        /// </summary>
        public static string DeletedString {
            get {
                return ResourceManager.GetString("DeletedString", resourceCulture);
            }
        }
        
        public static string DeleteEnumerationString {
            get {
                return ResourceManager.GetString("DeleteEnumerationString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteExamDataError is a prefix of DeleteExamDataErrorCaption below. The lookup matches
        /// the whole key, so this accessor never returns the caption entry.
        /// </summary>
        public static string DeleteExamDataError {
            get {
                return ResourceManager.GetString("DeleteExamDataError", resourceCulture);
            }
        }
        
        public static string DeleteExamDataErrorCaption {
            get {
                return ResourceManager.GetString("DeleteExamDataErrorCaption", resourceCulture);
            }
        }
        
        public static string DeleteExamError {
            get {
                return ResourceManager.GetString("DeleteExamError", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteExamQuestion and DeleteExamQuestionCaption are another prefix pair, each resolving
        /// to its own entry.
        /// </summary>
        public static string DeleteExamQuestion {
            get {
                return ResourceManager.GetString("DeleteExamQuestion", resourceCulture);
            }
        }
        
        public static string DeleteExamQuestionCaption {
            get {
                return ResourceManager.GetString("DeleteExamQuestionCaption", resourceCulture);
            }
        }
        
        public static string DeleteExamString {
            get {
                return ResourceManager.GetString("DeleteExamString", resourceCulture);
            }
        }
        
        public static string DeleteExamTypeQuestion {
            get {
                return ResourceManager.GetString("DeleteExamTypeQuestion", resourceCulture);
            }
        }
        
        public static string DeleteExamTypeString {
            get {
                return ResourceManager.GetString("DeleteExamTypeString", resourceCulture);
            }
        }
        
        /// <summary>
        /// Five accessors share the stem DeleteExamVideo (AuditDescription, ExamIsInUse, Short, the
        /// bare String form and WarningMessage). Each suffix selects a different stored entry.
        /// </summary>
        public static string DeleteExamVideoAuditDescriptionString {
            get {
                return ResourceManager.GetString("DeleteExamVideoAuditDescriptionString", resourceCulture);
            }
        }
        
        public static string DeleteExamVideoExamIsInUseString {
            get {
                return ResourceManager.GetString("DeleteExamVideoExamIsInUseString", resourceCulture);
            }
        }
        
        public static string DeleteExamVideoShortString {
            get {
                return ResourceManager.GetString("DeleteExamVideoShortString", resourceCulture);
            }
        }
        
        public static string DeleteExamVideoString {
            get {
                return ResourceManager.GetString("DeleteExamVideoString", resourceCulture);
            }
        }
        
        public static string DeleteExamVideoWarningMessageString {
            get {
                return ResourceManager.GetString("DeleteExamVideoWarningMessageString", resourceCulture);
            }
        }
        
        public static string DeleteLocalCopyQuestionString {
            get {
                return ResourceManager.GetString("DeleteLocalCopyQuestionString", resourceCulture);
            }
        }
        
        /// <summary>
        /// Eleven accessors from here through DeleteLocalExamDataWarningString share the stem
        /// DeleteLocalExamData. A typo in any suffix still compiles but fetches a different entry,
        /// or none that matches.
        /// </summary>
        public static string DeleteLocalExamDataAnotherTaskString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataAnotherTaskString", resourceCulture);
            }
        }
        
        public static string DeleteLocalExamDataButtonString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataButtonString", resourceCulture);
            }
        }
        
        public static string DeleteLocalExamDataConfirmButtonString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataConfirmButtonString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteLocalExamDataConfirmIdString and DeleteLocalExamDataConfirmButtonString differ
        /// only in their last segment, and both are independent lookups.
        /// </summary>
        public static string DeleteLocalExamDataConfirmIdString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataConfirmIdString", resourceCulture);
            }
        }
        
        public static string DeleteLocalExamDataFullAccessTooltipString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataFullAccessTooltipString", resourceCulture);
            }
        }
        
        public static string DeleteLocalExamDataStartingTaskString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataStartingTaskString", resourceCulture);
            }
        }
        
        public static string DeleteLocalExamDataString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three Task keys (Cancelled, Failed, NoStart) follow DeleteLocalExamDataString
        /// because 'datat' sorts after 'datas'.
        /// </summary>
        public static string DeleteLocalExamDataTaskCancelledString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataTaskCancelledString", resourceCulture);
            }
        }
        
        public static string DeleteLocalExamDataTaskFailedString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataTaskFailedString", resourceCulture);
            }
        }
        
        public static string DeleteLocalExamDataTaskNoStartString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataTaskNoStartString", resourceCulture);
            }
        }
        
        public static string DeleteLocalExamDataWarningString {
            get {
                return ResourceManager.GetString("DeleteLocalExamDataWarningString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteLocalFilesFailedRebootNeededString sorts after the DeleteLocalExamData group
        /// because 'deletelocalf' comes after 'deletelocale'.
        /// </summary>
        public static string DeleteLocalFilesFailedRebootNeededString {
            get {
                return ResourceManager.GetString("DeleteLocalFilesFailedRebootNeededString", resourceCulture);
            }
        }
        
        public static string DeletePatientString {
            get {
                return ResourceManager.GetString("DeletePatientString", resourceCulture);
            }
        }
        
        public static string DeleteReportAttachementQuestion {
            get {
                return ResourceManager.GetString("DeleteReportAttachementQuestion", resourceCulture);
            }
        }
        
        public static string DeleteReportAttachementString {
            get {
                return ResourceManager.GetString("DeleteReportAttachementString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteReportFieldBodyError, DeleteReportFieldCaptionError and DeleteReportFieldQuestion
        /// are three separate keys with a shared stem, each fetched on its own read.
        /// </summary>
        public static string DeleteReportFieldBodyError {
            get {
                return ResourceManager.GetString("DeleteReportFieldBodyError", resourceCulture);
            }
        }
        
        public static string DeleteReportFieldCaptionError {
            get {
                return ResourceManager.GetString("DeleteReportFieldCaptionError", resourceCulture);
            }
        }
        
        public static string DeleteReportFieldQuestion {
            get {
                return ResourceManager.GetString("DeleteReportFieldQuestion", resourceCulture);
            }
        }
        
        public static string DeleteReportResultQuestion {
            get {
                return ResourceManager.GetString("DeleteReportResultQuestion", resourceCulture);
            }
        }
        
        public static string DeleteReportResultString {
            get {
                return ResourceManager.GetString("DeleteReportResultString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteReportString follows DeleteReportResultString because 'deletereports' sorts after
        /// 'deletereportr'.
        /// </summary>
        public static string DeleteReportString {
            get {
                return ResourceManager.GetString("DeleteReportString", resourceCulture);
            }
        }
        
        public static string DeleteReportTypeQuestion {
            get {
                return ResourceManager.GetString("DeleteReportTypeQuestion", resourceCulture);
            }
        }
        
        public static string DeleteReportTypeString {
            get {
                return ResourceManager.GetString("DeleteReportTypeString", resourceCulture);
            }
        }
        
        public static string DeleteRetrievedString {
            get {
                return ResourceManager.GetString("DeleteRetrievedString", resourceCulture);
            }
        }
        
        public static string DeleteRoleQuestion {
            get {
                return ResourceManager.GetString("DeleteRoleQuestion", resourceCulture);
            }
        }
        
        public static string DeleteRoleString {
            get {
                return ResourceManager.GetString("DeleteRoleString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteSelectedEventsString, DeleteSelectedItemQuestion, DeleteSelectedItemString and
        /// DeleteSelectedPatientString are ordered by the word after 'Selected' ('e', 'i', 'i',
        /// 'p').
        /// </summary>
        public static string DeleteSelectedEventsString {
            get {
                return ResourceManager.GetString("DeleteSelectedEventsString", resourceCulture);
            }
        }
        
        public static string DeleteSelectedItemQuestion {
            get {
                return ResourceManager.GetString("DeleteSelectedItemQuestion", resourceCulture);
            }
        }
        
        public static string DeleteSelectedItemString {
            get {
                return ResourceManager.GetString("DeleteSelectedItemString", resourceCulture);
            }
        }
        
        public static string DeleteSelectedPatientString {
            get {
                return ResourceManager.GetString("DeleteSelectedPatientString", resourceCulture);
            }
        }
        
        public static string DeleteString {
            get {
                return ResourceManager.GetString("DeleteString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteTheSelectedExamString sorts after DeleteString: 'deletet' comes after 'deletes'.
        /// </summary>
        public static string DeleteTheSelectedExamString {
            get {
                return ResourceManager.GetString("DeleteTheSelectedExamString", resourceCulture);
            }
        }
        
        public static string DeleteTrendString {
            get {
                return ResourceManager.GetString("DeleteTrendString", resourceCulture);
            }
        }
        
        public static string DeleteUserGroupQuestion {
            get {
                return ResourceManager.GetString("DeleteUserGroupQuestion", resourceCulture);
            }
        }
        
        public static string DeleteUserGroupString {
            get {
                return ResourceManager.GetString("DeleteUserGroupString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteUserQuestion sorts after DeleteUserGroupString because 'deleteuserq' comes after
        /// 'deleteuserg'.
        /// </summary>
        public static string DeleteUserQuestion {
            get {
                return ResourceManager.GetString("DeleteUserQuestion", resourceCulture);
            }
        }
        
        public static string DeleteUserString {
            get {
                return ResourceManager.GetString("DeleteUserString", resourceCulture);
            }
        }
        
        public static string DeleteWorkflowStateQuestion {
            get {
                return ResourceManager.GetString("DeleteWorkflowStateQuestion", resourceCulture);
            }
        }
        
        public static string DeleteWorkflowStateString {
            get {
                return ResourceManager.GetString("DeleteWorkflowStateString", resourceCulture);
            }
        }
        
        public static string DemographicsString {
            get {
                return ResourceManager.GetString("DemographicsString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The uppercase run in this key is kept verbatim in the literal, and the lookup uses it as
        /// written.
        /// </summary>
        public static string DemonstrationFENVEZAFromFileString {
            get {
                return ResourceManager.GetString("DemonstrationFENVEZAFromFileString", resourceCulture);
            }
        }
        
        public static string DeniedString {
            get {
                return ResourceManager.GetString("DeniedString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeniedUserGroupsString follows DeniedString: after 'denied', 'u' sorts after 's'.
        /// </summary>
        public static string DeniedUserGroupsString {
            get {
                return ResourceManager.GetString("DeniedUserGroupsString", resourceCulture);
            }
        }
        
        public static string DescriptionString {
            get {
                return ResourceManager.GetString("DescriptionString", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three Desktop keys are looked up independently. Editing one of their texts has no
        /// effect on the others.
        /// </summary>
        public static string DesktopFinalStepInfoString {
            get {
                return ResourceManager.GetString("DesktopFinalStepInfoString", resourceCulture);
            }
        }
        
        public static string DesktopPatientServerConfigInfoString {
            get {
                return ResourceManager.GetString("DesktopPatientServerConfigInfoString", resourceCulture);
            }
        }
        
        public static string DesktopWizardAutoPageToolTipString {
            get {
                return ResourceManager.GetString("DesktopWizardAutoPageToolTipString", resourceCulture);
            }
        }
        
        public static string DetectionString {
            get {
                return ResourceManager.GetString("DetectionString", resourceCulture);
            }
        }
        
        public static string DetrendString {
            get {
                return ResourceManager.GetString("DetrendString", resourceCulture);
            }
        }
        
        public static string DeviceNotFoundOnUSBMessageString {
            get {
                return ResourceManager.GetString("DeviceNotFoundOnUSBMessageString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DifferentAmp is a prefix of DifferentAmpSampleSize. Each resolves to its own entry
        /// because the lookup compares whole keys.
        /// </summary>
        public static string DifferentAmp {
            get {
                return ResourceManager.GetString("DifferentAmp", resourceCulture);
            }
        }
        
        public static string DifferentAmpSampleSize {
            get {
                return ResourceManager.GetString("DifferentAmpSampleSize", resourceCulture);
            }
        }
        
        public static string DifferentPolarityString {
            get {
                return ResourceManager.GetString("DifferentPolarityString", resourceCulture);
            }
        }
        
        public static string DisabledString {
            get {
                return ResourceManager.GetString("DisabledString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DiscardChangesString precedes DiscardString because 'discardc' sorts before 'discards'.
        /// </summary>
        public static string DiscardChangesString {
            get {
                return ResourceManager.GetString("DiscardChangesString", resourceCulture);
            }
        }
        
        public static string DiscardString {
            get {
                return ResourceManager.GetString("DiscardString", resourceCulture);
            }
        }
        
        public static string DisconnectArchiveString {
            get {
                return ResourceManager.GetString("DisconnectArchiveString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DisconnectedArchiveLocationsString and DisconnectedString follow DisconnectArchiveString
        /// because, after 'disconnect', 'e' sorts after 'a'.
        /// </summary>
        public static string DisconnectedArchiveLocationsString {
            get {
                return ResourceManager.GetString("DisconnectedArchiveLocationsString", resourceCulture);
            }
        }
        
        public static string DisconnectedString {
            get {
                return ResourceManager.GetString("DisconnectedString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DisconnectExistingArchiveBeforeCreatingNewString follows DisconnectedString. After
        /// 'disconnecte', 'x' sorts after 'd'.
        /// </summary>
        public static string DisconnectExistingArchiveBeforeCreatingNewString {
            get {
                return ResourceManager.GetString("DisconnectExistingArchiveBeforeCreatingNewString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DisconnectString closes the group because 'disconnects' sorts after 'disconnecte'.
        /// </summary>
        public static string DisconnectString {
            get {
                return ResourceManager.GetString("DisconnectString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DisplayLiveFENVEZAString keeps its uppercase run as written, like
        /// DemonstrationFENVEZAFromFileString. Each is a separate key.
        /// </summary>
        public static string DisplayLiveFENVEZAString {
            get {
                return ResourceManager.GetString("DisplayLiveFENVEZAString", resourceCulture);
            }
        }
        
        public static string DisplayMessagesString {
            get {
                return ResourceManager.GetString("DisplayMessagesString", resourceCulture);
            }
        }
        
        public static string DisplayNameString {
            get {
                return ResourceManager.GetString("DisplayNameString", resourceCulture);
            }
        }
        
        public static string DisplayNumericalString {
            get {
                return ResourceManager.GetString("DisplayNumericalString", resourceCulture);
            }
        }
        
        public static string DisplayPatientInformationString {
            get {
                return ResourceManager.GetString("DisplayPatientInformationString", resourceCulture);
            }
        }
        
        public static string DisplayPositionString {
            get {
                return ResourceManager.GetString("DisplayPositionString", resourceCulture);
            }
        }
        
        public static string DisplayScalingString {
            get {
                return ResourceManager.GetString("DisplayScalingString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DisplaySizeNotSetError uses an 'Error' suffix among 'String' neighbours. It still sorts
        /// by letters: 'displays' follows 'displayp'.
        /// </summary>
        public static string DisplaySizeNotSetError {
            get {
                return ResourceManager.GetString("DisplaySizeNotSetError", resourceCulture);
            }
        }
        
        /// <summary>
        /// The DisplayType accessors (Numerical, the bare String form, TraceAndNumerical, Trace)
        /// are four separate entries. DisplayTypeTraceAndNumericalString sorts before
        /// DisplayTypeTraceString because 'tracea' comes before 'traces'.
        /// </summary>
        public static string DisplayTypeNumericalString {
            get {
                return ResourceManager.GetString("DisplayTypeNumericalString", resourceCulture);
            }
        }
        
        public static string DisplayTypeString {
            get {
                return ResourceManager.GetString("DisplayTypeString", resourceCulture);
            }
        }
        
        public static string DisplayTypeTraceAndNumericalString {
            get {
                return ResourceManager.GetString("DisplayTypeTraceAndNumericalString", resourceCulture);
            }
        }
        
        public static string DisplayTypeTraceString {
            get {
                return ResourceManager.GetString("DisplayTypeTraceString", resourceCulture);
            }
        }
        
        public static string DistributorString {
            get {
                return ResourceManager.GetString("DistributorString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DoesNotReachLicenseServerString falls between DistributorString and the Domain group
        /// because 'doe' sorts after 'dis' and before 'dom'.
        /// </summary>
        public static string DoesNotReachLicenseServerString {
            get {
                return ResourceManager.GetString("DoesNotReachLicenseServerString", resourceCulture);
            }
        }
        
        public static string DomainConnectionString {
            get {
                return ResourceManager.GetString("DomainConnectionString", resourceCulture);
            }
        }
        
        public static string DomainNameString {
            get {
                return ResourceManager.GetString("DomainNameString", resourceCulture);
            }
        }
        
        public static string DomainServiceLocationString {
            get {
                return ResourceManager.GetString("DomainServiceLocationString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DomainURLString follows DomainServiceLocationString because 'domainu' sorts after
        /// 'domains'. The uppercase 'URL' is kept exactly in the literal.
        /// </summary>
        public static string DomainURLString {
            get {
                return ResourceManager.GetString("DomainURLString", resourceCulture);
            }
        }
        
        public static string DomainUserAuthenticationString {
            get {
                return ResourceManager.GetString("DomainUserAuthenticationString", resourceCulture);
            }
        }
        
        /// <summary>
        /// DomainUserString follows DomainUserAuthenticationString because, after 'domainuser', 's'
        /// sorts after 'a'. Like every accessor here, it returns whatever the lookup yields for its
        /// key at the current resourceCulture.
        /// </summary>
        public static string DomainUserString {
            get {
                return ResourceManager.GetString("DomainUserString", resourceCulture);
            }
        }
    }
}
