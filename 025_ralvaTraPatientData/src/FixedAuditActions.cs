/*
 * Holds fixed GUID identifiers for audited actions on exams, patients, attachments, reports,
 * archive retrieval, login attempts, users, permissions, local exam data, exam video and visit
 * sites. IsAccess tells whether an identifier is one of the read-access actions. Each property
 * builds a new Guid from its literal on every read, so callers compare identifiers by value, and
 * changing a literal changes the identity that action is matched by.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public static class FixedAuditActions
    {
        public static Guid CreateExam
        {
            // No instance is cached; the literal is parsed again on each call, so every call
            // yields an equal but separately built value.
            get { return new Guid("8377BA87-39DF-441C-A394-E8C9A7E260FC"); }
        }

        public static Guid DeleteExam
        {
            get { return new Guid("89C8E21A-9FD1-49AA-BA98-4DBDB7D3FF31"); }
        }

        public static Guid UpdateExam
        {
            get { return new Guid("5E2A0D9D-EDC3-4E17-B559-37B107D196BB"); }
        }

        public static Guid EmailExamAccess
        {
            get { return new Guid("D4071109-DCB5-4CA2-9919-D2C2E18F38C9"); }
        }
        
        public static Guid AccessExam
        {
            get { return new Guid("27C88F8C-2883-4741-9360-EE10D95C9BCC"); }
        }

        public static Guid ExportExam
        {
            get { return new Guid("4F8D4D5B-59BF-4EE7-AAAC-A560C295DAC8"); }
        }

        public static Guid RemoteControlExam
        {
            get { return new Guid("A6D8E91D-C516-4AC8-BD61-891BEB58673B"); }
        }

        public static Guid PruneExam
        {
            get { return new Guid("CADA0580-1992-436F-8005-2BA04A30ED08"); }
        }

        public static Guid OpenExam
        {
            get { return new Guid("6675FF74-5247-4927-A446-8589DB684457"); }
        }

        public static Guid UploadExam
        {
            get { return new Guid("C1F41DD0-9E4F-4513-A931-B26C4A955668"); }
        }

        public static Guid CreatePatient
        {
            get { return new Guid("017D3B47-FFCA-4F0D-8E05-4956723A2965"); }
        }

        public static Guid UpdatePatient
        {
            get { return new Guid("07D3D0A3-1B32-4F4A-BE2C-D19CDBCDF404"); }
        }
        
        public static Guid AccessPatient
        {
            get { return new Guid("611FBB69-78C4-42D0-B039-0E6952CEE667"); }
        }

        public static Guid DeletePatient
        {
            get { return new Guid("6476F3C5-9B7F-4DC8-B2F6-02F944552214"); }
        }

        public static Guid CreateAttachement
        {
            get { return new Guid("55F67011-384B-4586-9332-43048249EA16"); }
        }

        public static Guid AccessAttachement
        {
            get { return new Guid("EA611117-26C4-425A-A94D-D54DBE6B85BC"); }
        }

        public static Guid DeleteAttachement
        {
            get { return new Guid("436A1668-ECFD-4377-AFE5-F978CE381E8B"); }
        }

        public static Guid ModifyAttachement
        {
            get { return new Guid("9F291B86-59E1-4959-B5DA-C80C411281B8"); }
        }

        public static Guid CreateReport
        {
            get { return new Guid("23B20569-8F93-4468-B283-77F3477738CB"); }
        }

        public static Guid UpdateReport
        {
            get { return new Guid("34C68C27-EFE8-4556-A671-90DA0AF5BE6D"); }
        }

        public static Guid AccessReport
        {
            get { return new Guid("E7F75FD0-434A-4A79-9838-27E8FACFFA70"); }
        }

        public static Guid DeleteReport
        {
            get { return new Guid("716B0926-933E-4A05-AAD1-3E8509B2A519"); }
        }

        public static Guid PublishReport
        {
            get { return new Guid("817FB6BA-5685-4046-ABB7-DA5AF4ADCAB9"); }
        }

        /// <summary>
        /// This identifier and the next one cover archived exam data: one for retrieving it, one
        /// for deleting what was retrieved.
        /// </summary>
        public static Guid RetrieveArchived
        {
            get { return new Guid("9FEF477B-FE98-4735-A668-C703E4F101CF"); }
        }

        public static Guid DeleteRetrieved
        {
            get { return new Guid("34634C1D-CFDE-40C9-8DB1-3E6D6FDA33FE"); }
        }

        /// <summary>
        /// Like the other members this is a Guid, despite the name, and it is compared the same
        /// way.
        /// </summary>
        public static Guid IncorrectPasswordLoginAttemptString
        {
            get { return new Guid("C277EF21-DF52-47D6-8B5C-752E6C0963AC"); }
        }

        public static Guid LockedUserLoginAttemptString
        {
            get { return new Guid("613AEED2-DE77-4F2C-8695-F8DCA4A5DB0A"); }
        }
        
        public static Guid CreateUser
        {
            get { return new Guid("BF26ED4B-C970-4042-A474-69963ADCABCB"); }
        }

        public static Guid ModifyPermission
        {
            get { return new Guid("F3F495B8-7606-4557-B6B6-58F8DBA6E02C"); }
        }

        /// <summary>
        /// Separate from DeleteExam, so deleting local exam data and deleting an exam are audited
        /// under different identifiers.
        /// </summary>
        public static Guid DeleteLocalExamData
        {
            get { return new Guid("D65FA19E-B3DC-434E-8CF1-8CF470472D8C"); }
        }

        public static Guid FetchExam
        {
            get { return new Guid("B1CC9838-90E9-4FB6-81EE-D8518AC401B3"); }
        }
            
        public static Guid DeleteExamVideo
        {
            get { return new Guid("4B104B2C-6062-4BA9-9FD7-03AEEE2782BE"); }
        }

        /// <summary>
        /// This literal is written in lower case. Guid parsing ignores case, so it equals the same
        /// value spelled in upper case.
        /// </summary>
        public static Guid ConvertExamVideo
        {
            get { return new Guid("2e2062da-cef4-4a69-b032-573003e23334"); }
        }

	    public static Guid ChangeVisitSite
	    {
		    get { return new Guid("AC24A1EA-A3A9-4AA1-8736-8BCF1D421ED1"); }
	    }

	    /// <summary>
	    /// Returns true only for AccessExam, AccessPatient, AccessReport and AccessAttachement.
	    /// Every other identifier gives false, including OpenExam, FetchExam, RetrieveArchived and
	    /// any unknown Guid. A new read-type action counts as an access only once it is added to
	    /// this check.
	    /// </summary>
	    public static bool IsAccess(Guid guidAction)
        {
            // Guid equality compares the 128-bit values, so a Guid read back from storage matches
            // a freshly built getter value.
            if (guidAction == AccessExam || guidAction == AccessPatient || guidAction == AccessReport || guidAction == AccessAttachement)
                return true;
            else
                return false;
        }
    }
}
