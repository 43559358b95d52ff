/*
 * Upload verification states as byte values 1 to 3; no member holds 0.
 */
namespace ralvaTra.Patient.Data
{
    public enum FileUploadVerifyStatus : byte
    {
        Busy = 0x01,
        Succeeded = 0x02,
        Failed = 0x03
    }
}
