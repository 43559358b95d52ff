// Stand-in for the central server's IFileStream service (not in the repo): keeps the chunks an
// uploader sends and, on FinishUploadAndVerify, writes the file into the target folder when its MD5
// matches. Run: mono FileStreamServer.exe <port> <target folder>; it serves
// net.tcp://127.0.0.1:<port>/PatientService_FileStream until its input closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using ralvaTra.Patient.Data;
using Toolbox.Utils.Interfaces;

namespace FileStreamServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class FileStreamService : IFileStream
    {
        private readonly Dictionary<Guid, SortedDictionary<int, byte[]>> _chunks = new Dictionary<Guid, SortedDictionary<int, byte[]>>();
        private readonly Dictionary<Guid, VerificationStatus> _verified = new Dictionary<Guid, VerificationStatus>();
        private readonly string _targetFolder;

        public FileStreamService(string targetFolder)
        {
            _targetFolder = targetFolder;
        }

        /// <summary>
        /// Hosts the service with the binding the uploader's FileStreamResilientProxy builds for the address.
        /// </summary>
        public static ServiceHost Host(FileStreamService service, int port)
        {
            var host = new ServiceHost(service);
            var bindingsFactory = new BindingsFactory(BindingsFactory.Schemes.NetTcp);
            host.AddServiceEndpoint(typeof(IFileStream), bindingsFactory.CreateFileTransferBinding(), bindingsFactory.CreateFileTransferEndpointUri(port, "127.0.0.1"));
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Directory.CreateDirectory(args[1]);
            var host = Host(new FileStreamService(args[1]), int.Parse(args[0]));
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Console.In.ReadToEnd();
            host.Abort();
        }

        public virtual void UploadFileChunk(Guid accessCode, Guid fileId, int chunkNumber, byte[] chunk)
        {
            lock (_chunks)
            {
                if (!_chunks.ContainsKey(fileId))
                    _chunks[fileId] = new SortedDictionary<int, byte[]>();
                _chunks[fileId][chunkNumber] = chunk;
            }
        }

        /// <summary>
        /// Bytes of the unbroken run of chunks from chunk 0, where a resumed upload goes on.
        /// </summary>
        public long GetTransferredBytes(Guid accessCode, Guid fileId)
        {
            lock (_chunks)
            {
                SortedDictionary<int, byte[]> chunks;
                if (!_chunks.TryGetValue(fileId, out chunks))
                    return 0;
                return chunks.TakeWhile((c, i) => c.Key == i).Sum(c => (long)c.Value.Length);
            }
        }

        public void FinishUploadAndVerify(Guid accessCode, Guid fileId, string md5Hash, string destinationFileName)
        {
            byte[] data;
            lock (_chunks)
                data = _chunks.ContainsKey(fileId) ? _chunks[fileId].Values.SelectMany(c => c).ToArray() : new byte[0];
            string md5;
            using (var hash = MD5.Create())
                md5 = string.Concat(hash.ComputeHash(data).Select(b => b.ToString("x2")));
            var ok = string.Equals(md5, md5Hash, StringComparison.OrdinalIgnoreCase);
            if (ok)
                File.WriteAllBytes(Path.Combine(_targetFolder, Path.GetFileName(destinationFileName)), data);
            Console.WriteLine("Received " + destinationFileName + " (" + data.Length + " bytes, " + (ok ? "verified" : "MD5 mismatch") + ")");
            lock (_verified)
                _verified[fileId] = ok ? VerificationStatus.Succeeded : VerificationStatus.Failed;
        }

        public VerificationStatus GetVerifyStatus(Guid accessCode, Guid fileId)
        {
            lock (_verified)
                return _verified.ContainsKey(fileId) ? _verified[fileId] : VerificationStatus.Busy;
        }

        public void CancelTransferJob(Guid accessCode) { }
        public void ReleaseAccess(Guid accessCode) { }
        public bool RetryTransfer(Guid accessCode, Guid targetId) { return true; }
        public bool Ping() { return true; }
        public void UploadFile(RemoteFileInfo request) { throw new NotSupportedException(); }
        public void VerifyDownload(Guid accessCode, Guid fileId, string md5Hash) { throw new NotSupportedException(); }
        public bool IsReadyToBeDownloaded(Guid accessCode, Guid fileId, out long totalFileSize) { throw new NotSupportedException(); }
        public byte[] DownloadFileChunk(Guid accessCode, Guid fileId, int chunkNumber) { throw new NotSupportedException(); }
    }
}
