/*
 * Builds the data for measuring one trace over a time window. SetInfo takes the display's channel
 * control, swapping in the trace's own filters for special traces, and registers a new raw data
 * supplier configured with a one-trace montage and default display info. It then reads the window
 * and, when exactly one data packet holding one series comes back, bundles that series with
 * sensitivity, polarity, timebase and pixel sizes into TimeMeasurementInfo. Each published value
 * is followed by property-change notifications, and any exception is stored in State.Error rather
 * than thrown.
 */
#region Using Directives

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using System;
using System.Linq;

#endregion

namespace ralvaTra.Signum.ViewModels
{
  public class TimeMeasurementViewModel : SignumViewModelBase
  {
    #region Members

    private bool _isZooming;
    private bool _isMeasuring;

    #endregion

    public new ReaderStateManager State => base.State as ReaderStateManager;
    public IPacket[] Packets { get; private set; }
    public MontageTrace MontageTrace { get; private set; }
    public TimeMeasurementInfo TimeMeasurementInfo { get; set; }
    public bool IsZooming { get { return _isZooming; } set { _isZooming = value; _SendPropertyChanged(nameof(IsZooming)); } }
    public bool IsMeasuring { get { return _isMeasuring; } set { _isMeasuring = value; _SendPropertyChanged(nameof(IsMeasuring)); } }

    public TimeMeasurementViewModel(ReaderStateManager state) : base(state)
    {
    }
    
    public void SetInfo(MontageTrace trace, DateTime startTime, TimeSpan duration)
    {
      try
      {
        IReviewDisplay display = State.ReviewDisplay;

        IReviewDataSupplier dataSupplier = State.Reader.NewDataSupplier(DataSupplierTypes.RawDataSupplier, ContextTypes.MontageTypeId.ReviewMontage);
        AllChannelControl allChannelControl = display.GetAllChannelControl().Clone();

        // Special traces carry their own filter set, which replaces the cloned control's filters
        // entirely instead of being merged with them.
        if (trace.Special)
        {
          allChannelControl.Filters.Clear();
          foreach (Filter item in trace.SpecialFilters)
            allChannelControl.Filters.Add(item.Clone() as Filter);
        }

        State.RegisterDataSupplier(dataSupplier);

        Montage montage = new Montage(null);
        montage.Traces.Add(trace);

        DisplayInfo displayInfo = DisplayInfo.CreateWithDefaults();
        dataSupplier.InfoManager.SetInfo(displayInfo);
        dataSupplier.InfoManager.SetInfo(montage);
        dataSupplier.InfoManager.SetInfo(allChannelControl);

        MontageTrace = trace;
        _SendPropertyChanged(nameof(MontageTrace));


        // OfType keeps only DataPacket entries, so any other packet kinds are discarded before the
        // count check below.
        Packets = dataSupplier.Read(startTime, duration).OfType<DataPacket>().ToArray();
        _SendPropertyChanged(nameof(Packets));

        // Each early return leaves TimeMeasurementInfo at its previous value even though Packets
        // and MontageTrace were already replaced and announced.
        if (Packets == null || Packets.Length != 1)
          return;
        if (!(Packets[0] is DataPacket))
          return;

        var packet = Packets[0] as DataPacket;
        if (packet == null || packet.Count != 1)
          return;

        var dataSerie = packet[0];
        TimeMeasurementInfo = new TimeMeasurementInfo()
        {
          Sensitivity = allChannelControl.Sensitivity,
          DataSerie = dataSerie,
          Start = packet.Timestamp,
          Duration = packet.Duration,
          Polarity = montage.Traces.First().MontageDisplayParameter.Polarity,
          Timebase = displayInfo.Timebase,
          Dpi = new Tuple<double, double>(96, 96),
          PixelHeightMM = displayInfo.PixelHeightMM,
          PixelWidthMM = displayInfo.PixelWidthMM,
        };

        _SendPropertyChanged(nameof(TimeMeasurementInfo));
        _SendPropertyChanged("DataSerieStart");
        _SendPropertyChanged("DataSerieDuration");
        _SendPropertyChanged("Polarity");
        _SendPropertyChanged(nameof(DisplayInfo));
        _SendPropertyChanged("Dpi");
        _SendPropertyChanged(nameof(DataSerie));
      }
      catch (Exception ex)
      {
        // Properties assigned before the failure keep their new values.
        State.Error = ex;
      }
    }
  }
}
