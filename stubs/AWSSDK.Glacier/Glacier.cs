// Stand-in for the AWS SDK for .NET Glacier client (package AWSSDK.Glacier, not served here).
// Only the members Toolbox.Utils.AmazonServices calls. There is no Glacier service to reach
// from here: every call to the service answers with an AmazonGlacierException.
using System;
using System.IO;
using Amazon.Glacier.Model;
using Amazon.Runtime;

namespace Amazon.Glacier
{
    public class AmazonGlacierException : AmazonServiceException
    {
        public AmazonGlacierException(string message) : base(message) { }
    }

    public class AmazonGlacierClient : IDisposable
    {
        /// <summary>
        /// Credentials and region are ignored here, whereas the SDK client uses them to sign and
        /// route its requests.
        /// </summary>
        public AmazonGlacierClient(AWSCredentials credentials) { }
        public AmazonGlacierClient(AWSCredentials credentials, RegionEndpoint region) { }

        /// <summary>
        /// Each service call here throws AmazonGlacierException, where the SDK client sends the
        /// request to Glacier and returns its response.
        /// </summary>
        public DescribeVaultResponse DescribeVault(DescribeVaultRequest request) { throw _NotAvailable(); }
        public InitiateJobResponse InitiateJob(InitiateJobRequest request) { throw _NotAvailable(); }
        public DescribeJobResponse DescribeJob(DescribeJobRequest request) { throw _NotAvailable(); }
        public GetJobOutputResponse GetJobOutput(GetJobOutputRequest request) { throw _NotAvailable(); }
        public void Dispose() { }

        internal static AmazonGlacierException _NotAvailable()
        {
            return new AmazonGlacierException("Amazon Glacier is not available in this build (stand-in client).");
        }
    }
}

namespace Amazon.Glacier.Model
{
    public class JobParameters
    {
        public string Type { get; set; }
        public string Tier { get; set; }
        public string ArchiveId { get; set; }
        public string SNSTopic { get; set; }
    }

    public class DescribeVaultRequest { public string VaultName { get; set; } }
    public class DescribeVaultResponse
    {
        public long NumberOfArchives { get; set; }
        public long SizeInBytes { get; set; }
    }

    public class InitiateJobRequest
    {
        public string VaultName { get; set; }
        public JobParameters JobParameters { get; set; }
    }
    public class InitiateJobResponse { public string JobId { get; set; } }

    public class DescribeJobRequest
    {
        public string JobId { get; set; }
        public string VaultName { get; set; }
        public string AccountId { get; set; }
    }
    public class DescribeJobResponse
    {
        public bool Completed { get; set; }
        public long ArchiveSizeInBytes { get; set; }
    }

    public class GetJobOutputRequest
    {
        public string JobId { get; set; }
        public string VaultName { get; set; }
        public string Range { get; set; }

        /// <summary>Byte range with an inclusive end, as the SDK sends it.</summary>
        public void SetRange(long start, long end)
        {
            Range = "bytes=" + start + "-" + end;
        }
    }
    public class GetJobOutputResponse
    {
        public Stream Body { get; set; }
        public string Checksum { get; set; }
    }
}

namespace Amazon.Glacier.Transfer
{
    public class UploadOptions
    {
        public EventHandler<StreamTransferProgressArgs> StreamTransferProgress { get; set; }
    }

    public class DownloadOptions
    {
        public EventHandler<StreamTransferProgressArgs> StreamTransferProgress { get; set; }
    }

    public class UploadResult
    {
        public string ArchiveId { get; set; }
    }

    public class ArchiveTransferManager : IDisposable
    {
        public ArchiveTransferManager(AWSCredentials credentials, RegionEndpoint region) { }

        /// <summary>
        /// These transfer operations all throw, unlike the SDK's ArchiveTransferManager, which
        /// creates vaults and uploads, downloads and deletes archives.
        /// </summary>
        public void CreateVault(string vaultName) { throw AmazonGlacierClient._NotAvailable(); }
        public UploadResult Upload(string vaultName, string archiveDescription, string filepath, UploadOptions options) { throw AmazonGlacierClient._NotAvailable(); }
        public void Download(string vaultName, string archiveId, string filePath, DownloadOptions options) { throw AmazonGlacierClient._NotAvailable(); }
        public void DeleteArchive(string vaultName, string archiveId) { throw AmazonGlacierClient._NotAvailable(); }
        public void Dispose() { }
    }
}
