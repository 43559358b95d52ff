/*
 * Lists two transfer methods, numbered from one: IRecorder is 1, IFileStream is 2.
 */
namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs
{
    public enum FENVEZATransferMethod
    {
        IRecorder = 1,
        IFileStream,
    }
}
