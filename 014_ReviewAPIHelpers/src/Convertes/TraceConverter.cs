/*
 * Converts single montage traces between the gRPC message and the Signum domain model. Inbound,
 * missing or non-special parameters are replaced by a mix of channel-wide settings and review API
 * defaults before the display parameter and filter set are built. Outbound, display values and
 * filters are folded back into one special-parameters message, with defaults filling the gaps.
 * MontageConverter calls both directions once per trace.
 */
#nullable disable
using System;
using System.Linq;
using ralvaTra.Signum.Config.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.DisplayTypes;
using ReviewAPI.Data;
using AllChannelControl = ReviewAPI.Data.AllChannelControl;

namespace ReviewAPI.Helpers.Convertes
{
    public static class TraceConverter
    {
        public static MontageTrace GrpcToSignumModel(RevMontageTrace grpcTrace, AllChannelControl allChannelControl)
        {
            if (grpcTrace == null)
            {
                return null;
            }

            // For a non-special trace, any special parameters it already carries are discarded and
            // rebuilt, not only missing ones. The assignment below mutates the caller's message
            // object.
            if (!grpcTrace.Special || grpcTrace.SpecialParameters == null)
            {
                var defaultConfig = CfgMontageDisplayParameter.CreateDefaultForReveiwApi();

                // Sensitivity, deflection and the three filter settings come from the channel-wide
                // control. The remaining display values come from the default configuration.
                grpcTrace.SpecialParameters = new TraceSpecialParameters
                {
                    Sensitivity = allChannelControl.Sensitivity,
                    Deflection = allChannelControl.Deflection,
                    Polarity = (PolarityType)defaultConfig.Polarity,
                    BaseLine = defaultConfig.Baseline,
                    UpdatePeriod = defaultConfig.UpdatePeriod,
                    DisplayType = defaultConfig.DisplayType,
                    ShowUnits = defaultConfig.ShowUnits,
                    SampleOffset = defaultConfig.SampleOffset,
                    NumDecPlaces = defaultConfig.NumDecPlaces,
                    GraticuleMin = defaultConfig.GraticuleMin,
                    GraticuleMax = defaultConfig.GraticuleMax,
                    GraticuleIncrement = defaultConfig.GraticuleIncrement,
                    HighPass = allChannelControl.HighPass,
                    LowPass = allChannelControl.LowPass,
                    Notch = allChannelControl.Notch,
                };
            }

            MontageDisplayParameter montageDisplayParameter = null;
            Filter[] filters = null;
            // If either construction throws, the exception is caught and that value stays null,
            // and the trace is still built. The result can therefore hold a display parameter with
            // null filters, or have both null.
            try
            {
                montageDisplayParameter = new MontageDisplayParameter(grpcTrace.SpecialParameters.Sensitivity,
                    grpcTrace.SpecialParameters.Deflection,
                    grpcTrace.SpecialParameters.BaseLine,
                    (DisplayTypeEnum)(short)grpcTrace.SpecialParameters.DisplayType,
                    grpcTrace.SpecialParameters.GraticuleIncrement,
                    grpcTrace.SpecialParameters.GraticuleMax,
                    grpcTrace.SpecialParameters.GraticuleMin,
                    (short)grpcTrace.SpecialParameters.NumDecPlaces,
                    (Polarity)grpcTrace.SpecialParameters.Polarity,
                    grpcTrace.SpecialParameters.SampleOffset,
                    grpcTrace.SpecialParameters.ShowUnits,
                    grpcTrace.SpecialParameters.UpdatePeriod
                );

                // The notch frequency always comes from the channel control, even for special
                // traces whose own parameters supplied the cut-offs.
                filters = FilterBuilder.Create
                    .LowPass(grpcTrace.SpecialParameters.LowPass)
                    .HighPass(grpcTrace.SpecialParameters.HighPass)
                    .Notch(grpcTrace.SpecialParameters.Notch)
                    .NotchFrequency(allChannelControl.NotchFrequency)
                    .Build()
                    .ToArray();
            }
            catch (Exception e)
            {
            }

            // A null combinations collection yields null rather than an empty array.
            var combinations = grpcTrace
                .Combinations
                ?.Select(x => new TraceCombination(x.LabelName, x.Weight))
                .ToArray();

            // The trace id must be a valid Guid string, or new Guid throws. Unlike the montage id,
            // there is no generated fallback.
            return new MontageTrace(
                new Guid(grpcTrace.TraceId),
                grpcTrace.Index,
                grpcTrace.Name,
                grpcTrace.Special,
                grpcTrace.Color,
                grpcTrace.On,
                grpcTrace.Visible,
                grpcTrace.Audio,
                montageDisplayParameter,
                filters,
                combinations);
        }

