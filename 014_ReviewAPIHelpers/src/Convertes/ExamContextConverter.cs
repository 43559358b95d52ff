/*
 * Converts the exam context attached to an event between the gRPC EventContext message and the
 * Signum ExamContext model. Montage and all-channel control go to their own converters; on the
 * incoming side, the montage converter also receives the all-channel control message. The optional
 * amplitude map, frequency measurements and FENVEZA measurements sub-contexts stay null when
 * absent; otherwise their areas are copied with start times as ticks. Two values are translated
 * rather than copied: an automatic amplitude scale is NaN in the model and -1.0 on the wire, and
 * body positions outside the message enum's range are sent as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.Collections;
using ralvaTra.Signum.Data;

using ReviewAPI.Helpers.Extensions;
using DatAcqMW = ralvaTra.Patient.Data;
using GrpcData = ReviewAPI.Data;
namespace ReviewAPI.Helpers.Convertes
{
    public static class ExamContextConverter
    {
        /// <summary>
        /// Wire value meaning an automatic amplitude scale, which the model holds as NaN. Incoming
        /// -1.0 becomes NaN and outgoing NaN becomes -1.0, so a real scale of exactly -1.0 cannot
        /// be told apart from automatic.
        /// </summary>
        private const double GRPC_AUTO_AMPLITUDE_VALUE = -1.0;
        /// <summary>
        /// Builds the model context from the message and returns null for a null message. The
        /// montage, all-channel control and timebase are built first because the ExamContext
        /// constructor needs all three. The timebase unit is a plain int cast to TimeBaseUnitType.
        /// </summary>
        public static  ExamContext GrpcToSignumModel(GrpcData.EventContext grpContext)
        {
            if (grpContext == null)
            {
                return null;
            }
            // MontageConverter is given the all-channel control message as well as the montage;
            // how it uses it is decided inside that converter.
            Montage             montage             = MontageConverter.GrpcToSignumModel(grpContext.Montage, grpContext.AllChannelControl);
            AllChannelControl   allChannelControl   = AllChannelControlConverter.GrpcToSignumModel(grpContext.AllChannelControl);
            Timebase            timebase1           = new Timebase((TimeBaseUnitType)grpContext.TimebaseUnit, grpContext.TimeBaseValue);
            // The amplitude scale is compared exactly with GRPC_AUTO_AMPLITUDE_VALUE. For example,
            // -1.0 becomes NaN in the model, while 2.5 passes through unchanged.
            ExamContext         examContext         = new ExamContext(montage, allChannelControl, timebase1)
            {
                AmplitudeMapContext = grpContext.AmplitudeMapContext != null
                                        ? new AmplitudeMapContext(grpContext.AmplitudeMapContext.MinMaxScaleValue == GRPC_AUTO_AMPLITUDE_VALUE ? Double.NaN :  grpContext.AmplitudeMapContext.MinMaxScaleValue)
                                        : null
            };

            // Areas is read with the null-conditional operator, so when it is null the whole
            // Select and ToArray chain is skipped and the context gets a null array. Each area's
            // start time is rebuilt from its tick count.
            examContext.FrequencyMeasurementsContext = grpContext.FrequencyMeasurementsContext == null
                                                         ? null
                                                         : new FrequencyMeasurementsContext(grpContext.FrequencyMeasurementsContext.FrequencyResolution,
                                                                                            grpContext.FrequencyMeasurementsContext.Areas?.Select(x => new FrequencyMeasurementsContext.Area
                                                                                                                                                  {
                                                                                                                                                      TraceName = x.TraceName,
                                                                                                                                                      StartTime = x.StartTimeTicks.TicksToDateTime(),
                                                                                                                                                      Duration  = x.Duration
                                                                                                                                                  }).ToArray());
            // As with frequency areas, missing areas give a null array, while a missing context
            // gives a null FENVEZA context.
            examContext.FenvezaMeasurementsContext = grpContext.FenvezaMeasurementsContext == null
                                                   ? null
                                                   : new FenvezaMeasurementsContext(grpContext.FenvezaMeasurementsContext.Areas?.Select(x => new FenvezaMeasurementsContext.Area
                                                                                                                                {
                                                                                                                                    TraceName   = x.TraceName,
                                                                                                                                    StartTime   = x.StartTimeTicks.TicksToDateTime(),
                                                                                                                                    Duration    = x.Duration,
                                                                                                                                    Point1Index = x.Point1Index,
                                                                                                                                    Point2Index = x.Point2Index
                                                                                                                                }).ToArray());

            // The message enum is cast to a plain int with no range check on this side; only the
            // outgoing conversion clamps unknown values.
            examContext.BodyPosition = (int)grpContext.BodyPosition;
            return examContext;
        }

        /// <summary>
        /// Builds the message from the model. Timebase is read without a null check, so the model
        /// must carry one, while a null Montage or AllChannelControl is handled by their
        /// converters.
        /// </summary>
        public static GrpcData.EventContext SignumModelToGrpc(ExamContext dbContext)
        {
            if (dbContext == null)
            {
                return null;
            }
            GrpcData.EventContext grpcContext = new GrpcData.EventContext
            {
                Montage           = MontageConverter.SignumModelToGrpc(dbContext.Montage),
                TimeBaseValue     = dbContext.Timebase.Value,
                TimebaseUnit      = (int)dbContext.Timebase.TimebaseUnitType,
                AllChannelControl = AllChannelControlConverter.SignumModelToGrpc(dbContext.AllChannelControl)
            };

            // NaN in the model is sent as GRPC_AUTO_AMPLITUDE_VALUE, and any other scale is copied
            // as is; NaN is detected with Double.IsNaN because NaN never equals itself.
            grpcContext.AmplitudeMapContext = dbContext.AmplitudeMapContext == null
                                                ? null
                                                : new GrpcData.AmplitudeMapContext{MinMaxScaleValue = Double.IsNaN(dbContext.AmplitudeMapContext.MinMaxScaleValue) ? GRPC_AUTO_AMPLITUDE_VALUE : dbContext.AmplitudeMapContext.MinMaxScaleValue};

            // The message frequency context is created with only its resolution, because Areas is
            // a repeated field that can only be filled afterwards with Add.
            grpcContext.FrequencyMeasurementsContext = dbContext.FrequencyMeasurementsContext == null
                                                         ? null
                                                         : new GrpcData.FrequencyMeasurementsContext{FrequencyResolution = dbContext.FrequencyMeasurementsContext.FrequencyResolution};
            // Areas are appended only when a frequency context was created above. A null Areas
            // list on the model appends an empty list, leaving the repeated field empty.
            if (grpcContext.FrequencyMeasurementsContext != null)
            {
                grpcContext.FrequencyMeasurementsContext.Areas.Add(
                                                                   dbContext.FrequencyMeasurementsContext.Areas?.Select(x => new GrpcData.FrequencyMeasurementsArea
                                                                                                               {
                                                                                                                   TraceName      = x.TraceName,
                                                                                                                   StartTimeTicks = x.StartTime.Ticks,
                                                                                                                   Duration       = x.Duration
                                                                                                               }) ?? new List<GrpcData.FrequencyMeasurementsArea>());
            }


            // The message FENVEZA context carries only areas, so it is created empty and then filled.
            grpcContext.FenvezaMeasurementsContext = dbContext.FenvezaMeasurementsContext == null
                                                   ? null
                                                   : new GrpcData.FenvezaMeasurementsContext();
            // Areas are appended only when a FENVEZA context was created. Each area keeps its
            // trace name, start ticks, duration and both point indexes, and a null Areas list
            // leaves the repeated field empty.
            if (grpcContext.FenvezaMeasurementsContext != null)
            {
                grpcContext.FenvezaMeasurementsContext.Areas.Add(
                                                             dbContext.FenvezaMeasurementsContext.Areas?.Select(x => new GrpcData.FenvezaMeasurementsArea
                                                                                                         {
                                                                                                             TraceName      = x.TraceName,
                                                                                                             StartTimeTicks = x.StartTime.Ticks,
                                                                                                             Duration       = x.Duration,
                                                                                                             Point1Index    = x.Point1Index,
                                                                                                             Point2Index    = x.Point2Index
                                                                                                         }) ?? new List<GrpcData.FenvezaMeasurementsArea>());
            }

            // The largest defined BodyPosition is found by enumerating the message enum's values.
            // Any model value above it or below zero is sent as 0. For example, if the highest
            // defined value were 4, a model value of 7 or -1 would go out as 0, while 3 would be
            // cast through.
            grpcContext.BodyPosition = dbContext.BodyPosition > (int)   Enum.GetValues(typeof(GrpcData.BodyPosition)).Cast<GrpcData.BodyPosition>().Max() ||
                                       dbContext.BodyPosition < 0
                                         ? 0
                                         : (GrpcData.BodyPosition) dbContext.BodyPosition;
            return grpcContext;
        }
    }
}
