/*
 * Assembles uploaded files chunk by chunk inside the exam folder, keeping one open FileStream per
 * file ID in the shared _filesBeingUploaded map. AddChunkToFile sends each incoming chunk down one
 * of four paths: start (chunk 0), resume (a nonzero chunk for an unknown ID), write, or finalize
 * (negative chunk, empty data, checksum). Every chunk n is expected to begin at byte n *
 * _chunksize, so sender and server must agree on the chunk size. Finalizing closes the stream and
 * verifies the file on a new thread, by checksum or by encoded length. The outcome is recorded as
 * Busy, Succeeded or Failed in _verifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Toolbox.Utils;
using log4net;
using ralvaTra.Signum.Data.Packets;
using System.Threading;
using ralvaTra.Signum.Server.Recorder.Exceptions;

namespace ralvaTra.Signum.Server.Recorder
{
    internal class FileAssembler2 : FileAssembler
    {
        internal FileAssembler2(string examPath) : base(examPath)
        {
        }

        /// <summary>
        /// Default is 262144 bytes. It is volatile so a value set by SetChunkSize is seen by
        /// threads handling chunks, since resume offsets and position checks are derived from it.
        /// </summary>
        private volatile int _chunksize = 1 << 18; // 256Kb

        /// <summary>
        /// Changing this while an upload is open makes the position check for its later chunks
        /// fail, because that check compares the stream position with n * the new size.
        /// </summary>
        public void SetChunkSize(int chunkSize)
        {
            _chunksize = chunkSize;
        }

        /// <summary>
        /// Order matters: resolve the path, then reopen a lost stream, then either finalize or
        /// start/write, so every write finds an open stream at the right offset.
        /// </summary>
        internal override void AddChunkToFile(Guid fileId, int chunkNo, byte[] chunk, string checksum, string filename)
        {
            try
            {
                /* As identifing an upload needs to be unreproducible and unambiguous 
                 * we are using the file ID as a key value.
                 */
                filename = _GetPathInExamFolder(filename);

                // A nonzero chunk for an ID with no open stream reopens the existing file at that
                // chunk's offset. This also runs for a finalize call (negative chunkNo), and the
                // reopened stream then sends _CloseFileAndVerify into its open-stream branch.
                if (chunkNo != 0 && !_filesBeingUploaded.ContainsKey(fileId))
                {
                    _logger.InfoFormat("Resuming upload of file {0} at chunk {1}",filename,chunkNo);
                    _ResumeUpload(fileId, filename, chunkNo);
                }


                // finalize the upload
                if (chunkNo < 0 && chunk.Length == 0 && !string.IsNullOrEmpty(checksum))
                {
                    _CloseFileAndVerify(fileId, checksum, filename);
                }
                else
                {

                    // Chunk 0 always restarts the upload: any stream open on the same path is
                    // closed and the file is recreated empty, so a resent chunk 0 discards earlier
                    // data.
                    if (chunkNo == 0)
                    {
                        _logger.Info("Starting upload of file " + filename);
                        _StartUpload(fileId, filename);
                    }
                    _WriteToFile(fileId, chunkNo, chunk);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown unchanged, so the caller still sees every
                // failure.
                _logger.Error(ex);
                throw;
            }
        }
        
        /// <summary>
        /// _RemoveFile closes a stream on the same path even under another ID, then File.Create
        /// truncates or creates the file. A duplicate ID makes TryAdd fail and throws.
        /// </summary>
        private void _StartUpload(Guid fileId, string fileName)
        {
            _RemoveFile(fileName);
            var newFile = File.Create(fileName);
            if (!_filesBeingUploaded.TryAdd(fileId, newFile))
            {
                _logger.WarnFormat("fileId already in dictionary {0}, file {1}", fileId, fileName);
                throw new ArgumentException("An elment with the same key already exists in the dictionary");
            }
        }

        /// <summary>
        /// Reopens without truncating. The offset is computed in long, so chunk 3 at 262144 bytes
        /// seeks to 786432 without int overflow. FileMode.Open throws if the file is absent.
        /// </summary>
        private void _ResumeUpload(Guid fileId, string fileName, long chunkNo)
        {
            var position = chunkNo * _chunksize;
            _RemoveFile(fileName);
            var file = File.Open(fileName, FileMode.Open, FileAccess.Write);
            // Zero or negative offsets (chunk 0 or a finalize call) leave the stream at the start.
            if (position > 0)
            {
                file.Position = position;
            }
            if (!_filesBeingUploaded.TryAdd(fileId, file))
            {
                throw new ArgumentException("An elment with the same key already exists in the dictionary");
            }
        }

        /// <summary>
        /// Matches paths against FileStream.Name ignoring case. A path that does not exactly match
        /// the stream's stored name is not found.
        /// </summary>
        private void _RemoveFile(string fileName)
        {
            try
            {
                var item = _filesBeingUploaded.FirstOrDefault(x => x.Value.Name.ToLower() == fileName.ToLower());
                // FirstOrDefault returns a default pair whose Key is Guid.Empty when nothing
                // matches, so this test means "found".
                if (item.Key != Guid.Empty)
                {
                    _filesBeingUploaded[item.Key].Close();
                    _filesBeingUploaded[item.Key].Dispose();
                    FileStream dummy;
                    _filesBeingUploaded.TryRemove(item.Key, out dummy);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a stream that fails to close does not stop a
                // start or resume.
                _logger.Error(ex);
            }

        }

        /// <summary>
        /// Appends at the stream's current position.
        /// </summary>
        private void _WriteToFile(Guid fileId, int chunkNumber, byte[] buffer)
        {
            if (!_filesBeingUploaded.ContainsKey(fileId))
            {
                throw new FileNotUploadingException("File is not being uploaded! Call StartUpload before writing to file!");
            }
            // For chunk n > 0 the stream must already sit at n * _chunksize. This only holds if
            // chunks arrive in order and each earlier chunk was exactly _chunksize bytes: after a
            // full chunk 0 of 262144 bytes, chunk 1 expects position 262144. Chunk 0 skips the
            // check.
            if (chunkNumber > 0)
            {
                // checking position
                var newPos = (long)_chunksize * chunkNumber;
                if (_filesBeingUploaded[fileId].Position != newPos)
                {
                    _logger.ErrorFormat("File Position = {0} not correct, strange, new position = {1}", _filesBeingUploaded[fileId].Position, newPos);
                    throw new FileNotUploadingException("File Position = {0} not correct, strange");
                }
            }
            _filesBeingUploaded[fileId].Write(buffer, 0, buffer.Length);
        }

        private void _CloseFileAndVerify(Guid fileId, string md5Checksum, string destinationPath)
        {
            _logger.InfoFormat("Close and verify file {0}", destinationPath);
            // The prefix test is textual; any path not starting with _examPath is joined onto it.
            if (!destinationPath.StartsWith(_examPath))
            {
                destinationPath = Path.Combine(_examPath, destinationPath);
            }

            // With no open stream, an existing file is verified as it is, without closing
            // anything. A missing file is an error.
            if (!_filesBeingUploaded.ContainsKey(fileId))
            {
                if (!File.Exists(destinationPath))
                {
                    throw new FileNotUploadingException("File has not been uploaded! Call StartUpload before writing to file!");
                }
                else
                {
                    // Unlike the open-stream branch, a failed verification here marks the status
                    // Failed but does not delete the file.
                    new Thread(() =>
                        {
                            try
                            {
                                // Any existing entry, whether Busy, Succeeded or Failed, counts as
                                // done, so a file is verified at most once per ID.
                                if (_verifications.ContainsKey(fileId))
                                {
                                    // file has already been verified. just return;
                                    return;
                                }
                                // TryAdd fails only if another thread inserted the ID meanwhile,
                                // in which case the status is forced back to Busy.
                                if (!_verifications.TryAdd(fileId, Toolbox.Utils.Interfaces.VerificationStatus.Busy))
                                {
                                    _verifications[fileId] = Toolbox.Utils.Interfaces.VerificationStatus.Busy;
                                }

                                if (_VerifyCheckSum(fileId, md5Checksum, destinationPath))
                                {
                                    _logger.InfoFormat("Verification succeeded for file " + destinationPath);
                                    _verifications[fileId] = Toolbox.Utils.Interfaces.VerificationStatus.Succeeded;
                                }
                                else
                                {
                                    _logger.Error("Verification failed for file " + destinationPath);
                                    _verifications[fileId] = Toolbox.Utils.Interfaces.VerificationStatus.Failed;

                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex);
                                _logger.InfoFormat("Verification failed for file " + destinationPath);
                                _verifications[fileId] = Toolbox.Utils.Interfaces.VerificationStatus.Failed;
                            }
                        }).Start();
                    // Returns at once; the result is only observable later through _verifications.
                    return;
                }
            }
            else
            {
                // A repeated finalize for an already recorded ID just closes the stream and keeps
                // the earlier status.
                if (_verifications.ContainsKey(fileId))
                {
                    _logger.InfoFormat("file {0} has already been verified", destinationPath);
                    _CloseFile(fileId, destinationPath);
                    return;
                }

                else if (!_verifications.TryAdd(fileId, Toolbox.Utils.Interfaces.VerificationStatus.Busy))
                {
                    _verifications[fileId] = Toolbox.Utils.Interfaces.VerificationStatus.Busy;
                }
                // Busy is set before the thread starts, so a status query sees Busy immediately.
                // The stream itself is closed on the worker thread, after AddChunkToFile has
                // returned.
                new Thread(() =>
                    {
                        try
                        {
                            _CloseFile(fileId, destinationPath);

                            if (_VerifyCheckSum(fileId, md5Checksum, destinationPath))
                            {
                                _logger.InfoFormat("Verification succeeded for file " + destinationPath);
                                _verifications[fileId] = Toolbox.Utils.Interfaces.VerificationStatus.Succeeded;
                            }
                            else
                            {
                                _logger.ErrorFormat("Verification failed for file " + destinationPath);
                                _verifications[fileId] = Toolbox.Utils.Interfaces.VerificationStatus.Failed;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                            _verifications[fileId] = Toolbox.Utils.Interfaces.VerificationStatus.Failed;
                        }
                        finally
                        {
                            // Reads the final status after either outcome, whether from the
                            // checksum result or an exception. Only Failed triggers deletion.
                            if (_verifications[fileId] == Toolbox.Utils.Interfaces.VerificationStatus.Failed)
                            {
                                _logger.ErrorFormat("Verification of file {0} failed. Attempting to delete it.", destinationPath);
                                _TryDeleteFile(destinationPath);
                            }
                        }
                    }).Start();
            }
        }

        /// <summary>
        /// Tries to delete, then to rename the file with the extension "delete". Both failures are
        /// logged and never thrown.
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
                catch (Exception eX)
                {
                    _logger.Error("Failed to rename file " + path, eX);
                }
            }
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(FileAssembler2));

        

        /// <summary>
        /// Flushes, closes and removes the stream inside Tools.PerformIOActionWithRetry. An ID with
        /// no stream does nothing; fileName serves only the null check and the messages.
        /// </summary>
        private void _CloseFile(Guid fileId, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("Parameter tmpFilePath can't be null or empty");
            }

            Tools.PerformIOActionWithRetry(() =>
            {
                if (_filesBeingUploaded.ContainsKey(fileId))
                {
                    _filesBeingUploaded[fileId].Flush();
                    _filesBeingUploaded[fileId].Close();
                    FileStream fileStream;
                    _filesBeingUploaded.TryRemove(fileId, out fileStream);
                }
            },
            TimeSpan.FromSeconds(5), string.Format("Error closing or renaming file {0}. Retrying...",
                Path.GetFileName(fileName)),
                string.Format("Failed to close or rename file {0}",
                Path.GetFileName(fileName)));
        }

        /// <summary>
        /// Verifies in one of two modes, chosen by whether the checksum string carries the
        /// VideoPacket.FileLengthString marker.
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
            var justFileName = Path.GetFileName(destinationPath);
            bool result = false;

            // workaround for NRS, verifying that filelengths are correct directly
            if (md5Checksum.Contains(VideoPacket.FileLengthString))
            {
                var length = VideoPacket.FileLengthString.Length;
                // Takes the text after the marker's length, treating the marker as a prefix. A
                // parse failure leaves fileLength at 0, so then only an empty file passes.
                var lengthAsString = md5Checksum.Substring(length, md5Checksum.Length - length);
                var fileLength = 0L;
                long.TryParse(lengthAsString, out fileLength);

                if (fileLength == Tools.GetFileLength(destinationPath))
                {
                    result = true;
                }
                else
                {
                    _logger.Info(string.Format("File Lengths differ for for file {0}", justFileName));
                    result = false;
                }
            }
            else
            {
                // Checksum mode compares the string from Tools.GetChecksum, read with
                // FileShare.Read, by exact, case-sensitive equality.
                Tools.PerformIOActionWithRetry(() =>
                {
                    var checkSum = Tools.GetChecksum(destinationPath, FileShare.Read);
                    result = checkSum == md5Checksum;
                },
                TimeSpan.FromSeconds(5),
                string.Format("Error calculating checksum for file {0}. Retrying... ", justFileName),
                string.Format("Failed to calculate checksum for file {0}", justFileName));
            }
            return result;
        }
    }
}
