/*
 * Maps event markers between the gRPC Event message and the Signum EventMarker model. There is a
 * full form in both directions and a one-way short form for outgoing messages. Each direction
 * copies scalar fields, casts enums to and from int, and turns Guids into strings and DateTimes
 * into tick counts. Nested parts go to ExamContextConverter, DateTimeOffsetConverter and the
 * private measure-box, impedance and amplifier-setup helpers, which come in pairs, one per
 * direction. Both outgoing methods also take a VideoSyncInfo that translates the event start time
 * into PC time, so callers must hand one over with every non-null event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.Collections;
using ralvaTra.Signum.Data;
using ReviewAPI.Helpers.Extensions;
using GrpcData = ReviewAPI.Data;

namespace ReviewAPI.Helpers.Convertes
{
    public static class EventConverter
    {
        /// <summary>
        /// Builds an EventMarker from an incoming message and returns null for a null message.
        /// Guid.Parse throws when AnalysisSessionId, EventId, EventTypeId or MontageId is not a
        /// valid Guid string, so the sender must fill all four. TraceId alone may be empty, which
        /// ToNullableGuid turns into a null Guid.
        /// </summary>
        public static  EventMarker GrpcToSignumModel(this GrpcData.Event grpcEvent)
        {
            if (grpcEvent == null)
            {
                return null;
            }
            // Duration arrives as seconds in a double, so 1.5 becomes a TimeSpan of 1.5 seconds.
            // CreationDate and StartTime are rebuilt from tick counts. LastUpdated uses the
            // nullable tick overload and falls back through GetValueOrDefault to DateTime.MinValue
            // when no ticks were sent. Enum fields are plain casts from int, so an unknown number
            // yields an undefined enum value instead of an error.
            EventMarker signumMarker = new EventMarker
            {
                ActiveSensor             = grpcEvent.ActiveSensor,
                AmplifierSetupChanges    = _AmplifierSetupChanges(grpcEvent.AmplifierSetupChanges),
                AmplifierStatus          = (AmplifierStatusInspection)grpcEvent.AmplifierStatus,
                AnalysisSessionId        = Guid.Parse(grpcEvent.AnalysisSessionId),
                Annotation               = grpcEvent.Annotation,
                CameraStatus             = (CameraStatusInspection)grpcEvent.CameraStatus,
                Context                  = ExamContextConverter.GrpcToSignumModel(grpcEvent.EventContext),
                CreatedBy                = grpcEvent.CreatedBy,
                CreationDate             = grpcEvent.CreationDateTicks.TicksToDateTime(),
                CreationDateOffset       = grpcEvent.CreationDateOffset.GrpcToDateTimeOffset(),
                Deleted                  = grpcEvent.Deleted,
                Duration                 = TimeSpan.FromSeconds(grpcEvent.Duration),
                FENVEZAQualityStatus         = (FENVEZAQualityStatusInspection)grpcEvent.FENVEZAQualityStatus,
                EnumerationValue         = grpcEvent.EnumerationValue,
                EventId                  = Guid.Parse(grpcEvent.EventId),
                EventTypeId              = Guid.Parse(grpcEvent.EventTypeId),
                Impedance                = _Impedance2(grpcEvent.Impedance),
                IsLive                   = grpcEvent.IsLive,
                KeyboardCommand          = grpcEvent.KeyboardCommand,
                LastUpdated              = grpcEvent.LastUpdatedTicks.TicksToDateTime().GetValueOrDefault(),
                MeasureBox               = _MeasureBox2(grpcEvent.MeasureBox),
                MontageId                = Guid.Parse(grpcEvent.MontageId),
                NumericalValue           = grpcEvent.NumericalValue,
                PatientStatus            = (PatientStatusInspection)grpcEvent.PatientStatus,
                Probability              = grpcEvent.Probability,
                PruneVideo               = (ralvaTra.Patient.Data.PruneVideoTypes)grpcEvent.PruneVideoType,
                ReferenceSensor          = grpcEvent.ReferenceSensor,
                StartTime                = grpcEvent.TimeStampTicks.TicksToDateTime(),
                SystemInserted           = grpcEvent.SystemInserted,
                TimestampIsPcTime        = grpcEvent.TimestampIsPcTime,
                TraceId                  = grpcEvent.TraceId.ToNullableGuid()     
            };
            return signumMarker;
        }

        /// <summary>
        /// pcTimeConverter must not be null for a non-null event, because it supplies the PC-time
        /// timestamp alongside the FENVEZA timestamp.
        /// </summary>
        public static GrpcData.Event SignumModelToGrpc(EventMarker dbEvent, VideoSyncInfo pcTimeConverter)
        {
            if (dbEvent == null)
            {
                return null;
            }
            // Mirror of GrpcToSignumModel for the full message. Guids are sent in their default
            // string form, dates as ticks, Duration as total seconds and enums as their int
            // values, which the receiving side casts back. TimeStampPcTicks is the one computed
            // field: the start time passed through pcTimeConverter.FENVEZAToPCTime, so it is
            // always sent alongside the plain TimeStampTicks.
            GrpcData.Event grpcMeasurement = new GrpcData.Event
            {
                ActiveSensor          = dbEvent.ActiveSensor,
                AmplifierSetupChanges = _AmplifierSetupChanges2(dbEvent.AmplifierSetupChanges),
                AmplifierStatus       = (int)dbEvent.AmplifierStatus,
                AnalysisSessionId     = dbEvent.AnalysisSessionId.ToString(),
                Annotation            = dbEvent.Annotation,
                CameraStatus          = (int)dbEvent.CameraStatus,
                EventContext          = ExamContextConverter.SignumModelToGrpc(dbEvent.Context),
                CreatedBy             = dbEvent.CreatedBy,
                CreationDateTicks     = dbEvent.CreationDate.Ticks,
                Deleted               = dbEvent.Deleted,
                Duration              = dbEvent.Duration.TotalSeconds,
                FENVEZAQualityStatus      = (int)dbEvent.FENVEZAQualityStatus,
                EnumerationValue      = dbEvent.EnumerationValue,
                EventId               = dbEvent.EventId.ToString(),
                EventTypeId           = dbEvent.EventTypeId.ToString(),
                Impedance             = _Impedance(dbEvent.Impedance),
                IsLive                = dbEvent.IsLive,
                KeyboardCommand       = dbEvent.KeyboardCommand,
                LastUpdatedTicks      = dbEvent.LastUpdated.Ticks,
                MeasureBox            = _MeasureBox(dbEvent.MeasureBox),
                MontageId             = dbEvent.MontageId.ToString(),
                NumericalValue        = dbEvent.NumericalValue,
                PatientStatus         = (int)dbEvent.PatientStatus,
                Probability           = dbEvent.Probability,
                PruneVideoType        = (int)dbEvent.PruneVideo,
                ReferenceSensor       = dbEvent.ReferenceSensor,
                TimeStampTicks        = dbEvent.StartTime.Ticks,
                TimeStampPcTicks      = pcTimeConverter.FENVEZAToPCTime(dbEvent.StartTime).Ticks,
                SystemInserted         = dbEvent.SystemInserted,
                TimestampIsPcTime        = dbEvent.TimestampIsPcTime,
                TraceId                  = dbEvent.TraceId.ToString()
            };

            return grpcMeasurement;
        }


        /// <summary>
        /// Builds the reduced ShortEvent message used where only identity, timing, annotation,
        /// context, impedance, probability and sensor fields are needed. It carries no amplifier,
        /// camera, patient or quality status, no measure box and no amplifier setup changes. It
        /// does send CreationDateOffset through DateTimeOffsetToGrpc. As with the full form,
        /// TimeStampPcTicks calls pcTimeConverter, so a null converter is only tolerated when
        /// dbEvent itself is null.
        /// </summary>
        public static GrpcData.ShortEvent SignumModelToShortGrpc(this EventMarker dbEvent, VideoSyncInfo pcTimeConverter)
        {
            if (dbEvent == null)
            {
                return null;
            }
            var grpcShortEvent = new GrpcData.ShortEvent()
            {
                AnalysisSessionId     = dbEvent.AnalysisSessionId.ToString(),
                Annotation            = dbEvent.Annotation,
                EventContext          = ExamContextConverter.SignumModelToGrpc(dbEvent.Context),
                CreatedBy             = dbEvent.CreatedBy,
                CreationDateTicks     = dbEvent.CreationDate.Ticks,
                CreationDateOffset    = dbEvent.CreationDateOffset.DateTimeOffsetToGrpc(),
                Duration              = dbEvent.Duration.TotalSeconds,
                EnumerationValue      = dbEvent.EnumerationValue,
                EventId               = dbEvent.EventId.ToString(),
                EventTypeId           = dbEvent.EventTypeId.ToString(),
                Impedance             = _Impedance(dbEvent.Impedance),
                LastUpdatedTicks      = dbEvent.LastUpdated.Ticks,
                NumericalValue        = dbEvent.NumericalValue,
                Probability           = dbEvent.Probability,
                PruneVideoType        = (int)dbEvent.PruneVideo,
                TimeStampTicks        = dbEvent.StartTime.Ticks,
                TimeStampPcTicks      = pcTimeConverter.FENVEZAToPCTime(dbEvent.StartTime).Ticks,
                TraceId               = dbEvent.TraceId?.ToString(),
                ActiveSensor          = dbEvent.ActiveSensor,
                ReferenceSensor       = dbEvent.ReferenceSensor,
            };
            return grpcShortEvent;
        }

        /// <summary>
        /// Copies the measure box height and offset, both in microvolts, into a new message; a null
        /// box stays null.
        /// </summary>
        private static GrpcData.MeasureBox _MeasureBox(MeasureBox measureBox)
        {
            if (measureBox == null)
            {
                return null;
            }
            return new GrpcData.MeasureBox
            {
                HeightInMicroVolts = measureBox.HeightInMicroVolts,
                OffsetInMicroVolts = measureBox.OffsetInMicroVolts
            };
        }
        /// <summary>
        /// Reverse of _MeasureBox. The MeasureBox constructor takes the offset first and the height
        /// second, so swapping the arguments would silently exchange the two values.
        /// </summary>
        private static ralvaTra.Signum.Data.MeasureBox  _MeasureBox2(GrpcData.MeasureBox measureBox)
        {
            if (measureBox == null)
            {
                return null;
            }
            return new MeasureBox(measureBox.OffsetInMicroVolts, measureBox.HeightInMicroVolts);
        }

        /// <summary>
        /// Converts impedance results to the message form. Channels on the message is a repeated
        /// field owned by the message, so it is filled with Add rather than assigned. A null
        /// Channels list on the model adds an empty sequence and leaves the repeated field empty.
        /// </summary>
        private static GrpcData.ImpedanceResults _Impedance(ImpedanceResults impedanceResults)
        {
            if (impedanceResults == null)
            {
                return null;
            }
            GrpcData.ImpedanceResults grpcImpedanceResults = new GrpcData.ImpedanceResults
            {
                Threshold = impedanceResults.Threshold
            };
            grpcImpedanceResults.Channels.Add(impedanceResults.Channels?.Select(x => new GrpcData.ImpedanceChannel
            {
                Value     = x.Value,
                LabelName = x.LabelName
            }) ?? new List<GrpcData.ImpedanceChannel>());
            return grpcImpedanceResults;
        }

        /// <summary>
        /// Reverse of _Impedance, building a new list of ImpedanceChannel entries with value and
        /// label name. The null check keeps the model's Channels non-null, giving an empty list
        /// when no channels arrive.
        /// </summary>
        private static ImpedanceResults _Impedance2(GrpcData.ImpedanceResults impedanceResults)
        {
            if (impedanceResults == null)
            {
                return null;
            }
            return new ImpedanceResults
            {
                Threshold = impedanceResults.Threshold,
                Channels  = impedanceResults.Channels !=  null
                                 ? impedanceResults.Channels.Select(x => new ImpedanceResults.ImpedanceChannel
                                 {
                                     Value     = x.Value,
                                     LabelName = x.LabelName
                                 }).ToList() : new List<ImpedanceResults.ImpedanceChannel>()
            };
        }

        /// <summary>
        /// Converts amplifier setup changes to the message. It copies the user name, then appends
        /// general property changes and per-channel changes into their two repeated fields.
        /// Per-channel changes send InputTypeId as its string form, and a null source collection
        /// yields an empty repeated field.
        /// </summary>
        private static GrpcData.AmplifierSetupChanges _AmplifierSetupChanges2(AmplifierSetupChanges amplifierSetupChanges)
        {
            if (amplifierSetupChanges == null)
            {
                return null;
            }

            GrpcData.AmplifierSetupChanges grpcAmplifierSetupChanges = new GrpcData.AmplifierSetupChanges
            {
                UserName = amplifierSetupChanges.UserName,
            };
            grpcAmplifierSetupChanges.Changes.Add(amplifierSetupChanges.Changes?.Select(x => new GrpcData.AmplifierSetupChange
            {
                PropertyName = x.PropertyName
            }) ?? new List<GrpcData.AmplifierSetupChange>());
            grpcAmplifierSetupChanges.ChannelChanges.Add(amplifierSetupChanges.ChannelChanges?.Select(x =>
                                                                                                              new GrpcData.AmplifierSetupChannelChange
                                                                                                              {
                                                                                                                  ChannelNumber = x.ChannelNumber,
                                                                                                                  InputTypeId   = x.InputTypeId.ToString(),
                                                                                                                  PropertyName  = x.PropertyName
                                                                                                              }) ?? new List<GrpcData.AmplifierSetupChannelChange>());
            return grpcAmplifierSetupChanges;
        }
        /// <summary>
        /// Builds the model's amplifier setup changes from the message by copying the user name
        /// into a new instance; a null message stays null.
        /// </summary>
        private static AmplifierSetupChanges _AmplifierSetupChanges(GrpcData.AmplifierSetupChanges amplifierSetupChanges)
        {
            if (amplifierSetupChanges == null)
            {
                return null;
            }
            return new AmplifierSetupChanges
            {
                UserName = amplifierSetupChanges.UserName, 
            };
        }
    }
}
