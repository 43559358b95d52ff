/*
 * Saves the trend data of the current exam's overview setup to disk while recording, for exams
 * whose acquire flags include OverviewSetup. A login or an "AnyTrends" change starts a
 * below-normal-priority worker thread, which every 20 seconds saves a transfer holding either each
 * overview's full data or only the samples added since the last save. The per-channel packet
 * sample counts recorded after each save drive that diff, and a "TransformationData" change on an
 * overview drops its record so that it is next sent in full. The sent-sample map, subscription
 * set, transfer index and stopwatch decision are shared between the UI events and the worker
 * thread under one lock, and StopHandle resets all of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.OverviewSetupsTransfer;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using log4net;
using System.Configuration;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    public class OverviewSetupRecordingManager
    {
        private readonly TransformationsViewModel _transformationsViewModel;
        private readonly SignumStateManager _state;
        private readonly OperatorViewModel _operatorViewModel;
        private readonly LoginViewModel _loginViewModel;
        private readonly ILog _logger;
        private readonly IPatientData _patientData;

        private int _transferIndex;
        /// <summary>
        /// Volatile because the worker loop reads it while event handlers set it; true means no
        /// worker is running, and it starts true.
        /// </summary>
        private volatile bool _stopHandle = true;
        private Thread _workThread;

        private Stopwatch _stopwatch;
        /// <summary>
        /// Stays 0 if the setting is missing or unparsable, which makes every periodic save
        /// partial.
        /// </summary>
        private double _syncMinutes;

        private readonly object _syncLock = new object();
        /// <summary>
        /// Per overview, the sample count of each packet in each channel as of the last successful
        /// save; this is what partial saves are diffed against.
        /// </summary>
        private readonly Dictionary<Guid, OverviewSentSamples> _alreadySentByOverviewId
            = new Dictionary<Guid, OverviewSentSamples>();
        /// <summary>
        /// Overview ids whose TransformationItem already has this manager's handler attached, so
        /// that repeated starts don't subscribe twice.
        /// </summary>
        private readonly HashSet<Guid> _subscribedOverviewIds = new HashSet<Guid>();

        public OverviewSetupRecordingManager(TransformationsViewModel transformationsViewModel,
            SignumStateManager state, OperatorViewModel operatorViewModel, LoginViewModel loginViewModel, ILog logger,
            IPatientData patientData)
        {
            _transformationsViewModel = transformationsViewModel;
            _state = state;
            _operatorViewModel = operatorViewModel;
            _logger = logger;
            _patientData = patientData;
            _loginViewModel = loginViewModel;
            _transformationsViewModel.PropertyChanged += _transformationsViewModel_PropertyChanged;
            _loginViewModel.LoggedIn += _loginViewModel_LoggedIn;
            _stopwatch = new Stopwatch();

            double.TryParse(ConfigurationManager.AppSettings["OvSetupFullDataSyncMinutes"], out _syncMinutes);
        }

        /// <summary>
        /// Detaches every handler this manager attached and then stops the worker.
        /// </summary>
        public void Dispose()
        {
            if (_transformationsViewModel != null)
            {
                _transformationsViewModel.PropertyChanged -= _transformationsViewModel_PropertyChanged;

                foreach (var overview in _transformationsViewModel.Overviews)
                {
                    ((TransformationItem)overview.DataContext).PropertyChanged -= OverviewSetupRecordingManager_PropertyChanged;
                }
            }

            if (_loginViewModel != null)
            {
                _loginViewModel.LoggedIn -= _loginViewModel_LoggedIn;
            }

            StopHandle();
        }

        /// <summary>
        /// Starts recording only when a patient is selected and the exam's acquire flags include
        /// OverviewSetup; otherwise anything already running is stopped.
        /// </summary>
        private void _loginViewModel_LoggedIn(object sender, EventArgs e)
        {
            if (_operatorViewModel.SelectPatientViewModel.SelectedPatient == null)
            {
                StopHandle();
                return;
            }

            var flags = _patientData?.GetExamAcquireFlags(_operatorViewModel.SelectPatientViewModel.SelectedPatient.ExamInfo.ExamId);
            if (flags == null || !((ExamAcquireFlags)flags).HasFlag(ExamAcquireFlags.OverviewSetup))
            {
                StopHandle();
                return;
            }
            StartHandle();
        }

        /// <summary>
        /// A change of "AnyTrends" drops every sent record, so the next save carries full data, and
        /// starts the worker if it is stopped.
        /// </summary>
        private void _transformationsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("AnyTrends"))
            {
                return;
            }

            lock (_syncLock)
            {
                _alreadySentByOverviewId.Clear();
            }

            StartHandle();
        }

        /// <summary>
        /// Returns early while a worker is already running or when there are no overviews.
        /// Otherwise, with a selected exam, it marks the manager running, starts the worker and
        /// subscribes to each overview not yet in the subscription set.
        /// </summary>
        public void StartHandle()
        {
            lock (_syncLock)
            {
                _alreadySentByOverviewId.Clear();
            }

            if (!_stopHandle || (_transformationsViewModel.Overviews.Count == 0 && _stopHandle))
            {
                return;
            }

            var examId = _operatorViewModel.SelectPatientViewModel?.SelectedPatient?.ExamInfo?.ExamId;
            if (examId == null)
            {
                return;
            }

            if (_transformationsViewModel.Overviews.Count == 0 && !_stopHandle)
            {
                StopHandle();
                return;
            }

            if (_stopHandle && _transformationsViewModel.Overviews.Count > 0)
            {
                _stopHandle = false;
                StartWork();
            }
            foreach (var overview in _transformationsViewModel.Overviews)
            {
                if (_subscribedOverviewIds.Add(overview.OverviewId))
                {
                    ((TransformationItem)overview.DataContext).PropertyChanged += OverviewSetupRecordingManager_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Changed data on one overview removes only that overview's record, so its next save is
        /// sent in full with Rewrite set, while the other overviews stay partial.
        /// </summary>
        private void OverviewSetupRecordingManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("TransformationData"))
            {
                return;
            }

            try
            {
                var overview = (sender as TransformationItem)?.Overview;
                if (overview != null)
                {
                    lock (_syncLock)
                    {
                        _alreadySentByOverviewId.Remove(overview.OverviewId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("OverviewSetupRecordingManager_PropertyChanged failed", ex);
            }
        }

        /// <summary>
        /// Runs on the worker thread and performs one save: it picks full or partial data, writes
        /// it under the next transfer index and then records the saved sample counts.
        /// </summary>
        private void SavePartialTransferData()
        {
            if (_stopHandle)
            {
                return;
            }

            if (!(_state.Perspective.OverviewSetup?.Overviews?.Any() ?? false))
            {
                return;
            }

            try
            {
                // With no exam info, setting the flag ends the worker loop after this pass.
                if (_operatorViewModel.SelectPatientViewModel.SelectedPatient.ExamInfo == null)
                {
                    _stopHandle = true;
                    return;
                }

                var examPath = _GetExamPath();

                try
                {
                    Directory.CreateDirectory(examPath);
                }
                catch (Exception)
                {
                    // If the exam folder cannot be created, recording stops instead of retrying
                    // every pass.
                    _stopHandle = true;
                    return;
                }

                //getting raw trends data
                bool partial;
                lock (_syncLock)
                {
                    // The check and the restart happen under the lock so that only one pass takes
                    // the full snapshot. Example: with a 10-minute setting and 10.5 minutes
                    // elapsed, this pass is full and the clock starts again from zero.
                    partial = _syncMinutes <= 0 || _stopwatch.Elapsed.TotalMinutes < _syncMinutes;
                    if (!partial)
                    {
                        _stopwatch.Restart();
                    }
                }
                var data = _GetRawData(partial);

                // When no overview has any channel data, nothing is written, and neither the index
                // nor the sent records change.
                if (!data.Item1.Any(a => a.RawData != null && a.RawData.Any()))
                {
                    return;
                }

                int transferIndex;
                lock (_syncLock)
                {
                    // The index advances only for transfers that are actually written, so saved
                    // transfers are numbered 0, 1, 2… until StopHandle resets it.
                    transferIndex = _transferIndex++;
                }

                var overviewSetupTransferData = new OverviewSetupTransferData
                {
                    OverviewSetup = _state.Perspective.OverviewSetup,
                    OverviewsRawData = data.Item1,
                    Index = transferIndex,
                    Date = DateTime.UtcNow
                };
                _state.SavePartialOverviewSetup(examPath, overviewSetupTransferData);

                // Records come from the full data (Item2), not the diff that was written, so the
                // next diff starts from everything now on disk.
                lock (_syncLock)
                {
                    foreach (var item in data.Item2)
                    {
                        if (item?.RawData == null)
                        {
                            continue;
                        }

                        if (_alreadySentByOverviewId.TryGetValue(item.OverviewId, out var existing))
                        {
                            _UpdateSamplesDataInPlace(existing.SamplesData, item.RawData);
                        }
                        else
                        {
                            // An overview seen for the first time stores its packet lengths per
                            // channel; a null channel becomes an empty list.
                            _alreadySentByOverviewId[item.OverviewId] = new OverviewSentSamples
                            {
                                OverviewId = item.OverviewId,
                                SamplesData = item.RawData.ToDictionary(
                                    p => p.Key,
                                    p => p.Value?.Select(a => a?.Samples?.Length ?? 0).ToList() ?? new List<int>())
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Save Overview Setup failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Resets every piece of shared state, so the next start numbers its transfers from 0 and
        /// begins with full data.
        /// </summary>
        public void StopHandle()
        {
            try
            {
                _stopHandle = true;

                lock (_syncLock)
                {
                    _alreadySentByOverviewId.Clear();
                    _subscribedOverviewIds.Clear();
                    _transferIndex = 0;
                }

                _workThread?.Abort();
                _stopwatch.Reset();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Saving trends data in other thread every 20 seconds
        /// </summary>
        private void StartWork()
        {
            _stopwatch.Start();
            _workThread = new Thread(SaveTransformationsData) { Priority = ThreadPriority.BelowNormal };
            _workThread.Start();
        }

        /// <summary>
        /// Writes the full current data at once, bypassing the diff and the index; it needs a
        /// selected patient with exam info, because the path is built from it.
        /// </summary>
        public void SaveOverviewSetupToFile()
        {
            var data = _GetRawData(false);
            if (data.Item1.Count > 0)
            {
                _state.SaveOverviewSetup(_GetExamPath(), data.Item1);
            }
        }

        /// <summary>
        /// The sleep comes before each save, so the first save happens 20 seconds after start; a
        /// stop takes effect once the current sleep ends.
        /// </summary>
        public void SaveTransformationsData()
        {
            while (!_stopHandle)
            {
                Thread.Sleep(20000);
                SavePartialTransferData();
            }
        }

        /// <summary>
        /// Returns the items to write (Item1) and the full data (Item2). When not partial, or when
        /// nothing has been recorded yet, both hold the same full list, and every full item has
        /// Rewrite set to true.
        /// </summary>
        private (List<OverviewRawData>, List<OverviewRawData>) _GetRawData(bool partial)
        {
            var fullRawData = _transformationsViewModel.Overviews.Select(s => new OverviewRawData()
            {
                OverviewId = s.OverviewId,
                RawData = ((TransformationItem)s.DataContext).TransformationData,
                Rewrite = true
            }).ToList();

            if (!partial)
            {
                return (fullRawData, fullRawData);
            }

            lock (_syncLock)
            {
                if (_alreadySentByOverviewId.Count == 0)
                {
                    return (fullRawData, fullRawData);
                }
            }

            var res = new List<OverviewRawData>();
            foreach (var item in fullRawData)
            {
                OverviewSentSamples alreadySentData;
                lock (_syncLock)
                {
                    _alreadySentByOverviewId.TryGetValue(item.OverviewId, out alreadySentData);
                }

                // An overview with no record, for example after its data changed, goes out whole
                // with Rewrite true.
                if (alreadySentData == null || alreadySentData.SamplesData == null)
                {
                    res.Add(item);
                }
                else if (item.RawData != null && item.RawData.Count != 0)
                {
                    // Partial items carry Rewrite false and contain only channels that have
                    // something new.
                    var partialItem = new OverviewRawData
                    {
                        OverviewId = item.OverviewId,
                        RawData = new Dictionary<int, List<FloatSerie>>(),
                        Rewrite = false
                    };

                    foreach (var p in item.RawData)
                    {
                        alreadySentData.SamplesData.TryGetValue(p.Key, out var alreadySentChannelData);
                        if (alreadySentChannelData is null)
                        {
                            // A channel that has no record is sent whole.
                            partialItem.RawData.Add(p.Key, p.Value);
                        }
                        else
                        {
                            // An empty or null channel that already has a record is skipped, and
                            // nothing is sent for it.
                            if (p.Value == null || p.Value.Count == 0)
                            {
                                continue;
                            }

                            // A change in the number of packets sends the whole channel, because
                            // the old per-packet offsets no longer line up.
                            if (alreadySentChannelData.Count != p.Value.Count)
                            {
                                partialItem.RawData.Add(p.Key, p.Value);
                                continue;
                            }

                            //validating that samples not shrinked in current data
                            var isSamplesShrinked = false;
                            for (int i = 0; i < p.Value.Count; i++)
                            {
                                var existingPacketSampleLength = p.Value[i]?.Samples?.Length ?? 0;
                                var oldPacketSampleLength = i < alreadySentChannelData.Count ? alreadySentChannelData[i] : 0;
                                // Any packet shorter than before means the data was replaced
                                // rather than appended, so the whole channel is resent.
                                if (oldPacketSampleLength > existingPacketSampleLength)
                                {
                                    isSamplesShrinked = true;
                                    break;
                                }
                            }

                            if (isSamplesShrinked)
                            {
                                partialItem.RawData.Add(p.Key, p.Value);
                                continue;
                            }

                            // Every packet's length is checked to decide whether anything
                            // changed. For example, sent lengths of 100 and 50 with current
                            // lengths of 100 and 50 skip the channel.
                            var fs = p.Value[0];
                            var channelDataLength = alreadySentChannelData.Count > 0 ? alreadySentChannelData[0] : 0;
                            if (fs?.Samples?.Length == channelDataLength
                                && p.Value.Select(a => a?.Samples?.Length ?? 0).SequenceEqual(alreadySentChannelData))
                            {
                                continue;
                            }

                            // Each packet contributes only its samples past the recorded count.
                            // Example: sent lengths 100 and 50 with current lengths 100 and 80
                            // give an empty FloatSerie for packet 0 and samples 50–79 for packet
                            // 1.
                            var changedDataForChanel = new List<FloatSerie>();
                            var putToRes = false;

                            for (int i = 0; i < p.Value.Count; i++)
                            {
                                var packet = p.Value[i];
                                if (packet?.Samples == null)
                                {
                                    // Empty placeholders keep the packet positions aligned with
                                    // the full data.
                                    changedDataForChanel.Add(new FloatSerie());
                                    continue;
                                }

                                var startIndex = i < alreadySentChannelData.Count
                                    ? alreadySentChannelData[i]
                                    : 0;
                                if (startIndex < 0)
                                {
                                    startIndex = 0;
                                }

                                var length = packet.Samples.Length - startIndex;

                                if (length <= 0)
                                {
                                    changedDataForChanel.Add(new FloatSerie());
                                    continue;
                                }

                                var changedFs = new FloatSerie()
                                {
                                    SamplingRate = packet.SamplingRate,
                                    FirstX = packet.FirstX
                                };
                                changedFs.Set(
                                    p.Value[i].Samples,
                                    startIndex,
                                    length);
                                changedFs.Duration += packet.Duration;
                                changedDataForChanel.Add(changedFs);
                                putToRes = true;
                            }

                            // When every packet came out empty, the channel is left out.
                            if (putToRes)
                            {
                                partialItem.RawData.Add(p.Key, changedDataForChanel);
                                continue;
                            }
                        }
                    }

                    if (partialItem.RawData.Count > 0)
                    {
                        res.Add(partialItem);
                    }
                }
            }

            return (res, fullRawData);
        }

        /// <summary>
        /// Brings the stored lengths up to date with the full data just saved: channels that have
        /// disappeared are removed, new channels are added, and existing lists are overwritten. A
        /// channel whose packet list is null keeps its old record.
        /// </summary>
        private void _UpdateSamplesDataInPlace(
            Dictionary<int, List<int>> existingSamplesData,
            Dictionary<int, List<FloatSerie>> newRawData)
        {
            if (existingSamplesData == null || newRawData == null)
            {
                return;
            }

            // remove channels that disappeared in the new raw data
            foreach (var key in existingSamplesData.Keys.Where(k => !newRawData.ContainsKey(k)).ToList())
            {
                existingSamplesData.Remove(key);
            }

            foreach (var channel in newRawData)
            {
                var newLengths = channel.Value?.Select(a => a?.Samples?.Length ?? 0).ToList();
                if (newLengths == null)
                {
                    continue;
                }

                if (existingSamplesData.TryGetValue(channel.Key, out var existingLengths))
                {
                    // reuse the existing list
                    if (existingLengths.Count == newLengths.Count)
                    {
                        for (int i = 0; i < newLengths.Count; i++)
                        {
                            existingLengths[i] = newLengths[i];
                        }
                    }
                    else
                    {
                        existingLengths.Clear();
                        existingLengths.AddRange(newLengths);
                    }
                }
                else
                {
                    existingSamplesData[channel.Key] = newLengths;
                }
            }
        }

        private class OverviewSentSamples
        {
            public Guid OverviewId { get; set; }
            public Dictionary<int, List<int>> SamplesData { get; set; }
        }

        /// <summary>
        /// Builds the exam folder from the common application data folder plus an Exams subfolder
        /// named after the selected exam's id; it dereferences the selected patient's ExamInfo
        /// without null checks.
        /// </summary>
        private string _GetExamPath() =>
                Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                    $"Fenmerio\\Exams\\{_operatorViewModel.SelectPatientViewModel.SelectedPatient.ExamInfo.ExamId}");
    }
}
