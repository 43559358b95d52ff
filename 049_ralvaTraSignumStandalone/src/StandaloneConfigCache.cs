/*
 * Supplies settings objects for a standalone reader, either from a supplied config reader or, when
 * that reader is null, from defaults built in code. With a reader, GetConfigInfo fetches the
 * serialized bytes for one info-type Guid. It decompresses them when the server version is 1.1 or
 * later, then deserializes them into a settings array. Failures whose message mentions
 * "Unrecognized" become a logged warning and a null result. Without a reader, each known info type
 * gets fixed default objects whose ids point at one another, such as a perspective that names the
 * as-recorded montage and the default palette. GetConfigInfos calls GetConfigInfo once per
 * requested type, and Dispose releases the reader.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using Toolbox.Utils.Compression;

namespace ralvaTra.Signum.Standalone
{
	public class StandaloneConfigCache : IConfigCache, IDisposable
	{
		private static ILog _logger = LogManager.GetLogger(typeof(StandaloneConfigCache));

		/// <summary>
		/// Source of the serialized settings. When it is null, GetConfigInfo builds defaults
		/// instead, and Dispose disposes it only if it implements IDisposable.
		/// </summary>
		IReader _configReader;

		/// <summary>
		/// Decides whether fetched bytes are compressed: only servers at version 1.1 or later send
		/// bytes that pass through Decompress before deserializing.
		/// </summary>
		System.Version _serverVersion;

		CompressionLogics _compression;

		public event EventHandler<ConfigCacheChangedEventArgs> ConfigCacheChanged;

		public StandaloneConfigCache(IReader configReader, System.Version serverVersion)
		{
			_configReader = configReader;
			_serverVersion = serverVersion;
			_compression = new CompressionLogics(10);
		}					

		public void Apply(ISettingsInfo info)
		{
			
		}

		public void ApplyConfigInfos(ISettingsInfo[] infos)
		{
			throw new NotImplementedException();
		}

		public void Save(bool doNotSetLastUpdated = false)
		{
			throw new NotImplementedException();
		}

		public void Delete(ISettingsInfo info)
		{
			throw new NotImplementedException();
		}

		public ISettingsInfo[] GetConfigInfo(Guid infoType)
		{
			if (_configReader != null)
			{
				try
				{
					var bytes = _configReader.GetConfigInfo(infoType);

					// Example: with server version 1.0 the raw bytes are deserialized directly;
					// with 1.1 or 2.3 the comparison holds, so the bytes are decompressed first.
					if (_serverVersion >= new Version(1, 1))
					{
						bytes = _compression.Decompress(bytes);
					}

					return bytes.DeserializeSettingsInfoArray(infoType);
				}
				catch (Exception ex)
				{
					// Only an error whose message contains "Unrecognized" is turned into a warning
					// and a null array, so callers must handle null. Every other error is rethrown
					// with its stack trace kept.
					if (ex.Message.Contains("Unrecognized"))
					{
						_logger.Warn("The server does not recognize the info", ex);
						return null;
					}

					throw;
				}
			}
			else
			{
				// Reader-less defaults are built fresh on each call, so every caller gets new
				// objects.
				if (infoType == InfoTypes.MeasurementToolInfo)
				{
					var frequencyMeasurement = new MeasurementTool(MeasurementTools.FrequencyMeasurement, "Frequency Measurement", EventTypes.FrequencyMeasurement);
					var timeMeasurement = new MeasurementTool(MeasurementTools.TimeMeasurement, "Time Measurement", EventTypes.TimeMeasurement);
					return new[] { frequencyMeasurement, timeMeasurement };
				}
				if (infoType == InfoTypes.EventTypeInfo)
				{
					var annotationEvent = new EventType(EventTypes.Annotation, Localization.Strings.AnnotationString, string.Empty, false, 0, EventType.EventEditType.All);
					var annotationDurationEvent = new EventType(EventTypes.AnnotationDuration, Localization.Strings.AnnotationString, string.Empty, true, 0, EventType.EventEditType.All);
					var recordingStart = new EventType(EventTypes.RecordingStart, "Recording start", string.Empty, false, 0, EventType.EventEditType.All);
					var recordingStop = new EventType(EventTypes.RecordingStop, "Recording stop", string.Empty, false, 0, EventType.EventEditType.All);
					var hostOn = new EventType(EventTypes.HostOn, "Host on", string.Empty, false, 0, EventType.EventEditType.All);
					var hostOff = new EventType(EventTypes.HostOff, "Host off", string.Empty, false, 0, EventType.EventEditType.All);
					var patientEvent = new EventType(EventTypes.PatientEvent, "Patient", string.Empty, false, 0, EventType.EventEditType.All);
					var frequencyMeasurement = new EventType(EventTypes.FrequencyMeasurement, "Frequency Measurement", string.Empty, false, 0, EventType.EventEditType.All);
					var timeMeasurement = new EventType(EventTypes.TimeMeasurement, "Time Measurement", string.Empty, false, 0, EventType.EventEditType.All);
					return new[] { annotationEvent, annotationDurationEvent, recordingStart, recordingStop, hostOn, hostOff, patientEvent, frequencyMeasurement, timeMeasurement };
				}
				if (infoType == InfoTypes.EventPaletteInfo)
				{
					// This palette id is the same one the default perspective sets as its
					// EventPaletteId, so that perspective resolves to this palette.
					var eventPalette = new EventPalette(null) { EventPaletteId = EventPalettes.DefaultPaletteId };
					return new[] { eventPalette };
				}
				if (infoType == InfoTypes.PerspectiveInfo)
				{
					// The perspective and label system ids come from Guid.NewGuid and so differ on
					// every call. Only the montage and palette references are stable across calls.
					var perspective = new Perspective(Guid.NewGuid(), new Guid[0]);
					perspective.AllChannelControl = new AllChannelControl(70, 100);
					perspective.MontageId = Montage.AsRecordedMontageId;
					perspective.MontageIds = new[] { Montage.AsRecordedMontageId };
					perspective.EventPaletteId = EventPalettes.DefaultPaletteId;
					perspective.Timebase = new Timebase(TimeBaseUnitType.seconds, 30);
					perspective.Name = "Default";
					return new[] { perspective };
				}
				if (infoType == InfoTypes.MontageInfo)
				{
					// The as-recorded montage id is the one the default perspective selects. Both
					// montages share the review type and have no traces.
					var recordingMontage = new Montage(Montage.AsRecordedMontageName, Montage.AsRecordedMontageId, ContextTypes.MontageTypeId.ReviewMontage, new MontageTrace[0], -1, new Guid[0]);
					var inputMontage = new Montage("Input", Montage.InputMontageId, ContextTypes.MontageTypeId.ReviewMontage, new MontageTrace[0], -2, new Guid[0]);
					return new[] { inputMontage, recordingMontage };
				}
				if (infoType == InfoTypes.LabelSystemInfo)
				{
					var labelSystem = new LabelSystem();
					labelSystem.LabelSystemId = Guid.NewGuid();
					labelSystem.LabelSystemName = "Anonymous";
					return new[] { labelSystem };
				}
				if (infoType == InfoTypes.TransformationInfo)
				{
					// Each transformation pairs a server processor type and a controls type, both
					// named together with their assembly file, under a fixed Guid. The trailing
					// numbers are passed on as given.
					var medianAmplitude = new Transformation(Guid.Parse("F1055708-D257-4EA9-B3FD-A30DBB869E72"), "Median Amplitude", "MA",
						"ralvaTra.Signum.Server.Processors.MedianAmplitudeProcessor", "ralvaTra.Signum.Server.dll", "ralvaTra.Signum.Controls.Transformations.MedianAmplitude",
						"ralvaTra.Signum.Controls.dll",16,0);

					var powerSpectrum = new Transformation(Guid.Parse("F1055708-D257-4EA9-B3FD-A30DBB869E74"), "Power Spectrum Density", "PSD",
						"ralvaTra.Signum.Server.Processors.PowerSpectrumProcessor", "ralvaTra.Signum.Server.dll", "ralvaTra.Signum.Controls.Transformations.PowerSpectrum",
						"ralvaTra.Signum.Controls.dll",16,0);

					var aFENVEZA = new Transformation(Guid.Parse("F1055708-D257-4EA9-B3FD-A30DBB869E83"), "aFENVEZA", "aFENVEZA",
						"ralvaTra.Signum.Server.Processors.aFENVEZAProcessor", "ralvaTra.Signum.Server.dll", "ralvaTra.Signum.Controls.Transformations.aFENVEZATrend",
						"ralvaTra.Signum.Controls.dll", 0.125, 0);

					var relativeAssymmetry = new Transformation(Guid.Parse("F1055708-D257-4EA9-B3FD-A30DBB869E81"), "Relative Assymmetry", "RASSYM",
						"ralvaTra.Signum.Server.Processors.RelativeAsymmetryProcessor", "ralvaTra.Signum.Server.dll", "ralvaTra.Signum.Controls.Transformations.RelativeAsymmetry",
						"ralvaTra.Signum.Controls.dll", 16,0);

					var generalTrend = new Transformation(Guid.Parse("F1055708-D257-4EA9-B3FD-A30DBB869E77"), "General", "General",
						"ralvaTra.Signum.Server.Processors.GenericTrend", "ralvaTra.Signum.Server.dll", "ralvaTra.Signum.Controls.Transformations.GeneralTrend",
						"ralvaTra.Signum.Controls.dll", 1, 0);

					// Heart rate and R-R interval use the same PanTompkinsProcessor. They differ
					// in control type and in the first field of their configuration string.
					var heartRate = new Transformation(Guid.Parse("f1055708-d257-4ea9-b3fd-a30dbb869e84"), "Heart Rate", "HR",
						"ralvaTra.Signum.Server.Processors.PanTompkinsProcessor", "ralvaTra.Signum.Server.dll", "ralvaTra.Signum.Controls.Transformations.PanTompkinsTrend",
						"ralvaTra.Signum.Controls.dll", 1, 0, 1 ,1,null,"HR;200;0.6;0.35;30;10;8");

					var rrInterval = new Transformation(Guid.Parse("f1055708-d257-4ea9-b3fd-a30dbb869e85"), "R-R Interval", "R-R",
						"ralvaTra.Signum.Server.Processors.PanTompkinsProcessor", "ralvaTra.Signum.Server.dll", "ralvaTra.Signum.Controls.Transformations.PanTompkinsRRTrend",
						"ralvaTra.Signum.Controls.dll", 1, 0, 1, 1, null, "R-R;200;0.6;0.35;30;10;8");

					var brainStateOfTheNewborn = new Transformation(Guid.Parse("F1055708-D257-4EA9-B3FD-A30DBB869E87"), "Brain State of the Newborn", "BSN",
						"ralvaTra.Signum.Server.Processors.BSNProcessor", "ralvaTra.Signum.Server.dll", "ralvaTra.Signum.Controls.Transformations.BSNTrend",
						"ralvaTra.Signum.Controls.dll", 60, 0);

					var bsnsd = new Transformation(Guid.Parse("F1055708-D257-4EA9-B3FD-A30DBB869E88"), "BSN Seizure Detection", "SD",
						"ralvaTra.Signum.Server.Processors.BSNSDProcessor", "ralvaTra.Signum.Server.dll", "ralvaTra.Signum.Controls.Transformations.BSNSDTrend",
						"ralvaTra.Signum.Controls.dll", 16,12);


					return new[] { medianAmplitude, powerSpectrum, aFENVEZA, relativeAssymmetry, generalTrend, heartRate, rrInterval, brainStateOfTheNewborn , bsnsd};
				}
				if (infoType == InfoTypes.SensorTypeInfo)
				{
					// FENVEZA and its reference use the short constructor; the other sensor types
					// spell out unit, polarity and the two numeric values.
					var fenveza = new SeriesDescription(SeriesDescriptions.FENVEZA);
					var fenvezaReference = new SeriesDescription(SeriesDescriptions.FENVEZAReference);
					var ekg = new SeriesDescription(SeriesDescriptions.EKG, SeriesDescriptions.NameFromGuid(SeriesDescriptions.EKG), true, "uV", Polarity.StandardPositiveUp, 700, 512);
					var photic = new SeriesDescription(SeriesDescriptions.Photic, SeriesDescriptions.NameFromGuid(SeriesDescriptions.Photic), true, "uV", Polarity.StandardPositiveUp, 70, 512);
					var saO2 = new SeriesDescription(SeriesDescriptions.SaO2, SeriesDescriptions.NameFromGuid(SeriesDescriptions.SaO2), true, "%", Polarity.StandardPositiveUp, 70, 1);

					return new[] { fenveza, fenvezaReference, ekg, photic, saO2 };
				}


				// Any other info type gets an empty array whose element type is the cache type for
				// that Guid. The as-cast yields null rather than throwing if that array cannot be
				// treated as ISettingsInfo[].
				return Array.CreateInstance(ralvaTra.Signum.Data.InfoTypes.GetCacheTypeFromInfoType(infoType), 0) as ISettingsInfo[];
			}
		}

		public void Dispose()
		{
			// The cache owns the reader and disposes it here, so callers must not use the reader
			// after disposing the cache.
			if (_configReader is IDisposable)
			{
				(_configReader as IDisposable).Dispose();
			}
		}

		public IEnumerable<Tuple<Guid, ISettingsInfo[]>> GetConfigInfos(Guid[] infoTypes)
		{
			// Results are built eagerly in input order, with one GetConfigInfo call per Guid. A
			// duplicate Guid is fetched twice, and a null array from an unrecognized type stays in
			// the list. Any other exception aborts the whole call, and a null infoTypes array
			// throws in the foreach.
			List<Tuple<Guid, ISettingsInfo[]>> ret = new List<Tuple<Guid, ISettingsInfo[]>>();

			foreach (var infoType in infoTypes)
			{
				ret.Add(new Tuple<Guid, ISettingsInfo[]>(infoType, GetConfigInfo(infoType)));
			}

			return ret;
		}

		public IEnumerable<Tuple<Guid, ISettingsInfo[]>> GetConfigInfos22(Guid[] infoTypes)
		{
			// Returns exactly what GetConfigInfos returns for the same input.
			return GetConfigInfos(infoTypes);
		}

		public void SetExclusiveExamLabels(LabelCollection exclusiveExamLabels)
		{
			
		}

		public void SaveConfigInfoes(List<Guid> infoTypes)
		{
			throw new NotImplementedException();
		}

		public void RefreshAll()
		{
			throw new NotImplementedException();
		}
	}
}
