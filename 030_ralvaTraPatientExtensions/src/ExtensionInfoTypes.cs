/*
 * Provides fixed GUID keys that tag kinds of extension info, so callers compare an info type
 * against one shared identifier.
 */
using System;

namespace ralvaTra.Patient.Extensions {

    /// <summary>
    /// Guid can't be a const, so these fields are static readonly and are built once when the class
    /// is initialized.
    /// </summary>
    public static class ExtensionInfoTypes {
        public readonly static Guid ExamInfo = new Guid("543ED206-33A3-42EB-9FBD-7CE1BA3C3D92");
        public readonly static Guid PatientInfo = new Guid("9AB25D13-861B-44CE-B2B7-3BA8C7BBF366");
        public readonly static Guid VisitInfo = new Guid("F5D33213-3686-49D7-B5DD-1FD7F6F236DD");
        public readonly static Guid NotchFrequencyInfo = new Guid("6B9117D9-75A2-462B-B928-517832DDA940");
        public readonly static Guid HelpPageInfo = new Guid("CC2BB883-720C-4CA4-A4A6-BDBBCC67E185");
        public readonly static Guid ExamInfoFromFile = new Guid("4BEEAE84-40B8-4BE3-8AFA-2C577149602E");
    }

}
