/*
 * Wraps calls to AWS Identity and Access Management and Glacier, plus a static listing of regions,
 * behind one object that holds a single set of basic credentials and an account ID. Each instance
 * method builds a fresh service client from the stored credentials, sends one request and hands
 * back selected fields of the response, so no client lives between calls. The account ID is used
 * only when composing ARN strings. GrantAccess attaches a policy naming a vault ARN in the same
 * form that GenerateVaultArn produces, so the user, the vault name and the region passed to it
 * must match what was created.
 */
using Amazon;
using Amazon.Auth.AccessControlPolicy;
using Amazon.Glacier;
using Amazon.Glacier.Model;
using Amazon.Glacier.Transfer;
using Amazon.IdentityManagement;
using Amazon.IdentityManagement.Model;
using Amazon.Runtime;
using Amazon.SimpleNotificationService.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Toolbox.Utils.AmazonServices
{
    public class AmazonUtils
    {
        #region AmazonDataCenterInfo

        /// <summary>
        /// Pairs a region's human-readable name with the system name that
        /// RegionEndpoint.GetBySystemName accepts; GetDataCentersList fills it.
        /// </summary>
        public class AmazonDataCenterInfo
        {
            public string DisplayName { get; set; }
            public string SystemName { get; set; }
        }

        #endregion

        #region private members

        /// <summary>
        /// Static, so every instance writes to the same logger.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(AmazonUtils));

        /// <summary>
        /// Inserted as the account segment of every ARN string this class formats.
        /// </summary>
        private string _accountID;

        /// <summary>
        /// Set once in the constructor and never replaced, so every client built by one instance
        /// acts as the same identity.
        /// </summary>
        private AWSCredentials _credentials;

        #endregion

        #region constructor

        /// <summary>
        /// The keys are only wrapped here, with no service call, so wrong keys first show up as an
        /// exception from the first request.
        /// </summary>
        public AmazonUtils(string accessKey, string secretKey, string accountID)
        {
            _credentials = new BasicAWSCredentials(accessKey, secretKey);
            _accountID = accountID;
        }

        #endregion

        #region IAM

        /// <summary>
        /// Two separate IAM calls in a fixed order: the user must exist before an access key can be
        /// issued for that user name. The method returns the service-assigned user ID, with the ARN
        /// and both key parts through the out parameters. If the key request throws, the user
        /// created by the first call remains.
        /// </summary>
        public string CreateUser(string user, out string arn, out string accessKey, out string secretAccessKey)
        {
            // create user
            IAmazonIdentityManagementService ims = new AmazonIdentityManagementServiceClient(_credentials);
            string id = _CreateUser(ims, user, out arn);

            // create access key
            CreateAccessKeyRequest createAccessKeyRequest = new CreateAccessKeyRequest();
            createAccessKeyRequest.UserName = user;
            CreateAccessKeyResponse createAccessKeyResponse = ims.CreateAccessKey(createAccessKeyRequest);
            // The secret goes back only through the out parameter and is left out of the log line
            // below, which records the ARN and key ID.
            accessKey = createAccessKeyResponse.AccessKey.AccessKeyId;
            secretAccessKey = createAccessKeyResponse.AccessKey.SecretAccessKey;

            _logger.Info("Amazon user created. Amazon Resource Name=" + arn + ", AccessKey=" + accessKey);

            return id;
        }

        /// <summary>
        /// Sends the bytes Base64-encoded as the body of an IAM signing certificate for the user.
        /// The response is not read, so failures surface only as exceptions from the client.
        /// </summary>
        public void AddCertificateToUser(string user, byte[] publicKey)
        {
            string certBody = Convert.ToBase64String(publicKey);

            IAmazonIdentityManagementService ims = new AmazonIdentityManagementServiceClient(_credentials);
            UploadSigningCertificateRequest request = new UploadSigningCertificateRequest();
            request.CertificateBody = certBody;
            request.UserName = user;
            UploadSigningCertificateResponse response = ims.UploadSigningCertificate(request);
        }

        public void AddCertificateToUser(string user, X509Certificate certificate)
        {
            // X509ContentType.Cert exports only the public certificate in DER form, without any
            // private key, before it is handed to the byte overload.
            byte[] cert = certificate.Export(X509ContentType.Cert);
            AddCertificateToUser(user, cert);
        }

        /// <summary>
        /// Sends CreateUser and returns the ID the service assigns, with the ARN through arn.
        /// </summary>
        private string _CreateUser(IAmazonIdentityManagementService ims, string user, out string arn)
        {
            CreateUserRequest createUserRequest = new CreateUserRequest();
            createUserRequest.UserName = user;
            CreateUserResponse createUserResponse = ims.CreateUser(createUserRequest);
            arn = createUserResponse.User.Arn;

            return createUserResponse.User.UserId;
        }

        /// <summary>
        /// Builds an inline user policy with two Allow statements: every Glacier action on the one
        /// vault ARN, and every SNS and SQS action on any resource. Example: vault "backup" in
        /// "us-east-1" gives arn:aws:glacier:us-east-1:, then the account ID, then :vaults/backup.
        /// PutUserPolicy under the fixed name VaultAccess replaces any earlier policy of that name
        /// on the user, so a second call for another vault leaves only the latest vault granted.
        /// </summary>
        public void GrantAccess(string user, string vault, string region)
        {
            _logger.Info("GrantAccess. User: " + user + ", Vault: " + vault + ", Region: " + region);

            Statement statement = new Statement(Statement.StatementEffect.Allow);
            statement.Actions.Add(new ActionIdentifier("glacier:*"));

            string resource = GenerateVaultArn(vault, region);
            statement.Resources.Add(new Resource(resource));

            Policy policy = new Policy();
            policy.Statements.Add(statement);

            Statement snsStatement = new Statement(Statement.StatementEffect.Allow);
            snsStatement.Actions.Add(new ActionIdentifier("sns:*"));
            snsStatement.Actions.Add(new ActionIdentifier("sqs:*"));

            string snsResource = "*";
            snsStatement.Resources.Add(new Resource(snsResource));

            policy.Statements.Add(snsStatement);

            PutUserPolicyRequest request = new PutUserPolicyRequest();
            request.PolicyName = "VaultAccess";
            request.UserName = user;
            request.PolicyDocument = policy.ToJson();

            IAmazonIdentityManagementService ims = new AmazonIdentityManagementServiceClient(_credentials);
            PutUserPolicyResponse response = ims.PutUserPolicy(request);
        }

        #endregion

        #region Glacier

        public void CreateVault(string vaultName, string region)
        {
            _logger.Info("CreateVault. VaultName=" + vaultName + ", Region=" + region);

            // The transfer manager is bound to the region named by its system name, for example
            // "eu-west-1", so the vault is created in that region.
            ArchiveTransferManager btm = new ArchiveTransferManager(_credentials, RegionEndpoint.GetBySystemName(region));
            btm.CreateVault(vaultName);
        }

        public string GenerateVaultArn(string vault, string region)
        {
            // Example: region "eu-west-1", vault "logs" gives arn:aws:glacier:eu-west-1:, then the
            // account ID, then :vaults/logs.
            return string.Format("arn:aws:glacier:{0}:{1}:vaults/{2}", region, _accountID, vault);
        }

        public string GenerateSNSArn(string vault, string region)
        {
            return string.Format("arn:aws:glacier:{0}:{1}:vaults/{2}", region, _accountID, vault);
        }

        /// <summary>
        /// Returns the vault's size in bytes from DescribeVault and its archive count through
        /// numberOfArchives. Unlike CreateVault, no region is passed to the client.
        /// </summary>
        public long GetVaultInformation(string vault, out long numberOfArchives)
        {
            AmazonGlacierClient client = new AmazonGlacierClient(_credentials);
            DescribeVaultRequest request = new DescribeVaultRequest();
            request.VaultName = vault;
            DescribeVaultResponse response = client.DescribeVault(request);
            numberOfArchives = response.NumberOfArchives;

            return response.SizeInBytes;
        }

        /// <summary>
        /// Starts a Glacier inventory-retrieval job and returns its job ID; the inventory itself is
        /// read later by passing that ID to GetVaultInventory.
        /// </summary>
        public string RequestVaultInventory(string vault)
        {
            AmazonGlacierClient client = new AmazonGlacierClient(_credentials);
            InitiateJobRequest request = new InitiateJobRequest();
            request.VaultName = vault;

            request.JobParameters = new JobParameters();
            request.JobParameters.Type = "inventory-retrieval";
            request.JobParameters.SNSTopic = "notify@mail.example";

            InitiateJobResponse response = client.InitiateJob(request);

            return response.JobId;
        }

        public void GetVaultInventory(string requestId)
        {
            AmazonGlacierClient client = new AmazonGlacierClient(_credentials);
            GetJobOutputRequest request = new GetJobOutputRequest();
            request.JobId = requestId;
            GetJobOutputResponse response = client.GetJobOutput(request);

            Stream stream = response.Body;
            StreamReader sr = new StreamReader(stream);
            string json = sr.ReadToEnd();
        }

        #endregion

        #region Amazon Simple Notification Service (SNS)
        public void CreateSNSTopic()
        {
            CreateTopicRequest request = new CreateTopicRequest();
            request.Name = "name";
        }
        #endregion

        #region misc

        /// <summary>
        /// Static and needs no credentials: copies each region the SDK enumerates into a name pair.
        /// A null enumeration yields an empty list, not null.
        /// </summary>
        public static List<AmazonDataCenterInfo> GetDataCentersList()
        {
            List<AmazonDataCenterInfo> list = new List<AmazonDataCenterInfo>();
            IEnumerable<RegionEndpoint> allRegions = RegionEndpoint.EnumerableAllRegions;
            if(allRegions != null)
            {
                foreach (RegionEndpoint endpoint in allRegions)
                {
                    list.Add(new AmazonDataCenterInfo() { DisplayName = endpoint.DisplayName, SystemName = endpoint.SystemName });
                }
            }

            return list;
        }

        #endregion
    }
}
