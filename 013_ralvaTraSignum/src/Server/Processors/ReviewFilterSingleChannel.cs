using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Server.Processors
{
	/// <summary>
	/// Runs the IIR high-pass over only the first Count samples of the in-place series.
	/// </summary>
	public class ReviewFilterSingleChannel : FilterSingleChannel
	{
		protected override void _IIRHighPassSamples(DataSerie serieIn, DataSerie serieOut)
		{
			// Filter in place
			_iirHighPass.Filter(serieIn.Samples, serieOut.Samples, serieIn.Count);
		}


		protected override void _IIRHighPassSamples(DataSerie serieOut)
		{
			// Filter in place
			_iirHighPass.Filter(serieOut.Samples, serieOut.Count);
		}
	}
}