        public static RevMontageTrace SignumModelToGrpc(MontageTrace dbTrace)
        {
            if (dbTrace == null)
            {
                return null;
            }

            // Combinations are emitted heaviest first, so a round trip can reorder them. The query
            // is deferred and is only enumerated when it is added to the message below.
            var combinations = dbTrace
                .Combinations
                .OrderByDescending(x => x.Weight)
                .Select(x => new RevTraceCombination
                {
                    LabelName = x.LabelName,
                    Weight = x.Weight,
                });

            var filters = dbTrace
                .SpecialFilters
                ?.Select(x => new Filter(x.FilterTypeId, x.Lower, x.Upper))
                .ToList();

            TraceSpecialParameters specialParameters = null;
            // Special parameters are produced only when there is at least one filter or a display
            // parameter. Otherwise the message carries none, and inbound conversion will later
            // rebuild them from the channel control and defaults.
            if (filters?.Any() == true || dbTrace.MontageDisplayParameter != null)
            {
                var filterConfig = CfgMontageDisplayParameter.CreateDefaultForReveiwApi();

                specialParameters = new TraceSpecialParameters
                {
                    HighPass = filters.GetHighPass(),
                    LowPass = filters.GetLowPass(),
                    Notch = filters.GetNotch(),
                    BaseLine = dbTrace.MontageDisplayParameter?.BaseLine ?? filterConfig.Baseline,
                    Deflection = dbTrace.MontageDisplayParameter?.Deflection ?? filterConfig.Deflection,
                    DisplayType = (int?)dbTrace.MontageDisplayParameter?.DisplayType ?? filterConfig.DisplayType,
                    Polarity = (PolarityType)((int?)(PolarityType?)dbTrace.MontageDisplayParameter?.Polarity ?? filterConfig.Polarity),
                    Sensitivity = dbTrace.MontageDisplayParameter?.Sensitivity ?? filterConfig.Sensitivity,
                    NumDecPlaces = dbTrace.MontageDisplayParameter?.NumDecPlaces ?? filterConfig.NumDecPlaces,
                    SampleOffset = dbTrace.MontageDisplayParameter?.SampleOffset ?? filterConfig.SampleOffset,
                    ShowUnits = dbTrace.MontageDisplayParameter?.ShowUnits ?? filterConfig.ShowUnits,
                    UpdatePeriod = dbTrace.MontageDisplayParameter?.UpdatePeriod ?? filterConfig.UpdatePeriod,
                    GraticuleMin = dbTrace.MontageDisplayParameter?.GraticuleMin ?? filterConfig.GraticuleMin,
                    GraticuleMax = dbTrace.MontageDisplayParameter?.GraticuleMax ?? filterConfig.GraticuleMax,
                    GraticuleIncrement = dbTrace.MontageDisplayParameter?.GraticuleIncrement ?? filterConfig.GraticuleIncrement,
                };
            }

            return new RevMontageTrace
            {
                TraceId = dbTrace.TraceId.ToString(),
                Color = dbTrace.Color,
                Name = dbTrace.Name,
                Special = dbTrace.Special,
                Visible = dbTrace.Visible,
                Audio = dbTrace.Audio,
                On = dbTrace.On,
                Index = dbTrace.Index,
                Combinations = { combinations },
                SpecialParameters = specialParameters,
            };
        }
    }
}
