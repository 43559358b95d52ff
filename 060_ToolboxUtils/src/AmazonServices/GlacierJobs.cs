/*
 * Runs Amazon Glacier retrieval jobs in the background. Callers start an inventory or archive
 * retrieval, or register an existing job id. A worker thread started by the constructor then polls
 * each registered job once a minute until Glacier reports it complete. A finished inventory job's
 * JSON output is parsed into a VaultDescription. A finished archive job is downloaded into its
 * destination file in 4 MB ranges, and each range is checked against Glacier's SHA-256 tree hash
 * before the read position advances. The pending-job list is shared between calling threads and
 * the worker and is always touched under a lock; results, progress and status text go out through
 * events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading;
using Amazon;
using Amazon.Glacier;
using Amazon.Glacier.Model;
using Amazon.Glacier.Transfer;
using Amazon.Runtime;
using log4net;

namespace Toolbox.Utils.AmazonServices {
    // https://docs.aws.amazon.com/amazonglacier/latest/dev/downloading-an-archive-using-dotnet.html
    public class GlacierJobs : IDisposable {
        /// <summary>
        /// Leaf size for the tree hash: each 1 MB slice of a chunk is hashed separately.
        /// </summary>
        private const Int32 _oneMB = 1048576; //1048576 = (1024 x 1024)

        private ILog _logger = LogManager.GetLogger(typeof(GlacierJobs));

        private AWSCredentials _credentials;
        private RegionEndpoint _endpoint;
        private string _account;
        /// <summary>
        /// Jobs still waiting for Glacier to finish; added to by caller threads and pruned by the
        /// worker, so every access locks the list itself.
        /// </summary>
        private List<Job> _jobs = new List<Job>();
        private Thread _thread;
        /// <summary>
        /// The worker loop keeps polling while this is true; Dispose clears it.
        /// </summary>
        private bool _isRunning;

        public GlacierJobs (string account, string accessKey, string secretKey, string region) {
            _account = account;
            _credentials = new BasicAWSCredentials (accessKey, secretKey);
            _endpoint = RegionEndpoint.GetBySystemName (region);

            // Thread Starter
            ThreadStart start = new ThreadStart (Loop);
            // Polling starts as soon as the object is built, so jobs added at any later point are
            // picked up on the next pass.
            _thread = new Thread (start);
            _isRunning = true;
            _thread.Start ();
        }

        public event EventHandler Completed;

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public event EventHandler<MessageEventArgs> MessageChanged;

        public event EventHandler<JobCompletedEventArgs> JobCompleted;

        /// <summary>
        /// Returns the Glacier job id; the inventory arrives later through JobCompleted with
        /// VaultDescription filled in.
        /// </summary>
        public string InitiateGetArchives (string vault, string snsArn = null) {
            return _InitiateJob (vault, "inventory-retrieval", snsArn);
        }

        public string InitiateDownloadArchive (string vault, string archiveId, string destPath, string snsArn = null) {
            //Expidited is 1-5 minutes, Standard is 3-5 hours.
            return _InitiateJob (vault, "archive-retrieval", snsArn, archiveId, destPath, "Expedited");
        }

        /// <summary>
        /// Builds the request, adding only the optional parameters that are non-empty, then submits
        /// it with retries and registers the job for polling on success.
        /// </summary>
        private string _InitiateJob (string vault, string jobType, string snsArn, string archiveId = null, string destPath = null, string Tier = null) {
            AmazonGlacierClient client = new AmazonGlacierClient (_credentials, _endpoint);

            InitiateJobRequest initJobRequest = new InitiateJobRequest {
                VaultName = vault,
                JobParameters = new JobParameters { Type = jobType }
            };

            if (!string.IsNullOrEmpty (Tier)) {
                initJobRequest.JobParameters.Tier = Tier;
            }

            if (!string.IsNullOrEmpty (archiveId)) {
                initJobRequest.JobParameters.ArchiveId = archiveId;
            }

            if (!string.IsNullOrEmpty (snsArn)) {
                initJobRequest.JobParameters.SNSTopic = snsArn;
            }

            _UpdateMessage ("Expedited retrieval enqueued at " + DateTime.Now.ToLongTimeString () + " " + DateTime.Now.ToShortDateString ());

            // Each failure waits 30 seconds before retrying, so the 120th failure (about an hour
            // in) lowers the tier to Standard, and the 126th rethrows to the caller.
            bool retry = true;
            int retryCount = 0;
            while (retry) {
                try {
                    InitiateJobResponse job = client.InitiateJob (initJobRequest);
                    retry = false;

                    // The job is registered only after Glacier accepts it, so the worker never
                    // polls an id that was not issued.
                    Job j = new Job () {
                        JobId = job.JobId,
                        Vault = vault,
                        DestPath = destPath
                    };

                    lock (_jobs) {
                        _jobs.Add (j);
                    }

                    return job.JobId;
                } catch (Exception ex) {
                    retryCount++;
                    _logger.Info ("Exception from Amazon" + ex.Message);
                    _logger.Info (string.Format ("Glacier download retries = {0}", retryCount));

                    // The check uses equality, so the tier switch happens exactly once.
                    if (retryCount == 120) {
                        _logger.Info (string.Format ("Glacier download, switching from Expedited to Standard"));
                        initJobRequest.JobParameters.Tier = "Standard";
                        _UpdateMessage ("Switching from Expedited to Standard retrieval at " + DateTime.Now.ToLongTimeString () + " " + DateTime.Now.ToShortDateString ());
                    }

                    if (retryCount > 125) {
                        retry = false;
                        throw;
                    }

                    Thread.Sleep (30 * 1000); // 30 seconds
                }
            }
            return string.Empty;
        }

        // Monitors a job status
        // Downloads upon job completion
        public void MonitorJob (string vault, string jobID) {
            // Registered with no destination path, so only the inventory branch of the loop can
            // finish it without error.
            Job j = new Job () {
                JobId = jobID,
                Vault = vault
            };

            lock (_jobs) {
                _jobs.Add (j);
            }
        }

        // Resumes a download
        public void ResumeDownloadArchive (string vault, string jobID, string destPath) {
            // Resume makes the download reopen the existing file and continue from its length,
            // rounded down to a whole 4 MB part.
            Job j = new Job () {
                JobId = jobID,
                Vault = vault,
                DestPath = destPath,
                Resume = true
            };

            lock (_jobs) {
                _jobs.Add (j);
            }
        }

        // Runs in a Thread
        private void Loop () {
            // Worker body: each pass describes every pending job, handles the completed ones,
            // removes them, then sleeps a minute.
            _logger.Info ("Starting the Glacier Loop");
            // Step One: Get the job
            Thread.Sleep (1000);

            // Client
            AmazonGlacierClient client = new AmazonGlacierClient (_credentials, _endpoint);
            List<Job> removeJobs = new List<Job> ();

            while (_isRunning) {
                // Works on a copy so the lock is not held during network calls and other threads
                // can keep adding jobs.
                List<Job> jobs = new List<Job> ();
                lock (_jobs) {
                    jobs.AddRange (_jobs);
                }
                foreach (Job j in jobs) {
                    try {
                        // Describe the Job
                        DescribeJobRequest r = new DescribeJobRequest ();
                        r.JobId = j.JobId;
                        r.VaultName = j.Vault;
                        r.AccountId = _account;

                        DescribeJobResponse des = client.DescribeJob (r);
                        if (des.Completed) {
                            // A completed job reporting zero archive bytes is treated as an
                            // inventory retrieval.
                            if (des.ArchiveSizeInBytes == 0) //this is the job to get inventory
                            {
                                _DownloadInventory(j, client);
                            } else {
                                _logger.Debug("Glacier ready for download" + DateTime.Now.ToShortTimeString());
                                _DownloadArchive(j, client, des.ArchiveSizeInBytes);
                            }

                            // Exceptions from DescribeJob or from fetching inventory output skip
                            // this line, so that job is polled again next pass. _DownloadArchive
                            // catches its own errors, so an archive job is removed even when its
                            // download failed.
                            removeJobs.Add (j);
                        }
                    } catch (Exception ex) {
                        _logger.Error ("Exception in Amazon Job Loop" + ex.Message);
                    }
                }

                // remove jobs
                lock (_jobs) {
                    foreach (Job j in removeJobs) {
                        _jobs.Remove (j);
                    }
                }

                // Cleared because the same list is reused across passes.
                removeJobs.Clear ();

                _logger.Debug("Glacier loop " + DateTime.Now.ToShortTimeString());
                // With this sleep at the end of each pass, Dispose's five-second join can time out
                // and fall through to Abort.
                Thread.Sleep(60 * 1000);
            }
        }

        /// <summary>
        /// Prepares the destination folder and file position, downloads all chunks, and always
        /// raises JobCompleted, carrying any exception that was caught.
        /// </summary>
        private void _DownloadArchive (Job job, AmazonGlacierClient client, long length) {
            // Declare an exception to return to the calling event
            Exception e = null;

            _logger.Info("DownloadingArchive " + job.DestPath);

            try {
                string path = Path.GetDirectoryName(job.DestPath);
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }

                // A missing file means there is nothing to resume, so the download starts from
                // byte 0.
                if (!File.Exists(job.DestPath)) {
                    job.ReadPosition = 0;
                }

                // Chunk
                _UpdateMessage("Downloading data. Download started at " + DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToShortDateString());
                _DownloadChunksWithRetry(job, length, client);
            } catch (AmazonGlacierException ex) {
                e = ex;
                _logger.Error("_DownloadArchive, AmazonGlacierException", ex);
            } catch (AmazonServiceException ex) {
                e = ex;
                _logger.Error("_DownloadArchive, AmazonServiceException", ex);
            } catch (Exception ex) {
                e = ex;
                _logger.Error("_DownloadArchive", ex);
            } finally {
                // completed
                if (JobCompleted != null) {
                    // Result is null here because only the inventory path sets it; Exception is
                    // null on success.
                    JobCompleted(this, new JobCompletedEventArgs(job.JobId, job.Result, null, e));
                }
            }
        }

        private void _DownloadChunksWithRetry(Job job, long archiveSize, AmazonGlacierClient client) {
            // Chunk size of 4 MB, which equals four tree-hash leaves.
            long partSize = 4 * 1024 * 1024;     // Process the file in 4-M chunks.
            int maxRetry = 120;

            using (Stream writer = new FileStream(job.DestPath, job.Resume ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write)) {
                if (job.Resume) {
                    // The destination stream length should always be increments of partSize
                    job.ReadPosition = (writer.Length / partSize) * partSize;
                }

                int retryCount = 0;
                do {
                    try {
                        _DownloadNextChunk(job, archiveSize, client, partSize, writer);
                        // Floor means 100 is reported only once ReadPosition has reached
                        // archiveSize.
                        _UpdateProgress((int)Math.Floor((100.0 * job.ReadPosition / archiveSize)));

                        // The counter resets after every successful chunk, so the limit applies to
                        // consecutive failures on one range.
                        retryCount = 0;
                    } catch (Exception ex) {
                        retryCount++;

                        _logger.Error("_DownloadChunksWithRetry: Unable to get chunck from position: " + job.ReadPosition + " to position: " + (job.ReadPosition + partSize-1), ex);

                        // The 121st consecutive failure rethrows, ending the download; each
                        // earlier failure waits 30 seconds.
                        if (retryCount > maxRetry) {
                            _logger.Error("_DownloadChunksWithRetry: Unable to get chunk from position: " + job.ReadPosition + " to position: " + (job.ReadPosition + partSize -1) + " after all " + maxRetry + " attempts.", ex);

                            throw;
                        }

                        Thread.Sleep(30 * 1000);
                    }
                } while (job.ReadPosition < archiveSize);
            }
        }

        private void _DownloadNextChunk(Job job, long archiveSize, AmazonGlacierClient client, long partSize, Stream fileToSave) {
            // Create GetJobOutput request for downloading part of an archive.
            GetJobOutputRequest jobOutputRequest = new GetJobOutputRequest {
                JobId = job.JobId,
                VaultName = job.Vault
            };

            // Get the partial archive.
            long readSize = Math.Min(job.ReadPosition + partSize - 1, archiveSize - 1);
            long byteLength = readSize - job.ReadPosition + 1;
            byte[] data;
            jobOutputRequest.SetRange(job.ReadPosition, readSize);

            // Get part of the output.
            GetJobOutputResponse jobOutputResponse = client.GetJobOutput(jobOutputRequest);

            // Downloads this chunk
            using (Stream body = jobOutputResponse.Body) {
                // Seek into the right position
                fileToSave.Seek(job.ReadPosition, SeekOrigin.Begin);

                // Copy the result into a temp byte[]
                data = _CopyStream(body, fileToSave, byteLength);
            }

            // Compute the Tree Hash
            string hashTree = _ComputeTreeHash(data);

            // Verify
            string providedHash = jobOutputResponse.Checksum;
            // The bytes are already written to the file, but ReadPosition only advances after this
            // check, so a mismatch makes the retry rewrite this range.
            if (!providedHash.Equals(hashTree)) {
                throw new Exception("Hash of downloaded chunk does not match provided hash.");
            }

            // Increment the position
            job.ReadPosition += byteLength;
        }

        // Calculate the TreeHash for a byte array
        private static string _ComputeTreeHash(byte[] data) {
            SHA256 sha256 = SHA256.Create();

            // Create the Byte Array of the specified size.
            byte[] buffer = new byte[_oneMB];

            // Number of leaves, rounded up; for example, 2.5 MB gives 3.
            int remaining = (int)Math.Ceiling(data.Length/(double)_oneMB);
            byte[][] iHashArray = new byte[4][];
            
            // Compute hash for each 1 MB section
            for (int i = 0; i < remaining; i++)
            {
                int currPartSize = Math.Min(data.Length - (i * _oneMB), _oneMB);

                // Copy a chuck of data from file to the buffer
                Buffer.BlockCopy(data, ((i * _oneMB)), buffer, 0, currPartSize);

                iHashArray[i] = sha256.ComputeHash(buffer, 0, currPartSize);
            }

            // Merges leaves 0+1 into slot 0 and 2+3 into slot 2; an odd last leaf has a null
            // partner and is kept unchanged.
            for (int i = 0; i < remaining; i += 2)
            {
                if (iHashArray[i+1] != null)
                {
                    iHashArray[i] = _CombineTwo(iHashArray[i], iHashArray[i+1]);
                }
            }

            // With three or four leaves, this joins the two halves into the root; with one or two,
            // slot 0 is already the root.
            if (iHashArray[2] != null)
            {
                iHashArray[0] = _CombineTwo(iHashArray[0], iHashArray[2]);
            }
            
            // Hex without dashes, lowercased for comparison with the checksum string from the
            // response.
            string hashLo = BitConverter.ToString(iHashArray[0]).Replace("-", "").ToLower();

            return hashLo;
        }

        /// <summary>
        /// merges two arrays of bytes
        /// </summary>
        /// <param name="firstPart"></param>
        /// <param name="secondPart"></param>
        /// <returns></returns>
        private static byte[] _CombineTwo(byte[] firstPart, byte[] secondPart)
        {
            // Parent node hash: SHA-256 of the left hash followed by the right hash.
            byte[] bucket = new byte[firstPart.Length + secondPart.Length];
            Buffer.BlockCopy(firstPart, 0, bucket, 0, firstPart.Length);
            Buffer.BlockCopy(secondPart, 0, bucket, firstPart.Length, secondPart.Length);

            var sha256Hash = SHA256.Create();
            return sha256Hash.ComputeHash(bucket, 0, bucket.Length);
        }

        // Copies a stream to a byte[], and to another stream
        private static byte[] _CopyStream(Stream input, Stream output, long readLength)
        {
            // Create the Byte Array of the specified size.
            byte[] data = new byte[readLength];

            // Medium sized buffer
            byte[] buffer = new byte[64 * 1024];
            
            // Create a bytes read integer
            int bytesRead;

            // Tracking
            int position = 0;

            // Reads until the body reports end of stream, writing to the file and filling the
            // in-memory copy used for the hash.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Write to a file
                output.Write(buffer, 0, bytesRead);

                Buffer.BlockCopy(buffer, 0, data, position, bytesRead);

                // Increment Position
                position += bytesRead;
            }

            return data;
        }

        /// <summary>
        /// Fetches the inventory output and parses its JSON into a VaultDescription for
        /// JobCompleted.
        /// </summary>
        private void _DownloadInventory (Job job, AmazonGlacierClient client) {
            // Create GetJobOutput request for downloading the Inventory JSON archive
            GetJobOutputRequest jobOutputRequest = new GetJobOutputRequest {
                JobId = job.JobId,
                VaultName = job.Vault
            };

            // Get the results of the job, save to job and return it
            GetJobOutputResponse jobOutputResponse = client.GetJobOutput(jobOutputRequest);
            // Result and the parser both use the same body stream.
            job.Result = jobOutputResponse.Body;

            //Read the JSON from the body
            try {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(VaultDescription));
                object objResponse = jsonSerializer.ReadObject(jobOutputResponse.Body);
                VaultDescription inventory = objResponse as VaultDescription;

                // Raised only when parsing succeeds; a parse failure is only logged, and the loop
                // still removes the job.
                if (JobCompleted != null) {
                    JobCompleted(this, new JobCompletedEventArgs(job.JobId, job.Result, inventory));
                }
            } catch (Exception ex) {
                _logger.Error("_DownloadInventory", ex);
            }
        }

        // Progress Update
        private void _UpdateProgress (int progress) {
            // Progress Changed Event
            if (ProgressChanged != null) {
                ProgressChanged(this, new ProgressEventArgs(progress));
            }

            // Completed is raised when progress reaches 100.
            if (progress == 100) {
                if (Completed != null) {
                    Completed(this, new EventArgs());
                }
            }
        }

        // Message update
        private void _UpdateMessage (string msg) {
            // Message changed event
            if (MessageChanged != null) {
                MessageChanged(this, new MessageEventArgs(msg));
            }
        }

        /// <summary>
        /// Payload for JobCompleted: VaultDescription is set for inventory jobs, and Exception is
        /// set for archive downloads that failed.
        /// </summary>
        public class JobCompletedEventArgs : EventArgs {
            public string JobId;
            public Stream Result;
            public VaultDescription VaultDescription;
            public Exception Exception;

            public JobCompletedEventArgs (string id, Stream result, VaultDescription vaultDescription, Exception ex = null) {
                JobId = id;
                Result = result;
                VaultDescription = vaultDescription;
                Exception = ex;
            }
        }

        /// <summary>
        /// Per-job state kept by the worker while polling and downloading.
        /// </summary>
        private class Job {
            public string JobId;
            public string Vault;
            public Stream Result;
            public string DestPath;
            public bool Resume = false;
            /// <summary>
            /// Offset of the next byte to fetch; it also shows how much of the file has been
            /// verified.
            /// </summary>
            public long ReadPosition = 0;
        }

        // IDisposable
        public void Dispose () {
            // Stops the loop, waits up to five seconds, then aborts; any exception here is
            // swallowed.
            try {
                _isRunning = false;
                // Lets wait and see if the thread ends
                if (!_thread.Join (5000)) {
                    // Abort
                    _thread.Abort ();
                }
            } catch {
            }
        }
    }
}
