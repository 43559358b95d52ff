/*
 * Wraps Glacier's ArchiveTransferManager to upload, download and delete archives using one set of
 * credentials and one region, building a new manager for each call. Upload retries failed
 * attempts, while Download and Delete run once and let exceptions reach the caller. Progress
 * reported by the manager is forwarded as ProgressChanged, and Completed is raised when it reaches
 * 100 percent.
 */
using Amazon;
using Amazon.Glacier;
using Amazon.Glacier.Model;
using Amazon.Glacier.Transfer;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using System;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace Toolbox.Utils.AmazonServices {
    public class GlacierTransfer {
        private AWSCredentials _credentials;
        private RegionEndpoint _endpoint;

        public GlacierTransfer(string accessKey, string secretKey, string region) {
            _credentials = new BasicAWSCredentials(accessKey, secretKey);
            _endpoint = RegionEndpoint.GetBySystemName(region);
        }

        public event EventHandler Completed;

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public string Upload(string vault, string archiveName, string file) {
            ArchiveTransferManager manager = new ArchiveTransferManager(_credentials, _endpoint);
            UploadOptions options = new UploadOptions {
                StreamTransferProgress = _UpdateProgress
            };

            // Returns the archive id Glacier assigns, which later calls need in order to fetch or
            // delete the archive.
            bool done = false;
            int retryCount = 0;
            UploadResult result = null;

            while (!done) {
                try {
                    result = manager.Upload(vault, archiveName, file, options);
                    done = true;
                } catch (Exception) {
                    // ignore and retry
                    Thread.Sleep(60 * 1000);
                    retryCount++;

                    if (retryCount > 3)
                    {
                        throw;
                    }
                }
            }

            // return Archive ID
            return result.ArchiveId;
        }

        public void Download(string vault, string archiveName, string file) {
            ArchiveTransferManager manager = new ArchiveTransferManager(_credentials, _endpoint);
            DownloadOptions options = new DownloadOptions {
                StreamTransferProgress = _UpdateProgress
            };
            manager.Download(vault, archiveName, file, options);
        }

        public void Delete(string vault, string archiveName) {
            ArchiveTransferManager manager = new ArchiveTransferManager(_credentials, _endpoint);
            manager.DeleteArchive(vault, archiveName);
        }

        /// <summary>
        /// Handler shared by uploads and downloads; it passes the manager's percentage on
        /// unchanged.
        /// </summary>
        private void _UpdateProgress(object sender, StreamTransferProgressArgs e) {
            // Progress Changed Event
            if (ProgressChanged != null) {
                ProgressChanged(this, new ProgressEventArgs(e.PercentDone));
            }

            if (e.PercentDone == 100) {
                if (Completed != null) {
                    Completed(this, new EventArgs());
                }
            }
        }
    }
}
