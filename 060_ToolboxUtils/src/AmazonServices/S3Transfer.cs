/*
 * Runs single S3 operations against one region: bucket creation, file upload, download and object
 * deletion. The constructor keeps both the raw keys and a credentials object, because the
 * TransferUtility paths are built from the raw keys and the client paths from the credentials.
 * Upload and Download block until the transfer ends. During the call their progress callbacks turn
 * each report into ProgressChanged and, at exactly 100 percent, into Completed.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using System;

namespace Toolbox.Utils.AmazonServices
{
    public class S3Transfer
    {
        AWSCredentials _credentials;
        /// <summary>
        /// Kept alongside _credentials because TransferUtility is constructed from the key strings
        /// directly.
        /// </summary>
        string _accessKey;
        string _secretKey;

        /// <summary>
        /// Resolved once from the region system name, so every operation of an instance targets the
        /// same region.
        /// </summary>
        RegionEndpoint _endpoint;

        /// <summary>
        /// Raised whenever a progress report equals 100. A transfer whose last report is below 100,
        /// or that throws first, never raises it, and each further report of 100 raises it again.
        /// </summary>
        public event EventHandler Completed;
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public S3Transfer(string accessKey, string secretKey, string region)
        {
            _accessKey = accessKey;
            _secretKey = secretKey;
            _credentials = new BasicAWSCredentials(accessKey, secretKey);
            _endpoint = RegionEndpoint.GetBySystemName(region);
        }

        public void CreateBucket(string bucket)
        {
            PutBucketRequest putBucketRequest = new PutBucketRequest();
            putBucketRequest.BucketName = bucket;
            // UseClientRegion places the bucket in the client's region, which is the endpoint
            // given to the constructor.
            putBucketRequest.UseClientRegion = true;

            AmazonS3Client client = new AmazonS3Client(_credentials, _endpoint);
            PutBucketResponse response = client.PutBucket(putBucketRequest);
        }

        /// <summary>
        /// No Key is set, so the SDK names the object after the file.
        /// </summary>
        public void Upload(string bucket, string file)
        {
            TransferUtility fileTransferUtility = new TransferUtility(_accessKey, _secretKey, _endpoint);

            TransferUtilityUploadRequest request = new TransferUtilityUploadRequest
            {
                BucketName = bucket,
                FilePath = file,
            };

            request.UploadProgressEvent += new EventHandler<UploadProgressArgs>(_UploadProgressEvent);

            fileTransferUtility.Upload(request);
        }

        /// <summary>
        /// sourceFile is the object key read from the bucket; destFileName is the local path
        /// written.
        /// </summary>
        public void Download(string bucket, string sourceFile, string destFileName)
        {
            TransferUtility fileTransferUtility = new TransferUtility(_accessKey, _secretKey, _endpoint);

            TransferUtilityDownloadRequest request = new TransferUtilityDownloadRequest();
            request.WriteObjectProgressEvent += new EventHandler<WriteObjectProgressArgs>(_WriteObjectProgressEvent);
            request.BucketName = bucket;
            request.FilePath = destFileName;
            request.Key = sourceFile;

            fileTransferUtility.Download(request);
        }

        public void Delete(string bucket, string file)
        {
            AmazonS3Client client = new AmazonS3Client(_credentials, _endpoint);
            DeleteObjectRequest request = new DeleteObjectRequest();
            request.BucketName = bucket;
            request.Key = file;
            client.DeleteObject(request);
        }

        #region private event handlers

        /// <summary>
        /// Passes each upload report's PercentDone on as ProgressChanged; the null checks skip
        /// events nobody subscribed to.
        /// </summary>
        private void _UploadProgressEvent(object sender, UploadProgressArgs e)
        {
            if (ProgressChanged != null) ProgressChanged(this, new ProgressEventArgs(e.PercentDone));
            if (e.PercentDone == 100)
            {
                if (Completed != null) Completed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Same mapping as the upload handler, driven by the download's write progress.
        /// </summary>
        private void _WriteObjectProgressEvent(object sender, WriteObjectProgressArgs e)
        {
            if (ProgressChanged != null) ProgressChanged(this, new ProgressEventArgs(e.PercentDone));
            if (e.PercentDone == 100)
            {
                if (Completed != null) Completed(this, new EventArgs());
            }
        }

        #endregion
    }
}
