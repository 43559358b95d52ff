/*
 * Assembles uploaded files from numbered chunks inside an exam folder and verifies them in the
 * background. AddChunkToFile is the single entry point. Chunk 0 creates a temp file named after
 * the upload id, later chunks are written at offsets derived from the first chunk's length, and a
 * call with a negative chunk number, an empty chunk and a checksum ends the upload. Ending closes
 * the stream, renames the temp file to a zip, checks its checksum and unzips it next to the
 * destination on a new thread, recording Busy, Succeeded or Failed in a shared dictionary that
 * callers poll through GetVerifyStatus. Open streams, chunk sizes and statuses are all keyed by
 * the upload Guid; Close discards them but leaves temp files on disk, so a later non-zero chunk
 * reopens and appends.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using ralvaTra.Signum.Server.Recorder.Exceptions;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Server.Recorder
{
    public class FileAssembler
    {
        /// <summary>
        /// Root folder for temp files, and the only folder that destination paths may resolve into.
        /// </summary>
        protected readonly string _examPath;

        /// <summary>
        /// Write stream for each upload in progress; having a key here is what marks an upload as
        /// active.
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, FileStream> _filesBeingUploaded =
             new ConcurrentDictionary<Guid, FileStream>();
        /// <summary>
        /// Verification status per upload. An entry exists from the moment verification starts,
        /// which is what stops a repeated finish request from verifying twice. Reads and writes
        /// that must go together are done under a lock on this dictionary.
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, VerificationStatus> _verifications =
    new ConcurrentDictionary<Guid, VerificationStatus>();
        /// <summary>
        /// Length of the first chunk seen for each upload, used as the stride when seeking to a
        /// chunk's offset.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, long> _chunkSizes = new ConcurrentDictionary<Guid, long>();

        private static readonly ILog _logger = LogManager.GetLogger(typeof(FileAssembler));

        internal FileAssembler(string examPath)
        {
            _examPath = examPath;
        }


        /// <summary>
        /// The order of checks matters. The resume runs before the finish check, so a finish
        /// request arriving after Close (no stream, temp file still on disk) reopens the stream and
        /// lets _CloseFileAndVerify rename and verify it. Any exception is logged and rethrown to
        /// the caller.
        /// </summary>
        internal virtual void AddChunkToFile(Guid fileId, int chunkNo, byte[] chunk, string checksum, string filename)
        {
            try
            {
                // A non-zero chunk for an upload with no open stream but an existing temp file
                // means the upload was interrupted, so the file is reopened at its end instead of
                // failing in _WriteToFile.
                if (chunkNo != 0 && !_filesBeingUploaded.ContainsKey(fileId) && File.Exists(_GetTempFilePath(fileId)))
                {
                    _ResumeUpload(fileId, chunk.Length);
                }

                // Finish signal: a negative chunk number, an empty payload and a non-empty
                // checksum. A negative number with data, or one without a checksum, falls through
                // to the write branch.
                if (chunkNo < 0 && chunk.Length == 0 && !string.IsNullOrEmpty(checksum))
                {
                    _CloseFileAndVerify(fileId, checksum, filename);
                }
                else
                {
                    // Chunk 0 always recreates the temp file, so resending the first chunk
                    // restarts the upload from an empty file.
                    if (chunkNo == 0)
                    {
                        _StartUpload(fileId, chunk.Length);
                    }

                    _WriteToFile(fileId, chunkNo, chunk);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }


        /// <summary>
        /// Overwrites or inserts a status for the upload under the dictionary lock, so an upload
        /// can be marked without running verification. A later finish request for that id then
        /// returns early because an entry exists.
        /// </summary>
        internal virtual void VerifyStatusManualy(Guid fileId, VerificationStatus status)
        {
            lock (_verifications)
            {
                if (_verifications.ContainsKey(fileId))
                {
                    _verifications[fileId] = status;
                }
                else
                {
                    _verifications.TryAdd(fileId, status);
                }
            }
        }


        /// <summary>
        /// Returns the enum's default value when the id has no entry, for example before
        /// verification has started or after Close.
        /// </summary>
        internal VerificationStatus GetVerifyStatus(Guid fileId)
        {
            try
            {
                lock (_verifications)
                {
                    if (_verifications.ContainsKey(fileId))
                    {
                        return _verifications[fileId];
                    }
                    else
                    {
                        return default(VerificationStatus);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// File.Create truncates an existing temp file. The chunk size is recorded only for a
        /// non-empty first chunk, and TryAdd keeps any size already stored for the id.
        /// </summary>
        private void _StartUpload(Guid fileId, long chunkSize)
        {
            FileStream fStream = File.Create(_GetTempFilePath(fileId));
            _filesBeingUploaded.TryAdd(fileId, fStream);
            if (chunkSize > 0)
            {
                _chunkSizes.TryAdd(fileId, chunkSize);
            }
        }

        /// <summary>
        /// Opens the existing temp file for writing and seeks to its end, so the stream position
        /// equals the number of bytes already received. The incoming chunk's length becomes the
        /// stride only if no size is recorded yet.
        /// </summary>
        private void _ResumeUpload(Guid fileId, long chunkSize)
        {
            FileStream fStream = File.Open(_GetTempFilePath(fileId), FileMode.Open, FileAccess.Write);
            fStream.Seek(0, SeekOrigin.End);
            _filesBeingUploaded.TryAdd(fileId, fStream);
            if (chunkSize > 0)
            {
                _chunkSizes.TryAdd(fileId, chunkSize);
            }
        }

        /// <summary>
        /// For chunk N &gt; 0 the offset is the recorded chunk size times N: with 4096-byte chunks,
        /// chunk 3 starts at 12288, so chunks that are resent or arrive out of order still land in
        /// place. Chunk 0 and negative numbers write at the current position. Requires an open
        /// stream and, for N &gt; 0, a recorded chunk size.
        /// </summary>
        private void _WriteToFile(Guid fileId, int chunkNumber, byte[] buffer)
        {
            if (!_filesBeingUploaded.ContainsKey(fileId))
            {
                throw new FileNotUploadingException("File is not being uploaded! Call StartUpload " +
                                                        "before writing to file!");
            }

            if (chunkNumber > 0)
            {
                long chunkStart = _chunkSizes[fileId] * chunkNumber;
                if (_filesBeingUploaded[fileId].Position != chunkStart)
                {
                    _filesBeingUploaded[fileId].Position = chunkStart;
                }
            }

            _filesBeingUploaded[fileId].Write(buffer, 0, buffer.Length);
        }
        private string _GetTempFilePath(Guid fileId)
        {
            // The temp file is "<guid>.tmp" directly in the exam folder; the zip made from it
            // later has the same name with a .zip extension.
            return Path.Combine(_examPath, fileId + ".tmp");
        }


        /// <summary>
        /// Resolves a name to an absolute path and throws ArgumentException unless the path lies
        /// below the exam folder. The base gets exactly one trailing separator, so a sibling folder
        /// that shares the prefix is rejected. With exam folder "exams\e1", "a.txt" resolves to
        /// "...\exams\e1\a.txt" and passes, while "..\e10\a.txt" resolves to "...\exams\e10\a.txt"
        /// and fails. The comparison ignores case, and an empty exam folder means the current
        /// directory.
        /// </summary>
        protected string _GetPathInExamFolder(string fileName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(_examPath) ? "." : _examPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // A name that already begins with the exam folder string is used as given instead of
            // being combined with it again.
            var fullPath = Path.GetFullPath(fileName.StartsWith(_examPath) ? fileName : Path.Combine(_examPath, fileName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("File path must be located inside the exam folder");
            }
            return fullPath;
        }

        /// <summary>
        /// Returns at once; the outcome appears later in _verifications. The destination is first
        /// confined to the exam folder.
        /// </summary>
        private void _CloseFileAndVerify(Guid fileId, string md5Checksum, string destinationPath)
        {
            destinationPath = _GetPathInExamFolder(destinationPath);

            // With no open stream, the content is expected to already exist at the destination, so
            // only its checksum is checked, with no rename or unzip.
            if (! _filesBeingUploaded.ContainsKey(fileId))
            {
                if (File.Exists(destinationPath) == false)
                {
                    throw new FileNotUploadingException("File has not been uploaded! Call StartUpload " +
                                                        "before writing to file!");
                }

                new Thread(() =>
                {
                    try
                    {
                        lock (_verifications)
                        {
                            // The check and the add happen under one lock, so two concurrent
                            // finish requests start only one verification.
                            if (_verifications.ContainsKey(fileId))
                            {
                                return;
                            }

                            _verifications.TryAdd(fileId, VerificationStatus.Busy);
                        }
                        
                        bool checkOk = _VerifyCheckSum(fileId, md5Checksum, destinationPath);
                        if (checkOk)
                        {
                            
                            lock (_verifications)
                            {
                                _verifications[fileId] = VerificationStatus.Succeeded;
                            }
                        }
                        else
                        {
                            lock (_verifications)
                            {
                                _logger.Warn("Verification failed");
                                _verifications[fileId] = VerificationStatus.Failed;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);

                        lock (_verifications)
                        {
                            _verifications[fileId] = VerificationStatus.Failed;
                        }

                    }
                }).Start();

                    return;
            }

            // An entry here means verification has already started or finished for this upload, so
            // repeated finish requests are ignored.
            if(_verifications.ContainsKey(fileId))
            {
                return;
            }

            lock (_verifications)
            {
                _verifications.TryAdd(fileId, VerificationStatus.Busy);
            }
            
            string tmpFilePath = _GetTempFilePath(fileId);
            new Thread(() =>
            {
                // The zip sits beside the temp file in the exam folder, not at the destination.
                string zipFilePath = Path.ChangeExtension(tmpFilePath, "zip");
                try
                {
                    
                    _CloseAndRenameFile(fileId, zipFilePath, tmpFilePath);

                    bool checkOk = _VerifyCheckSum(fileId, md5Checksum, zipFilePath);
                    
                    // Unzip runs only when the checksum matches; a mismatch leaves unzipOk false
                    // and the status Failed.
                    var unzipOk = checkOk && _Unzip(zipFilePath, destinationPath);

                    if (unzipOk)
                    {
                        lock (_verifications)
                        {
                            _verifications[fileId] = VerificationStatus.Succeeded;
                        }
                    }
                    else
                    {
                        lock (_verifications)
                        {
                            _logger.Warn("Verification failed");
                            _verifications[fileId] = VerificationStatus.Failed;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);

                    lock (_verifications)
                    {
                        _verifications[fileId] = VerificationStatus.Failed;
                    }

                }
                finally
                {
                    // Runs after the status is set, so a failed upload leaves no zip behind. After
                    // a matching checksum the zip is removed by _Unzip instead.
                    if (_verifications[fileId] == VerificationStatus.Failed)
                    {
                        _logger.InfoFormat("Verification of file {0} failed. Attempting to delete it.", zipFilePath);
                        _TryDeleteFile(zipFilePath);
                    }
                }
            }).Start();
        }


        /// <summary>
        /// Best effort. If deletion fails, the file is renamed to a ".delete" extension; if that
        /// also fails, both errors are logged and nothing is thrown.
        /// </summary>
        private static void _TryDeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to delete file " + path, ex);
                try
                {
                    File.Move(path, Path.ChangeExtension(path, "delete"));
                }
                catch (Exception ex2)
                {
                    _logger.Error("Failed to rename file " + path, ex2);
                }
            }
        }



        /// <summary>
        /// A missing zip with an existing destination counts as already unzipped, which lets a
        /// repeated verification succeed. Otherwise the calling thread and the CompressionCompleted
        /// handler meet at a two-participant Barrier: each SignalAndWait blocks until the other
        /// arrives, so this method returns only after the completion event fires. The zip is
        /// deleted whatever the result, and on failure the destination file is deleted too.
        /// </summary>
        private bool _Unzip(string zipFilePath, string destinationPath)
        {
            if (!File.Exists(zipFilePath) && File.Exists(destinationPath))
            {
                return true;
            }

            var waitHandle = new Barrier(participantCount: 2);

            var vm = new CompressViewModel(zipFilePath);

            vm.CompressionCompleted += (sender, e) =>
            {
                waitHandle.SignalAndWait();
            };

            vm.UnzipAsync(Path.GetDirectoryName(destinationPath));

            waitHandle.SignalAndWait();

            // Success is judged from the view model's status after completion, not from the event
            // itself.
            bool success = vm.Status == Toolbox.Utils.Interfaces.TaskStatus.Completed;

            try
            {
                File.Delete(zipFilePath);
            }
            catch (Exception ex)
            {
                _logger.Error($"WARNING: FileAssembler was unable to delete zip file '{zipFilePath}' after unzipping with status '{vm.Status}'", ex);
            }

            if (!success)
            {
                try
                {
                    File.Delete(destinationPath);
                }
                catch(Exception ex)
                {
                    _logger.Error($"WARNING: FileAssembler was unable to delete destination file '{destinationPath}' after unzipping with status '{vm.Status}'", ex);
                }
            }
    
            return success;
        }

        /// <summary>
        /// Closes the upload stream and moves the temp file to destinationPath.
        /// Tools.PerformIOActionWithRetry repeats the whole action at 5-second intervals, with no
        /// give-up time passed.
        /// </summary>
        private void _CloseAndRenameFile(Guid fileId, string destinationPath, string tmpFilePath)
        {
            if (string.IsNullOrEmpty(tmpFilePath))
            {
                throw new ArgumentNullException("Parameter tmpFilePath can't be null or empty");
            }
            if (string.IsNullOrEmpty(destinationPath))
            {
                throw new ArgumentNullException("Parameter destinationPath can't be null or empty");
            }

            Tools.PerformIOActionWithRetry(action: () =>
            {
                // The stream is removed from the dictionary even if Flush or Close threw, so a
                // retry does not touch it again and the upload no longer counts as active.
                if (_filesBeingUploaded.ContainsKey(fileId))
                {
                    try
                    {
                        _filesBeingUploaded[fileId].Flush();
                        _filesBeingUploaded[fileId].Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                    _filesBeingUploaded.TryRemove(fileId, out FileStream fStream);
                }
                // A missing temp file skips the move, so a retry after a completed move finishes
                // without error.
                if (File.Exists(tmpFilePath))
                {
                    if (File.Exists(destinationPath))
                    {
                        // An existing file is kept by renaming it to ".old" before it is replaced,
                        // but only when it sits in the same folder as the temp file.
                        if (!Path.GetDirectoryName(tmpFilePath).Equals(Path.GetDirectoryName(destinationPath)))
                        {
                            throw new InvalidOperationException(
                                    "Attempting to overwrite a file in a different directory!!!");
                        }

                        File.Move(destinationPath, Path.ChangeExtension(destinationPath, "old"));
                    }

                    File.Move(tmpFilePath, destinationPath);
                }
            },
                retryInterval: TimeSpan.FromSeconds(5),
                retryMessage: $"Error closing or renaming file {Path.GetFileName(destinationPath)}. Retrying...",
                failMessage: $"Failed to close or rename file {Path.GetFileName(destinationPath)}",
                giveupTime: null);

        }

        /// <summary>
        /// The comparison is exact string equality, so the supplied checksum must match
        /// Tools.GetChecksum's format, including letter case. FileShare.Read is passed to the
        /// checksum call, and the computation is retried at 5-second intervals.
        /// </summary>
        private bool _VerifyCheckSum(Guid fileId, string md5Checksum, string destinationPath)
        {
            if (string.IsNullOrEmpty(md5Checksum))
            {
                throw new ArgumentNullException("Parameter md5Checksum can't be null or empty");
            }
            if (string.IsNullOrEmpty(destinationPath))
            {
                throw new ArgumentNullException("Parameter destinationPath can't be null or empty");
            }
            var fileName = Path.GetFileName(destinationPath);

            bool result = false;
            Tools.PerformIOActionWithRetry(action: () => 
                    {
                        string tmpChecksum = Tools.GetChecksum(destinationPath, FileShare.Read);
                        result = tmpChecksum == md5Checksum;
                    }, 
                retryInterval: TimeSpan.FromSeconds(5),
                retryMessage: $"Error calculating checksum for file {fileName}. Retrying... ",
                failMessage: $"Failed to calculate checksum for file {fileName}",
                giveupTime: null);

            return result;
        }

        /// <summary>
        /// Clears statuses and chunk sizes, then flushes and closes each open stream, logging
        /// per-stream failures so one bad stream does not stop the rest. Temp files stay on disk,
        /// which is what the resume path in AddChunkToFile relies on.
        /// </summary>
        internal void Close()
        {
            try
            {
                _chunkSizes.Clear();
                _verifications.Clear();
                foreach (var id in _filesBeingUploaded.Keys)
                {
                    try
                    {
                        _filesBeingUploaded[id].Flush();
                        _filesBeingUploaded[id].Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }

                }
                _filesBeingUploaded.Clear();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }
}
