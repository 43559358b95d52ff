/*
 * Holds fixed Guid identifiers for task types. Each is a static property that parses its literal
 * on every read and returns a Guid with the same value, and two predicates single out specific
 * ids. Guid equality compares values, so an id read here equals one stored or received elsewhere
 * whatever letter case or braces its literal uses. Many ids come in pairs where the second name
 * ends in Local; as far as this code goes, the two are unrelated values, and each predicate tests
 * exactly one id.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public static class FixedTaskTypes
    {
        /// <summary>
        /// Lower-case, upper-case and braced literals all parse through the Guid string
        /// constructor, so the way a literal is written does not affect comparisons.
        /// </summary>
        public static Guid Archive { get { return new Guid("7008d554-fbe8-42b6-8102-349ac0145899"); } }
        public static Guid ArchiveLocal { get { return new Guid("D37408C9-F7B3-4850-82B6-C5A54A21ACC4"); } }
        public static Guid Restore { get { return new Guid("C5770377-94A4-45A4-A4EC-DE50A8E6FAF9"); } }
        public static Guid RestoreLocal { get { return new Guid("9B0A8C7E-7B4F-45A6-893A-F28A4F412233"); } }
        public static Guid DeleteExamData { get { return new Guid("D58816DA-A753-45E9-8137-1BB59EB116E7"); } }
        // Hybrid LTM: Convert old file formats to latest versions
        public static Guid ConvertFileFormat { get { return new Guid("9EC05631-C4CE-41CD-A8B8-835CD2182309"); } }
        /// <summary>
        /// The Local variants are separate ids; a check written against ConvertFileFormat does not
        /// match ConvertFileFormatLocal.
        /// </summary>
        public static Guid ConvertFileFormatLocal { get { return new Guid("2FA3BBB6-23CD-4B3A-91B6-A172FF8A1B7F"); } }
        public static Guid GenerateMatrices { get { return new Guid("E4595999-B141-4180-AAD6-598EA217236A"); } }
        
        public static Guid PruneExam { get { return new Guid("CA984312-6486-456F-9D37-F0A742D8CEAB"); } }
        public static Guid PruneExamLocal { get { return new Guid("7CB89030-9779-40AF-A047-4D0B2BBCBCFC"); } }

        public static Guid EncodeVideoFiles { get { return new Guid("1A25BEB1-BA2D-44F3-A94B-46926C0B1A00"); } }
        public static Guid CleanUpAuditTrailRecords { get { return new Guid("0063DF90-42C7-4140-A84F-7967A7CBED79"); } }
        public static Guid RebuildIndexes { get { return new Guid("CEF2F912-4E44-4DDD-82FF-305801287CE2"); } }
        public static Guid ExamAccessCleanUp { get { return new Guid("29BD9789-80F3-41B9-8463-07104F3EE0CF"); } }

        public static Guid ImportTestsFromTAUG { get { return new Guid("DA5CFADC-911E-4CAD-A3A4-67A4566FC433"); } }

        public static Guid MoveExam { get { return new Guid("DCB1C680-E895-402A-897B-6749E7E717F8"); } }

        /// <summary>
        /// This differs from MoveExam only in the final hex digit but is a distinct value, since
        /// Guid equality compares all sixteen bytes.
        /// </summary>
        public static Guid MoveExamLocal { get { return new Guid("DCB1C680-E895-402A-897B-6749E7E717F9"); } }

        public static Guid UpdateVideoSync { get { return new Guid("ADEC01B7-6C24-4C62-BED8-EE37EC5BCD6E"); } }

        public static Guid PostUpgradeToOneOneTask { get { return new Guid("143375C8-4178-49AE-B9AC-52EDAC6896ED");}}
        public static Guid PostProcessImportedDataTask { get { return new Guid("60DBD170-8E3A-4400-8444-6E2651E5D98A");}}
        public static Guid PostProcessImportedDataTaskLocal { get { return new Guid("7ED80BFF-218C-4B8D-8BE6-5F1FB6004FFB");}}
        public static Guid UnzipTask { get { return new Guid("DF9F4A98-FF00-416D-B12A-664FDD85D18E");}}

        public static Guid AutomaticSleepStaging { get { return new Guid("94E3F49A-F831-4E36-A945-6909F170EA34"); } }

        /// <summary>
        /// The three spike-and-seizure ids are separate task types; nothing here maps one to
        /// another.
        /// </summary>
        public static Guid DefaultSpikeAndSeizureTask { get { return new Guid("83E3FCF8-2E45-4667-BE77-3FF9D7F3DA9F");}}
        public static Guid PersystSpikeAndSeizureTask { get { return new Guid("14BEAB3D-B8E6-4DDD-B54F-C90D1C8FB8EF");}}
        public static Guid OptimaSpikeAndSeizureTask { get { return new Guid("E18BFD7D-96C8-494E-90E5-4766DFAE20F4");}}

        public static Guid MarkVideoIndicatorTask { get { return new Guid("0905B045-1D6E-4912-AF8D-1CFEE10AEEAC");}}

        public static Guid RetriveArchivedDataTask { get { return new Guid("67C179FD-9D29-4E08-9730-82D70596561F"); } }
        public static Guid DeleteRetrievedDataTask { get { return new Guid("E19EC599-99A4-4CFF-99BA-8445C8519A21"); } }
        public static Guid DeleteLocalCopiesTask { get { return new Guid("0AD2BAB8-E4D6-44D4-BAE6-74249EA6B5B4"); } }

        /// <summary>
        /// The braced form yields the same value as the unbraced form of the same digits would.
        /// </summary>
        public static Guid UpdateTrackitVideoSyncToOnePointOne { get { return new Guid("{2AAA7744-654C-452B-ABBD-8B40E899B73C}"); } }
        public static Guid UpdateReportLocationsToOnePointOne { get { return new Guid("82E4F19E-9287-4ED9-A97A-FF37C1EF12D8"); } } 
        public static Guid Export { get { return new Guid("0B79C84C-59CC-4766-8C07-6490E192010A"); } }
        public static Guid ExportLocal { get { return new Guid("02116BC1-0F15-4781-A692-C2064F3B54DB"); } }
        public static Guid ExportSelfContained { get { return new Guid("{EB799554-9935-4ABB-8DB2-A4155DFC1A19}"); } }
        public static Guid ExportSelfContainedLocal { get { return new Guid("{930797DB-6C28-439B-B9CF-B5F0DDF14EA7}"); } }
        public static Guid CleanExportFolder { get { return new Guid("1C2346F1-9BD2-4BF7-972C-CF278897885D"); } }
        public static Guid McDementiaTask {get {return new Guid("01847A06-3B37-4DDA-A2D2-F150493597F5" ); } }
        public static Guid SaveAsTask { get { return new Guid("4529FD5D-2C51-4726-9A46-D5EEC0432903" ); } }
        public static Guid SaveAsTaskLocal { get { return new Guid("74125509-6661-441B-BFAD-9E3AB828138B"); } }
        public static Guid GenerateExamDataVerificationInfo { get { return new Guid("1687EAAC-0FCD-410E-A5B9-24CD99AF97E9"); } }

        /// <summary>
        /// IsAcquireOnlyTaskType returns false for this id, because it tests only
        /// DeleteLocalExamData.
        /// </summary>
        public static Guid VerifyAndDeleteLocalExamData { get { return new Guid("DA906364-FA0A-4E9E-B422-78EC25121734"); } }
        
        public static Guid CleanUpExamDataVerificationFailed { get { return new Guid("E730D72B-F8A1-4CFF-94B3-115662A0F327"); } }

        /// <summary>
        /// PruneAndArchive is its own id, not a combination of PruneExam and Archive, so a check
        /// for either of those does not match it.
        /// </summary>
        public static Guid PruneAndArchive { get { return new Guid("56154302-781D-4891-9AF0-433A71414F83"); } }
        public static Guid MergeExamsTask { get { return new Guid("3A1CE7D5-4CA5-40D1-AD96-AB144FE9F875"); } }

        public static Guid DeleteLocalExamData { get { return new Guid("CED3E999-9217-4FA7-AD3E-A0FE6784A27C"); } }
        public static Guid SendUsageForUnarchivedExams { get { return new Guid("4B3D03B5-578D-4B99-9BD5-A7298EDE8267"); } }
        public static Guid ChargeSiteStorageTask { get { return new Guid("2F5B9C58-BC87-4B9A-9F6C-686F6C3C86C1"); } }
        public static Guid DeleteVideoTask { get { return new Guid("548B6F37-DDE0-4225-96DD-C29FD70A871C"); } }

        public static Guid AutomaticAssignmentForMonitoringTask { get { return new Guid("FFB931EE-C2AB-4022-8249-A3C51C8D2F43"); } }
        public static Guid ConnectivityAnalysisTask { get { return new Guid("590200B6-ECCE-43B0-B6C6-20A8CE099E2F"); } }

        public static Guid FENVEZAInterpreterTask { get { return new Guid("9311E890-24E5-4A01-9EB0-FBBB6702209B"); } }

        public static Guid ConvertVideoTask { get { return new Guid("61316d0c-6cf7-4a66-8ceb-79e953e69e68"); } }
        public static Guid ConvertVideoSegmentTask { get { return new Guid("CA4995FF-CDEE-4432-B6B1-B6ABD7E1376C"); } }    
        public static Guid CalculateExamBillingTask { get { return new Guid("F1A9627E-6542-41F3-80DD-94039E7C6445"); } }    

        /// <summary>
        /// returns true if a task that is completed, couldbe due to failure or not, should
        /// show baloon messages
        /// </summary>
        public static bool ShowBalloonMessageForCompletedTask(Guid fixedTaskTypeId)
        {
            // Only PostProcessImportedDataTask is excluded; every other id returns true, including
            // PostProcessImportedDataTaskLocal, ids not defined here and Guid.Empty.
            if (fixedTaskTypeId == PostProcessImportedDataTask)
                return false;
            return true;
        }

        /// <summary>
        /// returns ture if this task must only run on a acquire machine (a local task)
        /// </summary>
        public static bool IsAcquireOnlyTaskType(Guid taskTypeId)
        {
            // Only DeleteLocalExamData counts; other ids with Local names, such as ArchiveLocal or
            // DeleteLocalCopiesTask, return false here.
            if (taskTypeId == DeleteLocalExamData)
                return true;
            return false;
        }
    }
}
