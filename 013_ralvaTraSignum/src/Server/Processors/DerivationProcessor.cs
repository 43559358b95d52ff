/*
 * Turns each incoming data packet into one output series per visible montage trace, where each
 * series is a weighted sum of input channels picked out by the trace's combination labels. Info
 * packets update the montage and the label collection held in fields. Other non-data packets pass
 * through unchanged. While no montage is known, a data packet is handed back unchanged with a
 * false result. _Process builds the output packet, _CalculatePacket walks the traces in order, and
 * _CalcSerie resolves each label to a channel name and adds up the weighted samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.MachineLearning.FeatureCalculators;
using ralvaTra.Signum.Server.Packets;

namespace ralvaTra.Signum.Server.Processors
{
	public class DerivationProcessor : MontageProcessorBase
	{
		public DerivationProcessor() : this(false)
		{
		}

		public DerivationProcessor(bool useInfoPackets)
			: base(useInfoPackets)
		{
			_preProcessDefault = "ralvaTra.Signum.Server.Processors.CombinationProcessor";
		}
		protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
		{
			try
			{
				// Info is applied before the type check, so the info packet itself still passes
				// through on the next branch.
				if (packetIn is ralvaTra.Signum.Data.Packets.InfoPacket)
				{
					_OnNewInfo((packetIn as ralvaTra.Signum.Data.Packets.InfoPacket).Info);
				}

				if (packetIn.PacketType != PacketTypes.DataPacket)
				{
					packetsOut = new IPacket[] { packetIn };
					return true;
				}

				var dataIn = (DataPacket)packetIn;

				if (_montage == null)
				{
					packetsOut = new IPacket[] { packetIn };
					// The input is returned untouched, and the false result marks that no
					// derivation happened.
					return false;
				}

				DataPacket dataOut = new DataPacket();
				dataOut.LeftMargin = dataIn.LeftMargin;

				var traces = _montage.VisibleTraces.ToList();
				_CalculatePacket(dataIn, dataOut, traces);

				packetsOut = new IPacket[1];
				packetsOut[0] = dataOut;
				return true;
			}
			catch (Exception e)
			{
				_logger.Error(e);
				throw;
			}
		}

		private void _CalculatePacket(DataPacket dataIn, DataPacket dataOut, List<MontageTrace> traces)
		{
			if (_labelCollection == null)
			{
				// Labels are fetched from the info manager only when no label info has arrived
				// yet; the result is kept for later packets.
				_labelCollection = _infoManager.GetInfo(InfoTypes.LabelInfo, DateTime.Now) as LabelCollection;
			}

			// If any two traces share an Index, every trace is renumbered in list order, so
			// indices 3, 3, 5 become 0, 1, 2.
			if (traces.Select(t => t.Index).Distinct().Count() != traces.Count)
			{
				int i = 0;
				foreach (var trace in traces)
				{
					trace.Index = i++;
				}
			}

			for (int i = 0; i < traces.Count; i++)
			{
				MontageTrace mtrace = traces[i];
				var combinations = mtrace.Combinations.ToList();

				var serieOut = new DataSerie();
				// The series is added before it is filled, so dataOut[i] always matches traces[i];
				// a trace that is off keeps its slot but is emptied below.
				dataOut.Add(serieOut);

				_CalcSerie(dataIn, combinations, serieOut, _labelCollection);

				serieOut.Name = mtrace.Name;
				serieOut.Index = (short)mtrace.Index;
				if (!mtrace.On)
				{
					dataOut[i].Set(new double[0]);
				}

			}

			dataOut.Duration = dataIn.Duration;
			dataOut.Timestamp = dataIn.Timestamp;
			dataOut.LeftMargin = dataIn.LeftMargin;

			dataOut.Trim(traces.Count);
			dataOut.BaseSamplingRate = dataIn.BaseSamplingRate;
		}

		protected override void _SetMontage(Montage montage)
		{
			base._SetMontage(montage);
		}

		private void _CalcSerie(DataPacket dataIn, List<TraceCombination> combinations, DataSerie serieOut, LabelCollection labels)
		{
			try
			{
				// Leaves the series empty when there are no combinations or every combination is
				// labelled "Ref", compared without regard to case.
				if (combinations == null || combinations.Count < 1 || combinations.Count(c => !c.LabelName.Equals("Ref", StringComparison.OrdinalIgnoreCase)) == 0)
				{
					return;
				}

				int index = 0;
				var label = labels.GetLabel(combinations[index].LabelName);
				if (label != null)
				{
					// Skips leading combinations whose label describes a reference series; an
					// unknown label met here abandons the series.
					while (label.SeriesDescriptionId == SeriesDescriptions.FENVEZAReference)
					{
						label = labels.GetLabel(combinations[++index].LabelName);
						if (label == null)
						{
							return;
						}
					}
					// The first non-reference label's Name is the input channel whose description
					// and length the output takes on.
					var chName = labels.GetLabel(combinations[index].LabelName).Name;
					var serieIn = dataIn.Find(chName) as DataSerie;
					if (serieIn != null)
					{
						serieOut.CopyDescriptionFrom(serieIn);
						serieOut.Alloc(serieIn.Count);
						if (serieIn.Count > 0)
						{
							DataSerieUnsafe.AddTo(serieOut, serieIn, combinations[index].Weight);
						}

						index++;

						for (; index < combinations.Count; index++)
						{
							label = labels.GetLabel(combinations[index].LabelName);
							// Unknown and reference labels are skipped, so combinations A (+1),
							// Ref, B (-1) give A minus B.
							if (label != null && label.SeriesDescriptionId != SeriesDescriptions.FENVEZAReference)
							{
								serieIn = dataIn.Find(label.Name) as DataSerie;
								// A missing channel or a length mismatch clears the whole series
								// and sets its sampling rate to 0, so a partial sum is never
								// emitted.
								if (serieIn == null || serieIn.Count != serieOut.Count)
								{
									serieOut.Reset();
									serieOut.SamplingRate = new SamplingRate(0);
									break;
								}

								DataSerieUnsafe.AddTo(serieOut, serieIn, combinations[index].Weight);
							}
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public override void Reset()
		{
		}

		protected override void _OnNewInfo(IInfoBase info)
		{
			if (info.InfoType == InfoTypes.MontageInfo)
			{
				_montage = info as Montage;
			}
			else if (info.InfoType == InfoTypes.LabelInfo)
			{
				_labelCollection = info as LabelCollection;
			}
		}

		protected override ILog _GetLogger()
		{
			return _logger;
		}

        #region Data members

		/// <summary>
		/// Cached between packets; it is replaced by label info packets or loaded lazily in
		/// _CalculatePacket.
		/// </summary>
		private LabelCollection _labelCollection;

		#endregion

		#region Class data

		private static ILog _logger = LogManager.GetLogger(typeof(DerivationProcessor));

		#endregion
	}
}
