namespace ralvaTra.Signum.Data
{
  /// <summary>
  /// Runtime error codes reportable by an IDataConnection
  /// </summary>
  public sealed class AmplifierErrorCodes
  {
    /// <summary>
    /// The amplifier has detected more inputs from the initially reported input
    /// </summary>
    public const string ERROR_CHANNEL_COUNT_MISMATCH = "ChannelCountMismatch";
  }
}
