// Stand-in for the AWS SDK for .NET IAM client (package AWSSDK.IdentityManagement, not served
// here). Only the members Toolbox.Utils.AmazonServices.AmazonUtils calls. There is no IAM service
// to reach from here: every call answers with an AmazonIdentityManagementServiceException.
using Amazon.IdentityManagement.Model;
using Amazon.Runtime;

namespace Amazon.IdentityManagement
{
    public class AmazonIdentityManagementServiceException : AmazonServiceException
    {
        public AmazonIdentityManagementServiceException(string message) : base(message) { }
    }

    public interface IAmazonIdentityManagementService
    {
        CreateUserResponse CreateUser(CreateUserRequest request);
        CreateAccessKeyResponse CreateAccessKey(CreateAccessKeyRequest request);
        UploadSigningCertificateResponse UploadSigningCertificate(UploadSigningCertificateRequest request);
        PutUserPolicyResponse PutUserPolicy(PutUserPolicyRequest request);
    }

    public class AmazonIdentityManagementServiceClient : IAmazonIdentityManagementService
    {
        /// <summary>
        /// The credentials are ignored here, while the SDK's client signs each request with them.
        /// </summary>
        public AmazonIdentityManagementServiceClient(AWSCredentials credentials) { }

        /// <summary>
        /// All four calls throw here before any request leaves, where the SDK's client sends the
        /// request to IAM and returns the service's reply.
        /// </summary>
        public CreateUserResponse CreateUser(CreateUserRequest request) { throw _NotAvailable(); }
        public CreateAccessKeyResponse CreateAccessKey(CreateAccessKeyRequest request) { throw _NotAvailable(); }
        public UploadSigningCertificateResponse UploadSigningCertificate(UploadSigningCertificateRequest request) { throw _NotAvailable(); }
        public PutUserPolicyResponse PutUserPolicy(PutUserPolicyRequest request) { throw _NotAvailable(); }

        private static AmazonIdentityManagementServiceException _NotAvailable()
        {
            return new AmazonIdentityManagementServiceException("Amazon IAM is not available in this build (stand-in client).");
        }
    }
}

namespace Amazon.IdentityManagement.Model
{
    public class User
    {
        public string Arn { get; set; }
        public string UserId { get; set; }
    }

    public class AccessKey
    {
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
    }

    public class CreateUserRequest { public string UserName { get; set; } }
    public class CreateUserResponse { public User User { get; set; } }
    public class CreateAccessKeyRequest { public string UserName { get; set; } }
    public class CreateAccessKeyResponse { public AccessKey AccessKey { get; set; } }
    public class UploadSigningCertificateRequest
    {
        public string CertificateBody { get; set; }
        public string UserName { get; set; }
    }
    public class UploadSigningCertificateResponse { }
    public class PutUserPolicyRequest
    {
        public string UserName { get; set; }
        public string PolicyName { get; set; }
        public string PolicyDocument { get; set; }
    }
    public class PutUserPolicyResponse { }
}
