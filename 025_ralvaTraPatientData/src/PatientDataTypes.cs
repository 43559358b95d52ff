/*
 * Gives a readable name to each of a fixed set of GUIDs that identify categories of patient data,
 * such as users, beds, report fields and sites. The GUID-to-name table is filled on the first call
 * to DataTypeToString rather than at type load. Any GUID outside the set is returned as its own
 * standard text form instead of a name.
 */
using System;
using System.Collections.Generic;

namespace ralvaTra.Patient.Data
{
    public static class PatientDataTypes
    {
        /// <summary>
        /// Each GUID is fixed in source, so it stays the same across runs and can be stored and
        /// compared later; the 23 values here are the only keys the name table ever receives.
        /// </summary>
        public static readonly Guid Users   = new Guid("9DF4CB99-867C-4496-8896-CCC0DDFE1A5E");
        public static readonly Guid Modalities = new Guid("B352C250-9E61-4622-A0C2-DCC38F43B5D2");
        public static readonly Guid UserGroups = new Guid("25451D0D-3338-4E21-AD7D-29300DBAF965");
        public static readonly Guid Roles = new Guid("EE5384D8-32A9-4DB2-84A0-D2D3EC095F25");
        public static readonly Guid ExamTypes = new Guid("408B9765-E979-439A-A872-7A97AC8C411C");
        public static readonly Guid Perspectives = new Guid("E20CEA20-0896-4458-9E73-47BF746D7A19");
        public static readonly Guid WorkflowStates = new Guid("3B3B5F4D-8CB8-48E4-868E-13E3D43A06FE");
        public static readonly Guid Beds = new Guid("F838B4B8-2EB2-47EA-8C99-D03B4A40CF45");
        public static readonly Guid Applications = new Guid("A25462BF-71E2-40A8-8950-18632E343064");
        public static readonly Guid ApplicationTypes = new Guid("26974D0D-CE02-45AE-8B1D-7A7577C2B122");
        public static readonly Guid ReportTypes = new Guid("F01827A0-7B67-4F27-8D20-3597A5C32DF7");
        public static readonly Guid ReportSections = new Guid("EBF6DB7A-8B6F-430A-9260-65A0A9C2A303");
        public static readonly Guid ReportFields = new Guid("8CB4210E-9877-4236-99C5-DFCE85F1B915");
        public static readonly Guid AuditTrailTypes = new Guid("CC90AE42-50A7-4A75-BC94-7E8345D824DB");
        public static readonly Guid AuditActions = new Guid("838277CA-6282-4E19-B8D7-74F02F3A8F5F");
        public static readonly Guid ReportValuesTypes = new Guid("A5F9E3FD-A041-4D96-8E18-D60F88805339");
        public static readonly Guid ReportCalculators = new Guid("8C8C81AF-4003-42B1-98BA-790AC44A1EC9");
        public static readonly Guid ReportTypeImages = new Guid("66886D88-5862-4970-A4DE-B148E2C4F796");
        public static readonly Guid FileFormats = new Guid("01770F3F-660D-4A6D-945D-D13A10CAB1D8");
        public static readonly Guid Models = new Guid("C39FCD39-59FF-4130-BA25-4FD8B1FBEDD0");
        public static readonly Guid ClassificationTypes = new Guid("91305C2B-F300-4FA3-9646-8B389D0C0928");
        public static readonly Guid PopulatedWorkflowStates = new Guid("1C11F3F1-1E90-41D5-9657-10771E2C9486");
        public static readonly Guid Sites = new Guid("1EA341BE-C390-47D4-9917-7423FD7C1586");
        /// <summary>
        /// Starts empty and stays empty until DataTypeToString first runs, which makes an empty
        /// table mean "not yet filled".
        /// </summary>
        public static Dictionary<Guid,string> _dataType2string = new Dictionary<Guid, string>();
 
        /// <summary>
        /// Clear comes first so that a second call rebuilds the table instead of throwing
        /// ArgumentException when Add meets a key that is already present. Each entry maps a GUID
        /// to the text of its own field name, giving 23 entries in total.
        /// </summary>
        public static void _initDictionary()
        {
            _dataType2string.Clear();
            _dataType2string.Add(Users, "Users");
            _dataType2string.Add(Modalities, "Modalities");
            _dataType2string.Add(UserGroups, "UserGroups");
            _dataType2string.Add(Roles, "Roles");
            _dataType2string.Add(ExamTypes, "ExamTypes");
            _dataType2string.Add(Perspectives, "Perspectives");
            _dataType2string.Add(WorkflowStates, "WorkflowStates");
            _dataType2string.Add(Beds, "Beds");
            _dataType2string.Add(Applications, "Applications");
            _dataType2string.Add(ApplicationTypes, "ApplicationTypes");
            _dataType2string.Add(ReportTypes, "ReportTypes");
            _dataType2string.Add(ReportSections, "ReportSections");
            _dataType2string.Add(ReportFields, "ReportFields");
            _dataType2string.Add(AuditTrailTypes, "AuditTrailTypes");
            _dataType2string.Add(AuditActions, "AuditActions");
            _dataType2string.Add(ReportValuesTypes, "ReportValuesTypes");
            _dataType2string.Add(ReportCalculators, "ReportCalculators");
            _dataType2string.Add(ReportTypeImages, "ReportTypeImages");
            _dataType2string.Add(FileFormats, "FileFormats");
            _dataType2string.Add(Models, "Models");
            _dataType2string.Add(ClassificationTypes, "ClassificationTypes");
            _dataType2string.Add(PopulatedWorkflowStates, "PopulatedWorkflowStates");
            _dataType2string.Add(Sites, "Sites");

        }
        
        public static string DataTypeToString(Guid dataType) 
        {
            // Locking on the dictionary itself lets only one thread test and fill the table at a
            // time, so concurrent first calls cannot both run the Add sequence.
            lock (_dataType2string)
            {
                // Once filled, Count is 23, so later calls skip the fill.
                if (_dataType2string.Count == 0)
                {
                    _initDictionary();
                }
            }
            // The lookup runs after the lock is released and only reads the table.
            if (_dataType2string.ContainsKey(dataType))
            {
                return _dataType2string[dataType];
            }
            // A GUID with no entry is returned in Guid's default lowercase, hyphenated
            // 36-character form rather than null or an exception. For example, passing Beds
            // returns "Beds", while any other GUID returns its digits.
            return dataType.ToString();
        }

    }
}
