/*
 * Checks the converters between the signal model and the gRPC messages. Most tests serialize with
 * Google.Protobuf and parse the bytes back, so both the field mapping and the wire encoding are
 * covered. SampleEvent builds one event marker with a full exam context: filters, a one-trace
 * montage with its own filters and two weighted combinations, a timebase, a NaN amplitude scale,
 * one measurement area and a body position. LoopbackClientTests reuses it. Further tests cover the
 * short event form, a non-special trace, permitted user groups and an out-of-range body position.
 */
using System;
using System.Linq;
using Google.Protobuf;
using ralvaTra.Signum.Data;
using ReviewAPI.Helpers.Convertes;
using Xunit;
using GrpcData = ReviewAPI.Data;

namespace ReviewAPI.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Each call makes new Guids, so tests compare against the same instance they converted.
        /// </summary>
        internal static EventMarker SampleEvent()
        {
            // Low pass 35 and notch on are what the round trip later reads back from the
            // all-channel filters.
            var acc = new AllChannelControl(70, 100, FilterBuilder.Create.HighPass(0.5).LowPass(35).Notch(true).NotchFrequency(50).Build().ToArray()) { NotchFrequency = 50 };
            var display = new MontageDisplayParameter(20, 90, 0, ralvaTra.Signum.Data.DisplayTypes.DisplayTypeEnum.Lead, 0, 0, 0, 2, Polarity.PositiveUp, 0, false, 1);
            // Combinations are listed F3 (weight -1) before Fp1 (weight 1), so the order checked
            // after the round trip shows that conversion reorders them.
            var trace = new MontageTrace(Guid.NewGuid(), 0, "Fp1-F3", true, 0xFF0000u, true, true, false, display,
                                         FilterBuilder.Create.HighPass(1).LowPass(15).Build().ToArray(),
                                         new[] { new TraceCombination("F3", -1), new TraceCombination("Fp1", 1) });
            var montage = new Montage("Bipolar", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage, new[] { trace }, 3);
            var context = new ExamContext(montage, acc, new Timebase(TimeBaseUnitType.SecsPerPage, 10))
            {
                AmplitudeMapContext = new AmplitudeMapContext(double.NaN),
                FenvezaMeasurementsContext = new FenvezaMeasurementsContext(new[]
                {
                    new FenvezaMeasurementsContext.Area { TraceName = "Fp1-F3", StartTime = new DateTime(2026, 1, 2, 3, 4, 5), Duration = 2.5, Point1Index = 7, Point2Index = null }
                }),
                BodyPosition = 2
            };
            return new EventMarker
            {
                EventId = Guid.NewGuid(),
                EventTypeId = Guid.NewGuid(),
                AnalysisSessionId = Guid.NewGuid(),
                MontageId = montage.MontageId,
                TraceId = trace.TraceId,
                StartTime = new DateTime(2026, 1, 2, 3, 4, 5),
                Duration = TimeSpan.FromSeconds(12.5),
                Annotation = "spike",
                CreatedBy = "tech",
                CreationDate = new DateTime(2026, 1, 2),
                LastUpdated = new DateTime(2026, 1, 3),
                NumericalValue = 4.2,
                Probability = 0.75f,
                PruneVideo = ralvaTra.Patient.Data.PruneVideoTypes.KeepOnlyVideo2,
                MeasureBox = new MeasureBox(-10, 50),
                Context = context
            };
        }

        [Fact]
        public void Event_RoundTripsThroughWireMessage()
        {
            var original = SampleEvent();

            // Converts to a message, then to bytes, then parses a new message, so only what
            // protobuf encodes reaches GrpcToSignumModel.
            var bytes = EventConverter.SignumModelToGrpc(original, new VideoSyncInfo()).ToByteArray();
            var back = EventConverter.GrpcToSignumModel(GrpcData.Event.Parser.ParseFrom(bytes));

            Assert.Equal(original.EventId, back.EventId);
            Assert.Equal(original.TraceId, back.TraceId);
            Assert.Equal(original.StartTime, back.StartTime);
            Assert.Equal(original.Duration, back.Duration);
            Assert.Equal("spike", back.Annotation);
            // ActiveSensor was never set on the sample, so an unset value must stay null after the
            // trip.
            Assert.Null(back.ActiveSensor);
            Assert.Equal(original.LastUpdated, back.LastUpdated);
            Assert.Equal(original.PruneVideo, back.PruneVideo);
            Assert.Equal(-10, back.MeasureBox.OffsetInMicroVolts);
            Assert.Equal(50, back.MeasureBox.HeightInMicroVolts);

            var ctx = back.Context;
            Assert.Equal(TimeBaseUnitType.SecsPerPage, ctx.Timebase.TimebaseUnitType);
            Assert.Equal(10, ctx.Timebase.Value);
            Assert.True(double.IsNaN(ctx.AmplitudeMapContext.MinMaxScaleValue));
            Assert.Equal(2, ctx.BodyPosition);
            Assert.Equal(7, ctx.FenvezaMeasurementsContext.Areas[0].Point1Index);
            Assert.Null(ctx.FenvezaMeasurementsContext.Areas[0].Point2Index);
            // GetLowPass and GetNotch read the setting from the rebuilt filter list: 35 and true
            // here, as built.
            Assert.Equal(35, ctx.AllChannelControl.Filters.ToList().GetLowPass());
            Assert.True(ctx.AllChannelControl.Filters.ToList().GetNotch());

            var trace = ctx.Montage.Traces.Single();
            Assert.Equal(original.Context.Montage.MontageId, ctx.Montage.MontageId);
            Assert.Equal(3, ctx.Montage.Index);
            Assert.Equal("Fp1-F3", trace.Name);
            Assert.Equal(0xFF0000u, trace.Color);
            Assert.Equal(20, trace.MontageDisplayParameter.Sensitivity);
            Assert.Equal(Polarity.PositiveUp, trace.MontageDisplayParameter.Polarity);
            Assert.Equal(15, trace.SpecialFilters.GetLowPass());
            // Combinations travel heaviest weight first.
            Assert.Equal(new[] { "Fp1", "F3" }, trace.Combinations.Select(c => c.LabelName));
        }

        [Fact]
        public void ShortEvent_CarriesOffsetAndMissingTrace()
        {
            var marker = SampleEvent();
            // A null trace id and a 90-minute offset, which is not a whole hour, check that the
            // short form carries both exactly.
            marker.TraceId = null;
            marker.CreationDateOffset = new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.FromMinutes(90));

            var shortEvent = GrpcData.ShortEvent.Parser.ParseFrom(EventConverter.SignumModelToShortGrpc(marker, new VideoSyncInfo()).ToByteArray());

            Assert.Null(shortEvent.TraceId);
            Assert.Equal(marker.CreationDateOffset, shortEvent.CreationDateOffset.GrpcToDateTimeOffset());
        }

        [Fact]
        public void NonSpecialTrace_TakesAllChannelControlSettings()
        {
            // Special is false, so the trace's own sensitivity 5 and low pass 99 are expected to
            // give way to 70 and 35 from the all-channel control.
            var acc = new GrpcData.AllChannelControl { Sensitivity = 70, Deflection = 100, HighPass = 0.5, LowPass = 35 };
            var grpcTrace = new GrpcData.RevMontageTrace
            {
                TraceId = Guid.NewGuid().ToString(),
                Name = "C3-P3",
                Special = false,
                SpecialParameters = new GrpcData.TraceSpecialParameters { Sensitivity = 5, LowPass = 99 }
            };

            var trace = TraceConverter.GrpcToSignumModel(grpcTrace, acc);

            Assert.Equal(70, trace.MontageDisplayParameter.Sensitivity);
            Assert.Equal(35, trace.SpecialFilters.GetLowPass());
        }

        [Fact]
        public void Montage_KeepsPermittedUserGroupIds()
        {
            var groupId = Guid.NewGuid();
            var montage = new Montage("Bipolar", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage, new MontageTrace[0], 3, new[] { groupId });

            // In-memory conversion only; an empty all-channel control suffices because the montage
            // has no traces.
            var back = MontageConverter.GrpcToSignumModel(MontageConverter.SignumModelToGrpc(montage), new GrpcData.AllChannelControl());

            Assert.Equal(new[] { groupId }, back.PermittedUserGroupIds);
        }

        [Fact]
        public void BodyPositionOutsideMessageEnum_IsSentAsZero()
        {
            var context = SampleEvent().Context;
            // 99 lies outside the message's enum, and the test expects 0 on the message rather
            // than the raw value.
            context.BodyPosition = 99;

            Assert.Equal(0, (int)ExamContextConverter.SignumModelToGrpc(context).BodyPosition);
        }
    }
}
