namespace ralvaTra.Signum.Reader
{
	/// <summary>
	/// The reader's view for a self-contained export; what differs (no event palette) is set on the
	/// view model from the SELFCONTAINED argument.
	/// </summary>
	public class StandaloneReaderSelfContainedExportView : StandaloneReaderView
	{
	}
}
