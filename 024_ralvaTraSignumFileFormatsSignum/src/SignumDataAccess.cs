/*
 * Stores a recording in a SignumFile and reads it back: samples, events, montages, labels, video
 * sync data, patient and exam details and segments. Incoming storage packets are queued in the
 * shared buffer and drained into the file by _WritePacketToFile, which decides from timestamps,
 * sampling rate and a force flag whether to append, start a new segment or start a new datablock.
 * Info objects are routed by their InfoType to the matching SignumFile call, and reads go back
 * through the same file object. Create or Open must run before other members, since most of them
 * use _signumFile without a null check. The static merge methods order several recordings by start
 * time, reject overlapping ones and copy them into one new file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ralvaTra.Branding;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using Toolbox.StructuredFile;
using Toolbox.Utils;

namespace ralvaTra.Signum.FileFormats.Signum
{
    public class SignumDataAccess : ADataAccessBase
    {
        #region Private Members

        /// <summary>
        /// Set by _Create or _Open and cleared by Close; while it is null only Close and IsReadOnly
        /// are usable, and the finalization members throw InvalidOperationException.
        /// </summary>
        private SignumFile _signumFile;
        /// <summary>
        /// Duration of the last packet written, kept for the next call to _WritePacketToFile; it
        /// stays zero until the first write, so the short-record rule cannot fire on the first
        /// packet.
        /// </summary>
        private TimeSpan _lastPacketDuration = TimeSpan.Zero;

        #endregion Private Members


        #region Methods

        public SignumDataAccess()
        {
        }

        protected override string _Create(Guid examId, string createByUser, string path, FileOptions? fileOptions, bool overwrite)
        {
            // The base call returns the path that is then used for the SignumFile, so the file is
            // created at the path the base decided on, not necessarily the one passed in.
            path = base._Create(examId, createByUser, path, fileOptions, overwrite);

            _signumFile = new SignumFile();
            // With no options given the file is opened for random access, which suits reads that
            // seek to arbitrary timestamps.
            _signumFile.New(path, overwrite, fileOptions ?? FileOptions.RandomAccess);
            // An empty event collection is written right after creation, so the file holds an
            // event block from the start.
            WriteInfo(DateTime.Now, new EventCollection());
            return _signumFile.FilePath;
        }

        public void SetTmpPrunedSegments(Segments prunesegment)
        {
            _signumFile.SetTmpPrunedSegments(prunesegment);
        }

        public override string FilePath
        {
            get { return _signumFile.FilePath; }
        }

        protected override bool _Open(Guid examId, string path, bool readOnly, FileOptions? fileOptions = null)
        {
            // A new SignumFile is made on every open, so a failed open leaves a fresh unopened
            // file object rather than the previous one.
            _signumFile = new SignumFile();
            ExamId = examId;
            try
            {
                _signumFile.Open(path, readOnly, fileOptions ?? FileOptions.RandomAccess);
                // A file with no segments holds no recorded data, so there is no last amplifier
                // setup to restore and no read buffer to set up.
                if (Segments != null && Segments.Count > 0)
                {
                    try
                    {
                        // The setup that was active at the end of the exam becomes the current
                        // one, so data appended later can be compared against it.
                        _amplifierSetup = GetAsRecordedAmplifierSetupCollection().GetAmplifierSetup(Segments.ExamEndTime);
                    }
                    catch (Exception e)
                    {
                        // A failed amplifier setup read only logs; the buffer is still initialised
                        // and the open still succeeds.
                        _logger.Error("Failed to read last amplifier setup", e);
                    }
                    _InitializeBuffer(_ReadInitPacket(this, Labels), false);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // Any failure in opening or setting up the buffer is logged and reported as false
                // instead of throwing.
                return false;
            }
            return true;
        }

        protected override void _OnStartRecording(AmplifierSetup amplifierSetup, StoragePacket initialStoragePacket)
        {
            // If we are infront of generating a "Continuing" file then we need to make a amplifierSetup compare in a previous file
            try
            {
                if (_amplifierSetup == null && Segments != null && Segments.Count > 0)
                {
                    _amplifierSetup = GetAsRecordedAmplifierSetupCollection().GetAmplifierSetup(Segments.ExamEndTime);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to read last amplifier setup", e);
            }

            // This runs before the base start, so the first packet of the new recording goes
            // through _WritePacketToFile with _forceNewDataBlock set and _amplifierSetup already
            // chosen.
            _ForceNewDataBlock(amplifierSetup);
            base._OnStartRecording(amplifierSetup, initialStoragePacket);
        }

        public override void Close()
        {
            if (_signumFile != null)
            {
                _signumFile.Close();
                // Clearing the reference makes a second Close do nothing and makes IsReadOnly
                // report true afterwards.
                _signumFile = null;
            }
        }

        protected override string _GetFileExtension()
        {
            return BrandHelper.GetBrand().GetFENVEZAFileExtension();
        }

        public AsRecordedMontageCollection Montages
        {
            get
            {
                return _signumFile.GetAsRecordedMontages();
            }
        }

        protected override void _OnWrite(IPacket packet)
        {
            // Both storage packet kinds are queued and then drained right away by _DequeueBuffer,
            // so writes still pass through the buffer in arrival order.
            if (packet.PacketType == PacketTypes.StoragePacket)
            {
                _buffer.Enqueue(packet as StoragePacket);
                _DequeueBuffer(false);
                return;
            }
            else if (packet.PacketType == PacketTypes.StoragePacketSkipLive)
            {
                _buffer.Enqueue(packet as StoragePacket);
                _DequeueBuffer(false);
                return;
            }
            else if (packet.PacketType == PacketTypes.MatrixPacket)
            {
                // Matrix packets are accepted and dropped here; nothing is written for them.
                return;
            }
            else if (packet.PacketType == InfoTypes.VideoSyncInfo)
            {
                InfoPacket infoPacket = packet as InfoPacket;
                var vSyncInfo = infoPacket.Info as VideoSyncInfo;
                // Only Update-type video sync packets are written; any other update type and every
                // packet type not listed here are dropped without a log.
                if (infoPacket.UpdateType == InfoUpdateType.Update)
                {
                    // The false flag here differs from the true passed by WriteInfo and
                    // UpdateVideoSyncInfo for the same call.
                    _signumFile.WriteVideoSyncInfo(vSyncInfo, false);
                }
            }
            else if (packet.PacketType == PacketTypes.ContinuousImpedancePacket)
            {
                _WriteContinuosImpedance(packet as ContinuousImpedancePacket);
            }
        }

        protected override void _OnWriteSynchronusly(IPacket packet)
        {
            if (packet.PacketType == PacketTypes.StoragePacket)
            {
                // Written straight to the file, skipping the queue used by _OnWrite.
                _WritePacketToFile(packet as StoragePacket);
                return;
            }
            throw new NotSupportedException("_OnWriteSynchronusly can only handle StoragePacket");
        }

        public override void Append(IPacket packet)
        {
            throw new NotImplementedException();
        }

        protected override void _Read(DateTime dateTime, double duration, Label[] labels, out IPacket outpacket)
        {
            try
            {
                StoragePacket storagePacket;
                // The typed overload builds the channels and fills them; errors are logged here
                // and rethrown unchanged.
                _Read(dateTime, duration, labels, out storagePacket);
                outpacket = storagePacket;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        private void _Read(DateTime dateTime, double duration, ralvaTra.Signum.Data.Label[] labels, out StoragePacket packet)
        {
            packet = new StoragePacket();
            packet.Timestamp = dateTime;
           
            // Channel layout is looked up for the segment containing dateTime; with no layout the
            // packet is returned holding only its timestamp and no channels.
            ChannelDescriptions desc = _signumFile.GetChannelDescriptions(Segments, dateTime);
            if (desc == null)
                return;
            int numChs = desc == null ? 0 : desc.Count;
            int sampleSize = _signumFile.SampleSize;
            for (int i = 0; i < numChs; i++)
            {
                AStorageSerie channel;
                // SampleSize is the byte width of one stored sample: 4 gives int series, any other
                // value gives short series.
                if (sampleSize == 4)
                {
                    channel = new StorageSerieInt();
                }
                else
                {
                    channel = new StorageSerieShort();
                }
                channel.SeriesDescriptionId = desc[i].SeriesDescriptionId;
                channel.SamplingRate = new SamplingRate((int)desc[i].ComputedSamplingRate);
                channel.Resolution = desc[i].Resolution;
                channel.Offset = desc[i].Offset;
                channel.Name = desc[i].Name;
                // Sample count is rate times duration, rounded: at 256 Hz and 0.5 s this allocates
                // 128 samples, and at 250 Hz and 0.01 s it rounds 2.5 to 2.
                channel.Alloc((int)Math.Round(channel.SamplingRate * duration));

                packet.Add(channel);
            }
            // Channels are added in description order before the file fills them for the requested
            // time window.
            _signumFile.Read(packet, dateTime, duration);
        }

        public override IPacket ReadMatrix(DateTime timestamp, Guid seriesDescriptionId)
        {
            throw new NotImplementedException("ReadMatrix");
        }

        public override void WriteInfo(DateTime createDateTime, IInfoBase settings)
        {
            try
            {
                if (settings == null)
                {
                    // A null info is ignored without a warning.
                    return;
                }
                if (settings.InfoType == InfoTypes.MontageInfo)
                {
                    _signumFile.AddAsRecordedMontage(settings as Montage);
                }
                else if (settings.InfoType == InfoTypes.EventCollectionInfo)
                {
                    _signumFile.WriteEvents(settings as EventCollection);
                }
                else if (settings.InfoType == InfoTypes.EventInfo)
                {
                    var evnt = settings as EventMarker;
                    _signumFile.AddEvent(evnt);
                }
                else if (settings.InfoType == InfoTypes.EventTypeCollectionInfo)
                {
                    _signumFile.WriteEventTypes(settings as EventTypes);
                }
                else if (settings.InfoType == InfoTypes.EventTypeInfo)
                {
                    _signumFile.AddEventType(settings as EventType);
                }
                else if (settings.InfoType == InfoTypes.LabelInfo)
                {
                    _signumFile.WriteLabels(settings as LabelCollection);
                }
                else if (settings.InfoType == InfoTypes.VideoSyncInfo)
                {
                    // The true flag here is also used by UpdateVideoSyncInfo, while _OnWrite
                    // passes false for live video sync packets.
                    _signumFile.WriteVideoSyncInfo(settings as VideoSyncInfo, true);

                }
                else if (settings.InfoType == InfoTypes.VideoFENVEZASyncPointInfo)
                {
                    _signumFile.AddVideoSyncPoint(settings as VideoFENVEZASyncPoint);
                }
                else if (settings.InfoType == ExtensionInfoTypes.ExamInfo)
                {
                    _signumFile.Exam = settings as ExamInfo;
                }
                else if (settings.InfoType == ExtensionInfoTypes.PatientInfo)
                {
                    _signumFile.Patient = settings as PatientInfo;
                }
                else if (settings.InfoType == ExtensionInfoTypes.VisitInfo)
                {
                    _signumFile.Visit = settings as VisitInfo;
                }
                else if (settings.InfoType == ExtensionInfoTypes.NotchFrequencyInfo)
                {
                    _signumFile.NotchFrequency = settings as NotchFrequencyInfo;
                }
                else if (settings.InfoType == InfoTypes.LicenseInfo)
                {
                    _signumFile.License = settings as LicenseInfo;
                }
                else if (settings.InfoType == InfoTypes.OverviewInfo)
                {
                }
                else if (settings.InfoType == InfoTypes.ConfigMontageCollection)
                {
                    _signumFile.WriteConfigMontages(settings as ConfigMontageCollection);
                }
                else if (settings.InfoType == InfoTypes.SoftwareVersionInfo)
                {
                    _signumFile.WriteSoftwareVersion(settings as SoftwareVersionInfo);
                }
                else if (settings.InfoType == InfoTypes.ContinuousImpedanceInfo)
                {
                    _signumFile.WriteContinuousImpedance(settings as ContinuousImpedanceCollection);
                }
                else
                    _logger.Warn("Don't know how to handle info with id=" + settings.InfoType.ToString());
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // Errors from the file are logged and then rethrown to the caller.
                throw;
            }
        }

        public EventMarker AddOrModifyEvent(EventMarker marker)
        {
            // Returns whatever marker SignumFile.AddEvent returns, the same call that WriteInfo
            // uses for a single EventInfo.
            return _signumFile.AddEvent(marker);
        }

        public override void DeleteInfo(IInfoBase settings)
        {
            if (settings.InfoType == InfoTypes.EventInfo)
            {
                var evnt = settings as EventMarker;
                _signumFile.DeleteEvent(evnt);
            }
            else if (settings.InfoType == InfoTypes.EventCollectionInfo)
            {
                var evntCol = settings as EventCollection;
                _signumFile.DeleteEvents(evntCol);
            }
            else
                throw new NotImplementedException();
        }

        protected override LabelCollection _ReadLabels()
        {
            return _signumFile.ReadLabels();
        }
        
        protected override IInfoBase _ReadEvent(Guid uniqueId)
        {
            // Reads the full event list, already filtered by pruning, so a pruned-away event is
            // not found here.
            var events = _ReadEvents() as EventCollection;
            if (events == null)
                return null;

            // SingleOrDefault returns null when no event matches and throws if two events share
            // the same id.
            return events.SingleOrDefault(e => e.EventId == uniqueId);
        }

        protected override IInfoBase _ReadEvents()
        {
            EventCollection evntCol = _signumFile.ReadEvents();
            // When the file is virtually pruned, events are cut down to the segments that remain
            // after the prune.
            if (_signumFile.IsVirtuallyPruned())
                evntCol = evntCol.Prune(_ReadSegments());
            return evntCol;
        }

        protected override IInfoBase _ReadEventTypes()
        {
            return _signumFile.ReadEventTypes();
        }

        protected override VideoSyncInfo _ReadVideoSyncInfo(VideoStreamType streamType)
        {
            VideoSyncInfo si = _signumFile.ReadVideoSyncInfo(streamType);
            // Fill in path to video. Path will not be persisted since we only know it after we have opened the file
            if (si != null && string.IsNullOrEmpty(si.VideoPath))
            {
                // The fallback is the folder that holds the opened file.
                si.VideoPath = Path.GetDirectoryName(FilePath);
            }
            return si;
        }

        protected override IInfoBase _ReadExamInfo()
        {
            return _signumFile.Exam;
        }

        protected override IInfoBase _ReadPatientInfo()
        {
            return _signumFile.Patient;
        }

        protected override IInfoBase _ReadVisitInfo()
        {
            return _signumFile.Visit;
        }

        protected override IInfoBase _ReadNotchFrequencyInfo()
        {
            return _signumFile.NotchFrequency;
        }

        protected override IInfoBase _ReadLicenseInfo()
        {
            return _signumFile.License;
        }

        protected override IInfoBase _ReadChannelDescriptionsInfo()
        {
            return _signumFile.GetAllChannelDescriptions();
        }

        protected override Segments _ReadSegments()
        {
            return _signumFile.ReadSegments();
        }

        protected override AsRecordedAmplifierSetupCollection _OnReadAmplifierSetups()
        {
            return _signumFile.ReadAmplifierSetups();
        }

        protected override ConfigMontageCollection _ReadConfigMontages()
        {
            return _signumFile.GetConfigMontages();
        }

        public override AsRecordedMontageCollection GetAsRecordedMontageCollection(Guid displayId)
        {
            // Montages reads from the file on each access, so this method reads the montage list
            // twice.
            if (Montages != null)
            {
                var montages = Montages.Where(m => m.DisplayId == displayId);
                // No match gives null rather than an empty collection.
                if (montages.Count() > 0)
                    return new AsRecordedMontageCollection(montages);
            }
            return null;
        }

        public override bool SupportsPacket(Guid packetTypeId, out bool canAppend)
        {
            // Only storage and matrix packets are reported as supported, both as appendable; every
            // other id reports false for both.
            if (packetTypeId == PacketTypes.StoragePacket)
            {
                canAppend = true;
                return true;
            }
            else if (packetTypeId == PacketTypes.MatrixPacket)
            {
                canAppend = true;
                return true;
            }
            else
            {
                canAppend = false;
                return false;
            }
        }

        protected override void _OnRefreshAll()
        {
            // The file is refreshed first, then the base refresh runs.
            _signumFile.RefreshAll();
            base._OnRefreshAll();
        }

        protected override void _OnDequeueBuffer()
        {
            StoragePacket packet;
            // Writes every queued packet in queue order until Dequeue reports the buffer empty.
            while (_buffer.Dequeue(out packet))
            {
                _WritePacketToFile(packet);
            }
        }

        protected void _WriteContinuosImpedance(ContinuousImpedancePacket packet)
        {
            _signumFile.Write(packet);
        }

        protected virtual void _WritePacketToFile(StoragePacket packet) //this method is not threadsafe
        {
            // With no current segment the first packet opens a datablock, and the force and
            // new-segment flags are cleared so the branches below do not open a second one for the
            // same packet.
            if (_signumFile.CurrentSegment == null)
            {
                _signumFile.StartNewDatablock(packet.Timestamp, packet.SampleCounterFirst, _amplifierSetup);
                _forceNewDataBlock = false;
                packet.NewSegment = false;
            }
            // A zero-length packet is dropped after the datablock check, so it can still open the
            // first datablock but writes no data.
            if (packet.Duration == TimeSpan.Zero) // Skip empty packets
                return;

            // Gap between this packet's start and the end of the data already in the current
            // segment.
            var deltaTime = packet.Timestamp - _signumFile.CurrentSegment.EndTime;
            
            // A negative gap means the packet starts before the file's current end; it is compared
            // with what is stored and then discarded, so data is never written twice.
            if (deltaTime.TotalSeconds < 0)
            {
                _logger.InfoFormat("A packet is being attempted to be written to the file but data with the same timestamp ({0:o}) " +
                                  "already exists. The new data will be ignored.\nNew packet end time = {1:o}\nCurrent file end time = {2:o}",
                    packet.Timestamp, packet.Timestamp + packet.Duration, _signumFile.CurrentSegment.EndTime);
                try 
                {
                    StoragePacket existing;
                    // Labels are null here; the stored data for the same window is read back only
                    // for comparison.
                    _Read(packet.Timestamp, packet.Duration.TotalSeconds, null, out existing);
                    // A mismatch only logs a warning; the existing data is kept either way.
                    if (!packet.SerializedData.SequenceEqual(existing.SerializedData))
                    {
                        _logger.WarnFormat("The new packet (Duration = {0:c}, Count = {1}) does not match the existing packet (Duration = {2:c}, Count = {3})", 
                            packet.Duration, packet.Count, existing.Duration, existing.Count);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("Failed to read packet at position {0:o} with duration {1:c} to compare " + 
                        "with the one that is being added that has the same timestamp and duration {2:c}", packet.Timestamp, deltaTime.Duration(), packet.Duration), 
                        e);
                }
                // The packet is discarded whether the comparison matched, differed or failed.
                return;
            }
            else if (_forceNewDataBlock || (deltaTime.TotalSeconds > 2.0 / packet.BaseSamplingRate) 
                || (_lastPacketDuration > TimeSpan.Zero && _lastPacketDuration < DataRecordDuration))
            {
                try
                {
                    _signumFile.StartNewDatablock(packet.Timestamp, packet.SampleCounterFirst, _amplifierSetup);
                }
                finally
                {
                    // The flag is cleared even when StartNewDatablock throws, so the following
                    // packet is not forced into another datablock.
                    _forceNewDataBlock = false;
                }
            }
            else if (packet.NewSegment)
            {
                _signumFile.StartNewSegment(packet.Timestamp, packet.SampleCounterFirst);
            }
            _signumFile.Write(packet);
            // Saved only after a successful write, so a skipped or discarded packet does not
            // change the short-record check.
            _lastPacketDuration = packet.Duration;
        }

        protected override TimeSpan _GetDataFrameDuration()
        {
            return _signumFile.DataFrameDuration;
        }

        public override bool IsReadOnly
        {
            get 
            {
                // A closed or never-opened access reports read-only instead of failing.
                if (_signumFile == null)
                    return true;
                return _signumFile.IsReadOnly;
            }
        }

        public override int ChannelCount
        {
            get
            {
                int maxCount = 0;
                var channelsDescription = _signumFile.GetAllChannelDescriptions();
                if (channelsDescription != null && channelsDescription.Count > 0)
                {
                    // Returns the largest channel count over all stored description sets, or 0
                    // when there are none; at 19 channels in one segment and 21 in another it
                    // reports 21.
                    maxCount = channelsDescription.Max(x => x.Count);
                }
                return maxCount;
            }
        }

        #endregion Methods

        protected override void _OnFinalize()
        {
            if (_signumFile == null)
            {
                // Finalization is stored in the file, so it needs an open file.
                throw new InvalidOperationException("_signumFile can't be null when finalizing");
            }
            _signumFile.IsFinalized = true;
            base._OnFinalize();
        }

        protected override bool _GetIsFinalized()
        {
            if (_signumFile == null)
            {
                throw new InvalidOperationException("_signumFile can't be null when getting finalization status");
            }
            // The flag is read from the file each time.
            return _signumFile.IsFinalized;
        }

        protected override Segments _GetSegments()
        {
            return _signumFile.Segments;
        }

        public override int SampleSize
        {
            get
            {
                return _signumFile.SampleSize;
            }
        }

        public override Segments VirtualPrune(VirtualPruneInfo virtualPruneInfo)
        {
            if (virtualPruneInfo.UndoPrune)
            {
                // Undoing a prune writes null pruned segments and then returns the segments read
                // back from the file.
                _signumFile.WritePrunedSegments(null);
                return _signumFile.ReadSegments();
            }
            else
            {
                _signumFile.WritePrunedSegments(virtualPruneInfo.PrunedSegments);
                // The given pruned segments are written to the file and the same object is
                // returned to the caller.
                return virtualPruneInfo.PrunedSegments;
            }
        }

        public override bool IsVirtuallyPruned
        {
            get
            {
                return _signumFile.IsVirtuallyPruned();
            }
        }

        public override bool CanVirtualPrune
        {
            get
            {
                // Virtual pruning is always offered for this format.
                return true;
            }
        }



        #region Merge
        public delegate void MergeProgressDelegate(double progress);

        /// <summary>
        /// The first file, in time order, is the template for the new file; the other files are
        /// then appended one by one. Progress goes from 0 to 1 in steps of one over the file count:
        /// with three files it reports 0, 1/3, 2/3 and 1.
        /// </summary>
        public static void MergeFiles(PatientInfo mergedpatient, VisitInfo mergedVisit,
            ExamInfo mergedExam,  List<string> filesToMerge, string destpath, MergeProgressDelegate reportprogress)
        {
            // Progress 0 is reported before the ordering step, which opens every input file and
            // can throw on overlap.
            reportprogress(0);

            //Sorting the file so in the right time order
            List<string> orderedFilesToMerge = OrderFilesAndCheckOverLap(filesToMerge);

            ILog log = LogManager.GetLogger(typeof(SignumDataAccess));
            String files = string.Empty;
            foreach(string file in orderedFilesToMerge)
            {
                files += file + "\r\n";
            }
            log.Info("MergeFiles - new Exam: " + mergedExam.ExamId + "\r\n" + files);

            //First File to be Merged
            string firstFile = orderedFilesToMerge.First();

            // The first file is removed from the ordered list so the loop below only appends the
            // rest.
            orderedFilesToMerge.Remove(firstFile);
           

            //Open the first file as a DataAccess
            var srcAccess = new SignumDataAccess();
            // Opened read-only with a new random exam id, since this is only a copy source.
            srcAccess.Open(Guid.NewGuid(), firstFile, true);
            
            // Create a new File with correct meta data and all the events & eventTypes
            var destAccess = new SignumDataAccess();
            TaskProgress taskProgress = new TaskProgress();
            // The new file gets the merged patient, exam and visit details and is closed so it can
            // be reopened for writing.
            destAccess.CreateFrom(srcAccess, mergedpatient, mergedExam, mergedVisit, destpath, taskProgress, null);
            destAccess.Close();

            //Append all other files to the new file one at the time.
            destAccess.Open(Guid.NewGuid(), destpath, false);
            var progress = 1.0;
            // filesToMerge still holds every input, so this divides by the full file count while
            // the loop walks one file fewer.
            reportprogress(progress / filesToMerge.Count);
            foreach (string filetoappend in orderedFilesToMerge)
            {
                using (var srcAccessToAppend = new SignumDataAccess())
                {
                    // The destination's video sync info is read before the source is opened, so it
                    // reflects everything merged so far.
                    var VSI = destAccess.ReadInfo(InfoTypes.VideoSyncInfo) as VideoSyncInfo;
                    srcAccessToAppend.Open(Guid.NewGuid(), filetoappend, true);
                    TaskProgress copyProg = new TaskProgress();                  

                    if (destAccess._IsDuplicateVideoFilenamesDetected(srcAccessToAppend))
                    {
                        // Handle Duplicate Filenames
                        log.Info("Duplicate video file names detected for merge");
                        // The mask differs from the 0xFFFF used in the other branch, and the
                        // duplicated video files are then handled by a separate copy step.
                        destAccess.CopyFrom(srcAccessToAppend, 0xFFBF, copyProg);  // Ignore FENVEZAVideoSyncPoints & rename the VideoFiles from the appended VSI
                        destAccess._CopyDuplicatedVideoFilesForMerge(srcAccessToAppend, copyProg);
                    }
                    else
                    {
                        destAccess.CopyFrom(srcAccessToAppend, 0xFFFF, copyProg);
                        var newVSI  = srcAccessToAppend.ReadInfo(InfoTypes.VideoSyncInfo) as VideoSyncInfo;
                        // Video files of the appended recording are added to the destination list
                        // and the whole list is written back. This only applies when there is
                        // video sync info, when either side has any.
                        if (VSI == null)
                            VSI = newVSI;
                        else if (newVSI != null)
                            foreach (VideoFile videoFile in newVSI.VideoFiles)
                                VSI.Add(videoFile);
                        destAccess.WriteInfo(DateTime.Now, VSI);
                    }
                }
                progress = progress + 1;
                reportprogress(progress / filesToMerge.Count);
            }
            // The merged file is finalized once every file has been appended.
            destAccess.FinalizeRecording();
        }

        private static List<string> OrderFilesAndCheckOverLap(List<string> filesToMerge)
        {
            //Collects All Segments
            var allSegments = new Segments();
            //We collect all the dates and files.
            var allDates = new SortedDictionary<DateTime, string>();

            // Each file is opened read-only once, only to read its segments and start time.
            foreach (var filetoOrder in filesToMerge)
            {
                using (var srcAccessToOrder = new SignumDataAccess())
                {
                    //Reads all segments

                    srcAccessToOrder.Open(Guid.Empty, filetoOrder, true);
                    var segments = srcAccessToOrder.ReadInfo(InfoTypes.Segments) as Segments;
                    
                    //checks they don't overlap
                    foreach (var segment in segments)
                    {
                        // Each segment is checked against the segments from all files read so far
                        // and from earlier in the same file, so any overlap stops the whole merge
                        // with an exception.
                        if (allSegments.OverLaps(segment) == true)
                        {
                            ExamInfo examInfoToMerge = srcAccessToOrder._ReadExamInfo() as ExamInfo;
                            if (examInfoToMerge != null)
                                throw new Exception("Segments in exam with exam ID: " + examInfoToMerge.Id + " in file: " + filetoOrder + ", overlap segments from other files, please prune overlapping data.");
                            else
                                throw new Exception("Segments in file " + filetoOrder + ", overlap segments from other files, please prune overlapping data.");
                        }
                        else
                            allSegments.Add(segment);
                    }
                    //Your now ready to order the output stream
                    allDates.Add(segments.ExamStartTime, filetoOrder);
                }
            }
            // SortedDictionary keeps keys in ascending order, so the paths come back earliest
            // first.
            return allDates.Values.ToList<string>();
        }
        #endregion Merge

        protected override IInfoBase _ReadSoftwareVersion()
        {
            return _signumFile.GetSoftwareVersion();
        }

        protected override ContinuousImpedanceCollection _GetContinuousImpedanceCollection()
        {
            return _signumFile.GetContinuousImpedance();
        }

        public void UpdateVideoSyncInfo(string destExtenstion)
        {
            try
            {
                // With no open file this does nothing, and any error below is logged instead of
                // thrown.
                if (_signumFile != null)
                {
                    // Only the normal video stream is updated, and a null result leaves the file
                    // unchanged.
                    VideoSyncInfo vsi = this.ReadVideoSyncInfo((int)VideoStreamType.NORMAL);
                    if (vsi == null)
                        return;
                    // The video file names in vsi are changed in place and then written back.
                    _UpdateAllVideoExtensionInVSI(ref vsi, destExtenstion);
                    _signumFile.WriteVideoSyncInfo(vsi, true);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void _UpdateAllVideoExtensionInVSI(ref VideoSyncInfo vsi, string destExtenstion)
        {
            try
            {
                // Maps the base name of every file in the video folder that ends with
                // destExtenstion; with ".mp4" a folder file "rec01.mp4" gives the key "rec01".
                Dictionary<string, int> allMp4Files = Directory.GetFiles(vsi.VideoPath)
                    .Where(f => f.EndsWith(destExtenstion))
                    .Select((value, index) => new { value, index }).ToDictionary(pair => Path.GetFileNameWithoutExtension(pair.value), pair => pair.index);
                if (allMp4Files.Count > 0)
                {
                    foreach (VideoFile videoFile in vsi.VideoFiles)
                    {
                        // Path.GetExtension includes the dot, so destExtenstion must include it
                        // for entries that already have it to be skipped.
                        if (Path.GetExtension(videoFile.VideoFileName) == destExtenstion)
                            continue;
                        // An entry is renamed only when a file with the same base name and the
                        // target extension exists: "rec01.avi" becomes "rec01.mp4" when
                        // "rec01.mp4" is in the folder, and stays as it is otherwise.
                        if (allMp4Files.ContainsKey(Path.GetFileNameWithoutExtension(videoFile.VideoFileName)))
                        {
                            _logger.Info("_UpdateVideoExtensionInVSI : Updating vsi points for file " + videoFile.VideoFileName + " to " + destExtenstion);
                            videoFile.VideoFileName = Path.ChangeExtension(videoFile.VideoFileName, destExtenstion);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors such as a missing video folder are logged and leave the rest of vsi as it
                // was.
                _logger.Error(e);
            }
        }
    }
}
