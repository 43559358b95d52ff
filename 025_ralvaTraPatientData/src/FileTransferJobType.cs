/*
 * Kinds of file transfer job numbered 0 to 4; Normal and UploadExam alias ImportExam, and
 * StratusAmplifierJob aliases FromStratusAmp.
 */
namespace ralvaTra.Patient.Data
{
    public enum FileTransferJobType
    {
        ImportExam = 0,
        ExportExam = 1,
        FromStatX24 = 2,
        FromStratusAmp = 3,
        KEEGAmplifierJob = 4,
        Normal = ImportExam,
        UploadExam = ImportExam,
        StratusAmplifierJob = FromStratusAmp
    }
}
