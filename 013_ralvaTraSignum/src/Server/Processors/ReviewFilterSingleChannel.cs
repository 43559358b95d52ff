using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Server.Processors
{
	/// <summary>
	/// Runs the IIR high-pass over the whole Samples array of the in-place series instead of only
	/// the first Count samples.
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
			_iirHighPass.Filter(serieOut.Samples, serieOut.Samples.Length);
		}
	}
}
