/*
 * Kinds of file kept with an exam, numbered explicitly from 0 to 7.
 */
namespace ralvaTra.Patient.Data
{
    public enum ExamDataFileType
    {
        ExamData = 0,
        SyncInfo = 1,
        Video = 2,
        EventInfo = 3,
        Attachment = 4,
        ZipArchive = 5,
        OvSetup = 6,
        DeidentifiedFileData = 7
    }
}
