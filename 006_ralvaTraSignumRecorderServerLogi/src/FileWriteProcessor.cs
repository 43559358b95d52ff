/*
 * Records the packets passing through this processor into an exam file on its own write thread.
 * _Process appends each call's output packets, plus a recording status packet at most about every
 * 900 ms, to a concurrent queue. The write thread peeks each packet, dispatches it by type and
 * only then dequeues it: info packets update cached state (amplifier setup and status, recording
 * command, montage, pending impedance), an exam info packet creates the file, and storage packets
 * start, extend or stop recording segments. _fileLockObject guards _file and is also the monitor
 * that the write thread pulses when the queue drains. Video file ready infos start background .avi
 * to .mp4 conversions tracked in _convertVideoTasks. Finalizing, closing and disposing first write
 * any pending impedance event and then finalize the file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.Signum;
using ralvaTra.Signum.LittleHelper.Video;
using ralvaTra.Signum.Server;
using ralvaTra.Signum.Server.Processors;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class FileWriteProcessor : AInfoPacketProcessor
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(FileWriteProcessor));

        /// <summary>
        /// The open exam file, or null while no exam is open; it is assigned by _CreateFile or
        /// PowerLossRecovery and cleared by Reset, CloseFile and Dispose, always under
        /// _fileLockObject.
        /// </summary>
        private FENVEZAExam _file;


        #region Info objects

        /// <summary>
        /// Latest recording command from a recorder command info; Reset and Dispose replace it with
        /// a default RecordingCommand.
        /// </summary>
        private RecordingCommand _recordingCommand;
        /// <summary>
        /// Setup used to start each new segment; a changed setup stops the current segment, so the
        /// next storage packet starts one with the new setup.
        /// </summary>
        private AmplifierSetup _amplifierSetup;
        private Montage _montage;
        /// <summary>
        /// Cached by _ProcessPacketInQue before _OnAmplifierStatusPacket runs for the same packet,
        /// which reads this field rather than its argument.
        /// </summary>
        private AmplifierStatus _amplifierStatus;
        private readonly object _fileLockObject = new object();
        /// <summary>
        /// Last impedance result not yet written; _WriteImpedanceEventIfExists turns it into one
        /// event and clears it.
        /// </summary>
        private ImpedancePacket _impedancePacket;
        private readonly ConcurrentQueue<DateTime> _pendingSegmentChangeTimes = new ConcurrentQueue<DateTime>();

        #endregion

        /// <summary>
        /// A status packet is added on the first _Process call after more than 900 ms have passed
        /// since construction or since the last one was added.
        /// </summary>
        private readonly TimeSpan _recordingStatusSendInterval = TimeSpan.FromMilliseconds(900);
        private readonly Stopwatch _sendRecordingStatusStopWatch;

        /// <summary>
        /// Thread for handling timed RecordingStatusPackets
        /// </summary>
        private readonly Thread _writeThread;

        /// <summary>
        /// Cleared by _StopThread; the write loop still keeps running until the queue is empty.
        /// </summary>
        private bool _shouldRun;
        private readonly ConcurrentQueue<IPacket> _packetQueue;

        // handle conversion to .mp4
        private readonly ConcurrentDictionary<Guid, Task> _convertVideoTasks = new ConcurrentDictionary<Guid, Task>();
        /// <summary>
        /// Filled by _CheckRecordFromFile each time a file is created.
        /// </summary>
        private RecordFromFileModel _recordFromFileInfo;

        /// <summary>
        /// Read-once property: the getter returns the stored name and clears it, so a name from a
        /// LastImpedanceTestUserInfo is used for the next impedance event only and later events
        /// fall back to "System".
        /// </summary>
        private string UserName
        {
            get 
            { 
                string retVal = _userName;
                _userName = null;
                return retVal;
            }
            set { _userName = value; }
        }

        private string _userName;

        /// <summary>
        /// Path of the exam closed by StopRecordingForSplit, used so video sync points arriving
        /// after the split can still be written to that file.
        /// </summary>
        private string _lastSplitExamPath;


        /// <summary>
        /// The stopwatch and the write thread both start here, so the status interval is measured
        /// from construction and the loop is already polling before the first packet arrives.
        /// </summary>
        public FileWriteProcessor()
            : base(true)
        {
            _shouldRun = true;
            _packetQueue = new ConcurrentQueue<IPacket>();

            //send recording status at start and then at intervals
            _sendRecordingStatusStopWatch = new Stopwatch();
            _sendRecordingStatusStopWatch.Start();

            // start processing thread
            _writeThread = new Thread(_WriteThreadLoop);
            _writeThread.Start();
        }

        /// <summary>
        /// Blocks the caller until the write thread has emptied the queue and pulsed
        /// _fileLockObject.
        /// </summary>
        public void WaitWhilePacketQueueNotEmpty()
        {
            _WaitWhilePacketQueueNotEmpty();
        }

        /// <summary>
        /// Wait for all reencode tasks to finish
        /// </summary>
        public void WaitTransformTasks()
        {
            // Waits only on the tasks present when the snapshot is taken; conversions started
            // later are not waited on, and completed ones may already have been removed by
            // _CleanupCompletedTasks.
            Task.WaitAll(_convertVideoTasks.Values.ToArray());
        }

        /// <summary>
        /// Polls the queue every 10 ms until _shouldRun is false and the queue is empty, so packets
        /// queued before a stop request are still written.
        /// </summary>
        private void _WriteThreadLoop()
        {
            while (_shouldRun || !_packetQueue.IsEmpty)
            {
                try
                {
                    IPacket packet;
                    // The packet is peeked, processed and only then dequeued, so the queue stays
                    // non-empty while the last packet is being written; a waiter in
                    // _WaitWhilePacketQueueNotEmpty therefore cannot return before that write has
                    // finished. A packet that throws is dequeued too.
                    while (_packetQueue.TryPeek(out packet))
                    {
                        try
                        {
                            _ProcessPacketInQue(packet);
                        }
                        finally
                        {
                            _packetQueue.TryDequeue(out packet);
                        }
                    }
                    // The check and the pulse happen under the same lock that
                    // _WaitWhilePacketQueueNotEmpty holds while testing IsEmpty, so a waiter
                    // cannot miss the pulse between its test and Monitor.Wait.
                    lock (_fileLockObject)
                    {
                        if (_packetQueue.IsEmpty)
                        {
                            Monitor.PulseAll(_fileLockObject);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in write thread loop: " + ex);

                    _logger.Error("Error in write thread function", ex);
                    // The failing packet has already been dequeued, so the error is reported once
                    // and the packets queued behind it are still written.
                    _TryPushIssue(ex);
                }
                finally
                {
                    // The pause also follows an error, so a repeatedly failing pass cannot spin
                    // the thread at full speed.
                    Thread.Sleep(10);
                }
            }
            // Final pulse after the loop ends releases any thread still waiting for the queue to
            // drain.
            lock (_fileLockObject)
            {
                Monitor.PulseAll(_fileLockObject);
            }
        }

        /// <summary>
        /// Runs on the write thread under the file lock: a fresh Guid identifies both the exam
        /// object and its config cache entry, and on any failure the half-made file is disposed and
        /// _file reset to null before rethrowing, so a later exam info can try again.
        /// </summary>
        private void _CreateFile(ExamInfo exam)
        {
            _logger.Info("Creating file:" + exam.RecordedPath);
            lock (_fileLockObject)
            {
                Guid id = Guid.NewGuid();
                _file = new FENVEZAExam(id, "ralvaTra.Signum.FileFormats.Signum", "ralvaTra.Signum.FileFormats.Signum.SignumDataAccessWithVerification", ConfigCache.GetInstance(id));

                try
                {
                    string folder = Path.GetDirectoryName(exam.RecordedPath);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    // Runs before the file is created because it may set IsDataGenertedFromFile on
                    // the exam object; _OnInfoPacket then writes this same exam info into the new
                    // file, so the flag is stored with it.
                    _CheckRecordFromFile(exam);

                    _file.Create(exam.ExamId, exam.RecordedBy, exam.RecordedPath, FileOptions.WriteThrough | FileOptions.RandomAccess);
                }
                catch
                {
                    _file.Dispose();
                    _file = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// The flag is set only when settings were read, the referenced exam file exists and
        /// UseFileToRecordFrom is true; read errors are logged and swallowed, so file creation
        /// continues.
        /// </summary>
        private void _CheckRecordFromFile(ExamInfo exam)
        {
            try
            {
                RecordFromFileSettings settings = new RecordFromFileSettings();
                _recordFromFileInfo = settings.ReadExamInfo();
                if (_recordFromFileInfo != null && File.Exists(_recordFromFileInfo.ExamPath) && _recordFromFileInfo.UseFileToRecordFrom)
                {
                    exam.IsDataGenertedFromFile = true;
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
        }

        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // The base call fills packetsOut; the status packet is appended to a copy of that
            // array, so packetsOut returned to the caller also carries it.
            base._Process(packetIn, out packetsOut);

            //send recording status at start and then at intervals
            if (_sendRecordingStatusStopWatch.Elapsed > _recordingStatusSendInterval)
            {
                _sendRecordingStatusStopWatch.Restart();
                var newPacketOut = new List<IPacket>(packetsOut);
                newPacketOut.Add(_GetRecordingStatus());
                packetsOut = newPacketOut.ToArray();
            }

            foreach (var packetOut in packetsOut)
            {
                // The test is on the incoming packet, not on each output: when packetIn is a
                // StoragePacketSkipFile none of this call's outputs are queued for writing, the
                // status packet included, though all are still returned in packetsOut.
                if (packetIn.PacketType != PacketTypes.StoragePacketSkipFile)
                {
                    //使用队列来避免丢失包的问题
                    _packetQueue.Enqueue(packetOut);
                }
            }

            // Always reports the packet as handled, whatever the write thread later does with it.
            return true;
        }

        /// <summary>
        /// Dispatches in two passes: the first updates cached state and handles infos whether or
        /// not a file is open, the second writes data only when a file is open. An
        /// AmplifierStatusPacket goes through both, cached first and acted on second, and an
        /// EventInfo packet reaches _OnInfoPacket first and then _OnEventPacket.
        /// </summary>
        private void _ProcessPacketInQue(IPacket packet)
        {
            if (packet.PacketType == PacketTypes.ImpedancePacket)
            {
                _impedancePacket = packet as ImpedancePacket;
            }
            else if (packet.PacketType == InfoTypes.AmplifierSetup)
            {
                _OnAmplifierSetupPacket(((InfoPacket)packet).Info as AmplifierSetup);
            }
            else if (packet.PacketType == InfoTypes.LastImpedanceTestUserInfo)
            {
                _OnLastImpedanceTestUserInfoPacket(((InfoPacket)packet).Info as LastImpedanceTestUserInfo);
            }
            else if (packet.PacketType == PacketTypes.AmplifierStatusPacket)
            {
                _amplifierStatus = ((AmplifierStatusPacket)packet).AmplifierStatus;
            }
            else if (packet.PacketType == PacketTypes.NotifyPacket)
            {
                // A recording-finished notification finalizes the file but leaves it open; closing
                // is left to CloseFile, Reset or Dispose.
                if (_file != null)
                {
                    NotifyInfoPacket nip = packet as NotifyInfoPacket;
                    if (nip != null && nip.InfoTypeId == InfoTypes.NotifyRecordingFinished)
                    {
                        _FinalizeRecording();
                    }
                }
            }
            else if (packet is InfoPacket)
            {
                _OnInfoPacket(packet as InfoPacket);
            }

            if (_file != null)
            {
                if (packet.PacketType == PacketTypes.VideoSyncPacket)
                {
                    _OnVideoSyncPacket(packet as VideoSyncPacket);
                }
                else if (packet.PacketType == PacketTypes.StoragePacket)
                {
                    _OnStoragePacket(packet as StoragePacket);
                }
                else if (packet.PacketType == PacketTypes.StoragePacketSkipLive)
                {
                    _OnStoragePacket(packet as StoragePacket);
                }
                else if (packet.PacketType == PacketTypes.AmplifierStatusPacket)
                {
                    _OnAmplifierStatusPacket(packet as AmplifierStatusPacket);
                }
                else if (packet.PacketType == InfoTypes.EventInfo)
                {
                    _OnEventPacket(packet as InfoPacket);
                }
                else if (packet.PacketType == PacketTypes.ContinuousImpedancePacket)
                {
                    _OnContinuousImpedancePacket(packet as ContinuousImpedancePacket);
                }
            }
        }

        private void _OnLastImpedanceTestUserInfoPacket(LastImpedanceTestUserInfo lastImpedanceTestUserInfo)
        {
            UserName = lastImpedanceTestUserInfo?.UserName;
        }

        /// <summary>
        /// With no file open, an exam info creates the file and sends a status, then falls through
        /// to the exam info branch below, which writes it into the new file; every other info is
        /// ignored until a file exists.
        /// </summary>
        private void _OnInfoPacket(InfoPacket infoPacket)
        {
            IInfoBase info = infoPacket.Info;

            if (_file == null)
            {
                if (info.InfoType == ExtensionInfoTypes.ExamInfo)
                {
                    _CreateFile(info as ExamInfo);
                    _NotifyRecordingStatus();
                }
                else
                {
                    return;
                }
            }

            if (info.InfoType == InfoTypes.RecorderCommandInfo)
            {
                _OnRecordingCommand(((RecordingCommandInfo)info).RecordingCommand);
            }
            else if (info.InfoType == InfoTypes.MontageInfo)
            {
                _OnMontageInfo((Montage)info);
            }
            else if (info.InfoType == InfoTypes.VideoFileReady)
            {
                // The video file is flushed to disk before conversion is considered, whatever the
                // conversion setting.
                _ForceFlushOfSystemFileCacheToDisk(info);
                if (_IsСonversionNeeded())
                {
                    _OnVideoFileReady(((VideoFileReadyInfo)info).VideoFileName);
                }
            }
            else if (info.InfoType == ExtensionInfoTypes.ExamInfo
                || info.InfoType == ExtensionInfoTypes.PatientInfo
                || info.InfoType == ExtensionInfoTypes.VisitInfo
                || info.InfoType == ExtensionInfoTypes.NotchFrequencyInfo
                || info.InfoType == InfoTypes.LabelInfo
                || info.InfoType == InfoTypes.EventTypeCollectionInfo
                || info.InfoType == InfoTypes.LicenseInfo
                || info.InfoType == InfoTypes.SoftwareVersionInfo)
            {
                // Each of these infos is written with the current time and saved at once; a failed
                // write is logged and does not stop the write thread.
                try
                {
                    lock (_fileLockObject)
                    {
                        _file.WriteInfo(TimeTools.Now, info);
                        _file.SaveInfoChanges();
                    }
                }
                catch (Exception exc)
                {
                    _logger.Error(exc);
                }
            }
        }

        private void _ForceFlushOfSystemFileCacheToDisk(IInfoBase info)
        {
            try
            {
                // Opening with FileShare.ReadWrite lets this succeed while another process still
                // has the video open, and Flush(true) asks the operating system to write its
                // cached data for the file to disk.
                using (FileStream toSyncFileStream = File.Open(((VideoFileReadyInfo)info).VideoFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    toSyncFileStream.Flush(true);
                    toSyncFileStream.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error when forcing flush of system file cache to disk", ex);
            }
        }

        private void _OnAmplifierStatusPacket(AmplifierStatusPacket statusPacket)
        {
            // Any mode other than Run ends the current segment; packets while not recording only
            // log the mode.
            if (_amplifierStatus.Mode != AmplifierModes.Run)
            {
                _logger.Debug("AmplifierStatus = " + _amplifierStatus.Mode);
                if (_file.IsRecording)
                {
                    _StopRecording();
                }
            }
        }

        /// <summary>
        /// Skips a montage equal to the cached one only when the AllChannelControl values are also
        /// non-null and equal; otherwise the montage is cached and written to the file again.
        /// </summary>
        private void _OnMontageInfo(Montage montage)
        {
            try
            {
                if (montage == null) { return; }

                //With differential amplifiers, the montage will change only when the activity is progressive.
                if (_montage != null && _montage.Equals(montage))
                {
                    if (_montage.AllChannelControl != null && _montage.AllChannelControl.Equals(montage.AllChannelControl))
                        return;
                }
                _montage = montage;

                lock (_fileLockObject)
                {
                    if (_file == null)
                    {
                        return;
                    }
                    _logger.Debug("Writing Montage to file : " + montage.Name);
                    _file.WriteInfo(TimeTools.Now, montage);
                    _file.SaveInfoChanges();
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
        }

        /// <summary>
        /// After a successful conversion the source is deleted and two empty marker files with the
        /// source's base name are created, .ready and .mp4ready.
        /// </summary>
        private void _OnVideoFileConverted(string srcVideoFile)
        {
            // notify download
            _DeleteFile(srcVideoFile);
            _CreateMp4ReadyFile(srcVideoFile, ".ready");
            _CreateMp4ReadyFile(srcVideoFile, ".mp4ready");
        }

        /// <summary>
        /// Being async void, this returns to the write thread at the first await, so conversion
        /// never blocks packet writing; errors are logged here because no caller can observe them.
        /// </summary>
        private async void _OnVideoFileReady(string srcVideoFile)
        {
            try
            {
                if (await _TransFormatToMP4Async(srcVideoFile))
                {
                    _OnVideoFileConverted(srcVideoFile);
                } // no mp4 ready file, signum player should use srcVideoFile
                else
                {
                    _logger.Info("Could not convert videofile " + srcVideoFile + ", mark original file as ready for upload");
                    // Marking the original as .mp4ready also stops the conversion in
                    // _PLRConvertVideoFilesToMP4 from picking this file up again.
                    _CreateMp4ReadyFile(srcVideoFile, ".mp4ready");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            finally
            {
                //remove task from the dictionary in order not to get out of memory exception
                _CleanupCompletedTasks();
            }
        }

        // create mp4ready file if it does not exist yet
        private void _CreateMp4ReadyFile(string fileName, string newFileExt)
        {
            // For a source "cam1.avi" and extension ".mp4ready" the marker is "cam1.mp4ready" in
            // the same folder; an existing marker is left untouched.
            var mp4ReadyFile = Path.ChangeExtension(fileName, newFileExt);
            if (!File.Exists(mp4ReadyFile) && mp4ReadyFile != null)
            {
                // File.Create returns an open stream; disposing it at once leaves an empty marker
                // file and releases the handle.
                File.Create(mp4ReadyFile).Dispose();
            }
        }
        
        private void _OnAmplifierSetupPacket(AmplifierSetup newSetup)
        {
            // Duplicate setups are ignored, so repeated identical setup packets never end a
            // segment.
            if (_amplifierSetup != null && _amplifierSetup.Equals(newSetup))
            {
                return;
            }
            _amplifierSetup = newSetup;

            _logger.Debug("AmplifierSetup Received with " + (newSetup != null && newSetup.Channels != null ? newSetup.Channels.Count : 0) + " channels");

            lock (_fileLockObject)
            {
                if (_file == null)
                {
                    return;
                }

                if (_file.IsRecording)
                {
                    _StopRecording();
                }
            }
        }

        private void _OnEventPacket(InfoPacket eventPacket)
        {
            EventMarker marker = eventPacket.Info as EventMarker;

            try
            {
                // A delete removes the stored marker; any other update stamps LastUpdated with the
                // current time and writes the marker at the packet's own timestamp.
                if (eventPacket.Header.UpdateType == InfoUpdateType.Delete)
                {
                    lock (_fileLockObject)
                    {
                        _file.DeleteInfo(marker);
                        _file.SaveInfoChanges();
                    }
                }
                else
                {
                    lock (_fileLockObject)
                    {
                        marker.LastUpdated = TimeTools.Now;
                        _file.WriteInfo(eventPacket.Timestamp, marker);
                        _file.SaveInfoChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to write event to file: " + marker.ToString(), ex);
            }
        }

        private void _OnContinuousImpedancePacket(ContinuousImpedancePacket packet)
        {
            // Continuous impedance is written only while the current command says RecordToPC,
            // whether or not a segment is running.
            if (_recordingCommand != null && _recordingCommand.RecordToPC)
            {
                lock (_fileLockObject)
                {
                    _file.Write(packet);
                }
            }
        }

        private void _OnStoragePacket(StoragePacket packet)
        {
            // Without a setup no segment can be started, so data before the first setup is
            // dropped.
            if (_amplifierSetup == null) // of course this has to happen before we receive any data
            {
                _logger.Info("Receiving storage packet but amplifier setup hasn't been set yet.");
                return;
            }

            try
            {
                // Branch order matters: starting a segment is checked first, then the two stop
                // conditions, and data is written only while recording with RecordToPC set; when
                // RecordToPC is false and nothing is recording the packet is ignored.
                if (_recordingCommand.RecordToPC && !_file.IsRecording)
                {
                    // A segment may only start on a whole second. If rounding the packet's end
                    // gives a later second than rounding its start, the packet spans a second
                    // boundary and SplitOnWholeSecond is used; otherwise the packet is dropped and
                    // a later one tries again.
                    if (packet.Timestamp.Millisecond != 0)
                    {
                        _logger.WarnFormat("Should start recording but timestamp millisecond != 0");
                        if (((packet.Timestamp + packet.Duration).RoundToSecond()) > (packet.Timestamp.RoundToSecond()))
                        {
                            _logger.Debug("Splitting packet to get millisecond == 0");
                            packet = packet.SplitOnWholeSecond();
                        }
                        else
                        {
                            _logger.WarnFormat("Ignoring packet when trying to start recording, timestamp {0:HH:mm:ss.fff} millisecond != 0", packet.Timestamp);
                            return;
                        }
                    }

                    // playback could go past the end of exam, don't write it in that case
                    // NOTE: when having an impedance check in the middle of a recording,
                    // the last packet will have the timestamp of the exam's end time,
                    // so we can't just write all packets <= exam's end time!
                    if (_file.Segments.Count > 0 && packet.Timestamp < _file.Segments.ExamEndTime)
                    {
                        _logger.InfoFormat("Packet timestamp {0:HH:mm:ss.fff} smaller than last segment EndTime {1:HH:mm:ss.fff}. This is most likely happening after an impedance check.", packet.Timestamp, _file.Segments.ExamEndTime);
                        return;
                    }

                    // this is a special case
                    // after a power loss event, the amplifier may delay recording until enough samples have been collected
                    // in this case, we still want to write storage packets to file and synchronize timestamp
                    // because we want to capture the exam start at the moment we launch the recording command
                    if (packet is StoragePacketSkipLive &&
                        Math.Abs((TimeTools.Now - packet.Timestamp).TotalSeconds) > 10)
                    {
                        // write event for impedance if necessary
                        _WriteImpedanceEventIfExists(TimeTools.Now);
                    }
                    else
                    {
                        // write event for impedance if necessary
                        _WriteImpedanceEventIfExists(packet.Timestamp);
                    }

                    // The impedance event is written before the segment starts, so it sits at or
                    // before the segment's first sample.
                    _StartRecording(packet);
                }
                else if (!_recordingCommand.Record && _file.IsRecording) // no longer recording
                {
                    _StopRecording();
                }
                else if (_recordingCommand.AmplifierMode != AmplifierModes.Run && _file.IsRecording) // no longer recording
                {
                    // Explicitly handle powerloss case
                    _StopRecording();
                }
                else if (_file.IsRecording && _recordingCommand.RecordToPC)
                {
                    // write event for impedance if necessary
                    _WriteImpedanceEventIfExists(packet.Timestamp);

                    lock (_fileLockObject)
                    {
                        _file.Write(packet);
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
        }

        /// <summary>
        /// The file call runs under the lock, but the status is sent outside it; the status getters
        /// take the lock again, which Monitor allows on the same thread.
        /// </summary>
        private void _StartRecording(StoragePacket packet)
        {
            lock (_fileLockObject)
            {
                _file.StartRecording2(_amplifierSetup, packet);
            }
            _NotifyRecordingStatus();

            _logger.Info($"Starting a new Segment, segment Count = {_file.Segments.Count}, time {packet.Timestamp}");
        }

        /// <summary>
        /// Does nothing unless an impedance result is pending; callers pass the packet time, the
        /// current time or the exam end time as the event's start.
        /// </summary>
        private void _WriteImpedanceEventIfExists(DateTime fenvezaTimestamp)
        {
            if (_impedancePacket == null)
            {
                return;
            }

            _logger.Info("Writing down impedance packet");

            // The event is zero length at the FENVEZA timestamp; the cached packet is cleared before
            // writing, so a failed write loses this impedance result rather than retrying it.
            EventMarker impedanceEvent = new EventMarker(fenvezaTimestamp, TimeSpan.Zero, EventTypes.Impedance, "", UserName ?? "System")
            {
                Impedance = _impedancePacket.ImpedanceResults
            };
            _impedancePacket = null;

            // We want the write Info to happend under lock, since we ought to change from _StopRecording > _CreateFile | _StartRecording
            lock (_fileLockObject)
            {
                _file.WriteInfo(impedanceEvent.StartTime, impedanceEvent);
                _file.SaveInfoChanges();
            }
        }

        /// <summary>
        /// Stops a running segment as soon as the new command no longer records to PC; a command
        /// that does record takes effect when the next storage packet arrives.
        /// </summary>
        private void _OnRecordingCommand(RecordingCommand recordingCommand)
        {
            // We want the _OnRecordingCommand to happen under lock, since we ought to change from _StopRecording > _CreateFile | _StartRecording
            lock (_fileLockObject)
            {
                _recordingCommand = recordingCommand;

                if (!_recordingCommand.RecordToPC && _file.IsRecording)
                {
                    _StopRecording();
                }
            }
        }

        /// <summary>
        /// Runs the conversion on the thread pool and registers the task so WaitTransformTasks can
        /// wait for it. The result is false when a .mp4ready marker already exists, when conversion
        /// fails or when any exception is thrown.
        /// </summary>
        private async Task<bool> _TransFormatToMP4Async(string srcVideoFile)
        {
            Task<bool> task = Task.Run(() =>
            {
                var success = false;
                try
                {
                    // sleep to give signum play time to close file
                    Thread.Sleep(2000);

                    VideoHelper helper = new VideoHelper();

                    if (!File.Exists(Path.ChangeExtension(srcVideoFile, ".mp4ready")))
                    {
                        var destVideoFile = Path.ChangeExtension(srcVideoFile, ".mp4");
                        // An existing .mp4 of the same name is removed first; if it cannot be
                        // deleted, the helper picks an unused .mp4 name instead.
                        if (!_DeleteFile(destVideoFile))
                        {
                            destVideoFile = helper.GenerateNonExistingVideoFileName(
                                Path.GetFileNameWithoutExtension(srcVideoFile), ".mp4");
                        }

                        success = helper.TransFormatToMP4(srcVideoFile, destVideoFile);
                        var srchExtension = Path.GetExtension(srcVideoFile);
                        if (!success)
                        {
                            _logger.Warn("The file " + srcVideoFile + " has not been converted from " + srchExtension +
                                         " to .mp4 format.");
                        }
                        else
                        {
                            _logger.Info("The file " + srcVideoFile + " has been converted from " + srchExtension +
                                         " to .mp4 format.");
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("An error occurred while converting.", e);
                }

                // Task.Run unwraps the returned Task<bool>, so awaiting the outer task yields the
                // plain success flag.
                return Task.FromResult(success);
            });

            _convertVideoTasks.TryAdd(Guid.NewGuid(), task);

            return await task;
        }

        /// <summary>
        /// Reopens the exam at examPath to change its stored video sync info to the given
        /// extension; any failure, including a failed open, is only logged.
        /// </summary>
        private void _OpenFileAndUpdateVsi(string destExtenstion, string examPath)
        {
            try
            {
                using (SignumDataAccess signumDataAccess = new SignumDataAccess())
                {
                    if (!signumDataAccess.Open(Guid.Empty, examPath, false))
                    {
                        throw new Exception("Unable to open Exam");
                    }

                    signumDataAccess.UpdateVideoSyncInfo(destExtenstion);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Used after a split, when the live file is already closed: the exam is reopened from its
        /// path just to append the sync point.
        /// </summary>
        private void _OpenFileAndWriteVsi(string examPath, VideoFENVEZASyncPoint syncPoint)
        {
            try
            {
                using (SignumDataAccess signumDataAccess = new SignumDataAccess())
                {
                    if (!signumDataAccess.Open(Guid.Empty, examPath, false))
                    {
                        _logger.Error("_OpenFileAndWriteVsi - Could not open FENVEZA file");
                    }

                    signumDataAccess.WriteInfo(TimeTools.Now, syncPoint);

                    _logger.Info("Adding Syncpoint afterwards for file " + syncPoint.VideoFileName + ", FENVEZA: " + syncPoint.FENVEZAPosition.ToString("G") + " PC: " + syncPoint.PcPosition.ToString("G") + " Videopos: " + syncPoint.VideoPosition.ToString("G"));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Monitor.Wait releases the lock while waiting, so the write thread can take it and pulse;
        /// the loop re-checks IsEmpty after each wake-up.
        /// </summary>
        private void _WaitWhilePacketQueueNotEmpty()
        {
            lock (_fileLockObject)
            {
                while (!_packetQueue.IsEmpty)
                {
                    Monitor.Wait(_fileLockObject);
                }
            }
        }

        /// <summary>
        /// The path is saved before stopping so _OnVideoSyncPacket can still reach this exam after
        /// _file is cleared.
        /// </summary>
        public void StopRecordingForSplit()
        {
            _lastSplitExamPath = _file.ExamPath;

            _StopRecording();
        }

        /// <summary>
        /// Stops the segment under the lock and then sends a status packet so downstream processors
        /// see recording end.
        /// </summary>
        private void _StopRecording()
        {
            lock (_fileLockObject)
            {
                _file.StopRecording();
            }

            _NotifyRecordingStatus();

            _logger.Info($"Stopping a Segment, segment Count = {_file.Segments.Count}");
        }

        private void _NotifyRecordingStatus()
        {
            // The status packet goes straight to the post-processors instead of through the write
            // queue.
            _PushToPostProcessors(_GetRecordingStatus());
        }

        private void _OnVideoSyncPacket(VideoSyncPacket videoSyncPacket)
        {
            if (videoSyncPacket.FENVEZASyncPoint == null)
            {
                return;
            }

            VideoFENVEZASyncPoint syncPoint = videoSyncPacket.FENVEZASyncPoint;

            bool fileNeedsToBeOpened = false;
            lock (_fileLockObject)
            {
                if (_file == null)
                {
                    // I think we need to open the FENVEZA-file and write another Syncpoint, in case we are waiting for a PC crash
                    _logger.Info("File has already been closed, may be splitting");
                    // With no file open, the sync point is written only if a split has left a path
                    // to reopen; otherwise it is dropped.
                    fileNeedsToBeOpened = (_lastSplitExamPath != null);
                }
                else
                {
                    _file.WriteInfo(TimeTools.Now, syncPoint);
                    _logger.Info("Adding Syncpoint for file " + syncPoint.VideoFileName + ", FENVEZA: " + syncPoint.FENVEZAPosition.ToString("G") + " PC: " + syncPoint.PcPosition.ToString("G") + " Videopos: " + syncPoint.VideoPosition.ToString("G"));
                    _file.SaveInfoChanges();
                }
            }

            // The reopen happens outside the lock because it works on a separate data access
            // object for that path.
            if (fileNeedsToBeOpened)
            {
                _OpenFileAndWriteVsi(_lastSplitExamPath, syncPoint);
            }
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// Finalizes and closes the file and forgets setup and command, so the next exam starts
        /// from a clean recording state; the cached montage is kept.
        /// </summary>
        public override void Reset()
        {
            lock (_fileLockObject)
            {
                if (_file == null)
                {
                    return;
                }

                _FinalizeRecording();
                _file.Close();
                _file = null;
                _amplifierSetup = null;
                _recordingCommand = new RecordingCommand();
            }
        }

        /// <summary>
        /// Unlike Reset, this keeps the amplifier setup and recording command but clears the cached
        /// montage, so the next montage info is written to the next file.
        /// </summary>
        public void CloseFile()
        {
            lock (_fileLockObject)
            {
                if (_file == null)
                {
                    return;
                }

                _FinalizeRecording();
                _file.Close();
                _montage = null;
                _file = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The write thread is stopped first so queued packets are written, within its 3
                // second limit, before the file is finalized and disposed.
                _StopThread();

                // blocking function, wait until queue has been emptied
                lock (_fileLockObject)
                {
                    if (_file != null)
                    {
                        _FinalizeRecording();
                        _file.Dispose();
                        _file = null;
                    }
                }
                _amplifierSetup = null;
                _recordingCommand = new RecordingCommand();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Split logic calls this method to stop the filewriteprocessors write thread.
        /// After recording has stopped, these filewriteprocessors should be disposed.
        /// </summary>
        public void StopThread()
        {
            _StopThread();
        }

        private void _StopThread()
        {
            try
            {
                //could hang so need to flush data if trying to send all info to fileformats
                _shouldRun = false;
                if (_writeThread != null && _writeThread.IsAlive)
                {
                    if (!_writeThread.Join(3000))
                    {
                        _logger.Warn("Gave up waiting for _writeThread.Join() after 3 seconds");
                        _writeThread.Abort();
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
        }

        /// <summary>
        /// Returns true when the file was absent or deleted. On failure it asks Windows, through
        /// MoveFileEx with a null destination and the Delayed flag, to remove the file later, and
        /// returns false.
        /// </summary>
        private bool _DeleteFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    _logger.Info("Deleting file: " + file);
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unable to delete file: " + file, e);
                MoveFileEx(file, null, RobustIO.MoveFileFlags.Delayed);

                return false;
            }
            return true;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool MoveFileEx(string lpExistingFileName,
            string lpNewFileName, Toolbox.Utils.RobustIO.MoveFileFlags dwFlags);

        /// <summary>
        /// Nothing is done here; this processor reacts to infos only through the packets taken from
        /// its queue.
        /// </summary>
        protected override void _OnNewInfo(IInfoBase info)
        {
        }

        /// <summary>
        /// Used before recording resumes on an existing exam: it opens the file just long enough to
        /// read its end time, and throws if a file is already open or the exam cannot be opened.
        /// Returns the exam end time, or DateTime.MinValue when the file has no segments.
        /// </summary>
        internal DateTime PLRInitializeTimeFromFile(Guid examId, string examPath)
        {
            _logger.Info("PLRInitializeTimeFromFile examId:" + examId.ToString() + ", path: " + examPath);
            DateTime retVal = DateTime.MinValue; // not found

            if (_file != null)
            {
                throw new InvalidOperationException("file is already open");
            }

            Guid id = Guid.NewGuid();
            using (FENVEZAExam file = new FENVEZAExam(id, "ralvaTra.Signum.FileFormats.Signum", "ralvaTra.Signum.FileFormats.Signum.SignumDataAccessWithVerification", ConfigCache.GetInstance(id)))
            {
                if (!file.Open(examId, examPath, false))
                {
                    throw new Exception("unable to open file");
                }

                // read time from the end offset of the file
                // if the file does not have any segments, we'll use the current date/time (= current DateTime.Now)
                DateTime fileTimestamp = DateTime.Now;
                if (file.Segments.Count > 0)
                {
                    retVal = file.Segments.ExamEndTime;
                    // When the stored end lies ahead of the current time the clock is moved past
                    // it, so new data cannot overlap old data: an end of 12:00:40 read at 12:00:10
                    // starts the clock at 12:01:10.
                    if (retVal > fileTimestamp)
                    {
                        _logger.Warn("PowerLoss Recovery, End time of the exam is larger than current time when resuming.\nWe need to set the time to end time + 30 seconds");
                        fileTimestamp = retVal + TimeSpan.FromSeconds(30);
                    }
                }

                TimeTools.Initialize(fileTimestamp);

                // reset video sync time
                long counter;
                // The video processor is reset with the same time and counter pair the clock was
                // just initialized with, keeping video and data times in step.
                var timestamp = TimeTools.GetTimeAndCounter(out counter);
                VideoProcessor.ResetTime(timestamp, counter);

                if (_IsСonversionNeeded())
                {
                    var vsi = file.ReadVideoSyncInfo(0);
                    if (vsi != null)
                    {
                        // Conversion runs in the background so the caller does not wait for it.
                        Task.Run(() =>
                        {
                            _PLRConvertVideoFilesToMP4(ref vsi, Path.GetDirectoryName(examPath));
                        });
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Converts, one by one, each listed .avi that exists beside the exam and has no .mp4ready
        /// marker, meaning no conversion was finished or given up for it; a failure on one file is
        /// logged and the rest are still tried.
        /// </summary>
        private void _PLRConvertVideoFilesToMP4(ref VideoSyncInfo vsitmp, string examPath)
        {
            try
            {
                // The work is done on a clone of the sync info, so the list iterated here is
                // separate from the object passed in.
                var vsi = Tools.Clone(vsitmp);
                _logger.Info("_PLRConvertVideoFilesToMP4 called");

                foreach (VideoFile vf in vsi.VideoFiles)
                {
                    try
                    {
                        // Video names are resolved against the sync info's VideoPath when one is
                        // set, otherwise against the exam's folder.
                        string videoPath = Path.Combine(vsi.VideoPath ?? examPath, vf.VideoFileName);
                        //check in case of PowerLoss if we have .mp4ready file - which means that conversion is already started
                        if (string.Equals(Path.GetExtension(vf.VideoFileName), ".avi", StringComparison.OrdinalIgnoreCase)
                            && File.Exists(videoPath) && !File.Exists(Path.ChangeExtension(videoPath, ".mp4ready")))
                        {
                            _OnVideoFileReady(videoPath);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"File conversion error: {vf}.", e);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private bool _IsСonversionNeeded()
        {
            // The setting is read from storage on every call, so a change applies to the next
            // video without a restart.
            string videoExtensions = DatabaseHelper.ReadVideoExtensionFromStorage();
            return string.Equals(videoExtensions, ".avi to .mp4",
                StringComparison.OrdinalIgnoreCase);
        }

        // remove completed tasks
        private void _CleanupCompletedTasks()
        {
            // ConcurrentDictionary allows removal while it is being enumerated, so completed tasks
            // can be dropped in one pass.
            foreach (var task in _convertVideoTasks.Where(x => x.Value.IsCompleted))
            {
                _convertVideoTasks.TryRemove(task.Key, out _);
            }
        }

        /// <summary>
        /// Reopens an existing exam after a power loss and seeds the base info manager with the
        /// infos the recorder needs. Throws if a file is already open or the exam cannot be opened,
        /// and in the second case disposes the object and resets _file to null first.
        /// </summary>
        internal void PowerLossRecovery(Guid examId, string path)
        {
            _logger.Info("PowerlossRecovery on examId:" + examId.ToString()+ ", path: " + path);

            if (_file != null)
            {
                throw new InvalidOperationException("file is already open");
            }

            lock (_fileLockObject)
            {
                Guid id = Guid.NewGuid();
                _file = new FENVEZAExam(id, "ralvaTra.Signum.FileFormats.Signum", "ralvaTra.Signum.FileFormats.Signum.SignumDataAccessWithVerification", ConfigCache.GetInstance(id));
                if (!_file.Open(examId, path, false, FileOptions.WriteThrough | FileOptions.RandomAccess))
                {
                    _file.Dispose();
                    _file = null;
                    throw new Exception("unable to open file");
                }
            }

            // fill info manager with cached info needed to run recorder, without _any_ locks
            _infoManager.SetInfo(_file.ReadInfo(InfoTypes.LabelCollectionInfo, Guid.Empty));
            _infoManager.SetInfo(_file.ReadInfo(InfoTypes.EventTypeCollectionInfo, Guid.Empty));

            // The last review montage recorded in the file becomes the cached montage; Last()
            // throws if the file holds none.
            _montage = _file.GetAsRecordedMontageCollection(ContextTypes.MontageTypeId.ReviewMontage).Last();
            _infoManager.SetInfo(_montage);
            _infoManager.SetInfo(_montage.AllChannelControl);

            _infoManager.SetInfo(_file.ReadInfo(ExtensionInfoTypes.ExamInfo, Guid.Empty));
            _infoManager.SetInfo(_file.ReadInfo(ExtensionInfoTypes.PatientInfo, Guid.Empty));
            _infoManager.SetInfo(_file.ReadInfo(ExtensionInfoTypes.VisitInfo, Guid.Empty));
            _infoManager.SetInfo(_file.ReadInfo(ExtensionInfoTypes.NotchFrequencyInfo, Guid.Empty));

            IInfoBase license = _file.ReadInfo(InfoTypes.LicenseInfo, Guid.Empty);
            if (license != null)
            {
                _infoManager.SetInfo(license);
            }
            else
            {
                _logger.Warn("No LicenseInfo in InfoManager");
            }

            // leave a mark
            EventMarker eventMarker = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.PowerLossRecovery, "", null);
            InfoPacket eventPacket = new InfoPacket(eventMarker);

            Push(eventPacket);
        }

        public bool IsFile
        {
            get
            {
                lock (_fileLockObject)
                {
                    return (_file != null);
                }
            }
        }

        public bool IsRecording
        {
            get
            {
                lock (_fileLockObject)
                {
                    // Also requires the write thread to be alive, so after StopThread this reports
                    // false even if the file is still in a segment.
                    return IsFile && _file.IsRecording && _writeThread.IsAlive;
                }
            }
        }

        /// <summary>
        /// Returns null while no file is open instead of throwing.
        /// </summary>
        internal IInfoBase ReadInfo(Guid infoType)
        {
            lock (_fileLockObject)
            {
                if (_file == null)
                {
                    return null;
                }
                return _file.ReadInfo(infoType, Guid.Empty);
            }
        }

        private RecordingStatusPacket _GetRecordingStatus()
        {
            // IsRecording and Elapsed each take the file lock again, so the two values may come
            // from slightly different moments.
            if (IsFile)
            {
                return new RecordingStatusPacket(IsRecording, Elapsed);
            }
            else
            {
                return new RecordingStatusPacket(false, TimeSpan.Zero, false);
            }
        }

        public TimeSpan Elapsed
        {
            get
            {
                lock (_fileLockObject)
                {
                    if (IsFile && _file.Segments != null)
                    {
                        // Duration as reported by the file's segments; zero while no file is open
                        // or it has no segment collection.
                        return _file.Segments.ExamDuration;
                    }
                    return TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Every caller holds _fileLockObject or runs on the write thread, and _file must be open.
        /// A pending impedance result is written at the exam end time only if there is at least one
        /// segment, so it is not lost when recording stops before a new command.
        /// </summary>
        private void _FinalizeRecording()
        {
            _logger.Info("Finalize Recording stack trace:" + Environment.StackTrace);

            // write impedance just in case recording is stopped before a new record command is sent
            if (_impedancePacket != null)
            {
                if (_file?.Segments?.Count > 0)
                {
                    try
                    {
                        _WriteImpedanceEventIfExists(_file.Segments.ExamEndTime);
                    }
                    catch (Exception exc)
                    {
                        _logger.Error("Error writing Impedance Test event to file", exc);
                    }
                }
            }

            if (_IsСonversionNeeded())
            {
                // When conversion is on, the sync info of the exam at this path is switched to
                // .mp4 before the file's own finalize runs.
                _OpenFileAndUpdateVsi(".mp4", _file?.ExamPath);
            }

            _file.FinalizeRecording();
        }
    }
}
