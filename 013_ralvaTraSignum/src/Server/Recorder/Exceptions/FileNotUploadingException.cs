using System;

namespace ralvaTra.Signum.Server.Recorder.Exceptions
{
  /// <inheritdoc />
  public class FileNotUploadingException : Exception
  {
    /// <inheritdoc />
    public FileNotUploadingException() : base(){}
    /// <inheritdoc />
    public FileNotUploadingException(string msg) : base(msg){}
  }
}
