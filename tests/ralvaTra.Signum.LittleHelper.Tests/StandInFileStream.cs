/*
 * Implements the upload half of IFileStream in memory for the transfer tests. Chunks are kept per
 * file id in order of chunk number. GetTransferredBytes reports only the unbroken run from chunk
 * 0, which is what a resuming client can rely on. FinishUploadAndVerify joins the chunks, compares
 * their MD5 with the client's hash, writes the file only on a match, and records the outcome that
 * GetVerifyStatus reports. The single shared instance takes concurrent calls, so both maps are
 * guarded by locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.LittleHelper.Tests
{
	/// <summary>
	/// Stand-in for the server's IFileStream service: keeps the chunks it receives, writes the file
	/// into TargetFolder on FinishUploadAndVerify when its MD5 matches. With CutAtChunk set, the call
	/// carrying that chunk number signals CutReached and waits for Release without keeping the chunk.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class StandInFileStream : IFileStream
	{
		/// <summary>
		/// SortedDictionary keeps chunks in number order, so reassembly is correct whatever order
		/// they arrive in.
		/// </summary>
		private readonly Dictionary<Guid, SortedDictionary<int, byte[]>> _chunks = new Dictionary<Guid, SortedDictionary<int, byte[]>>();
		private readonly Dictionary<Guid, VerificationStatus> _verified = new Dictionary<Guid, VerificationStatus>();

		public string TargetFolder;
		/// <summary>
		/// -1 means no cut.
		/// </summary>
		public int CutAtChunk = -1;
		public readonly ManualResetEventSlim CutReached = new ManualResetEventSlim();
		public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
		/// <summary>
		/// Filled under the _chunks lock, and it records only chunks that were actually kept.
		/// </summary>
		public readonly List<int> ReceivedChunkNumbers = new List<int>();

		public void UploadFileChunk(Guid accessCode, Guid fileId, int chunkNumber, byte[] chunk)
		{
			if (chunkNumber == CutAtChunk)
			{
				// Cleared before signalling, so the same chunk number is stored normally when it
				// is sent again after a resume.
				CutAtChunk = -1;
				CutReached.Set();
				// Waits at most 30 seconds, then returns without storing the chunk, so the server
				// never counts it as transferred.
				Release.Wait(TimeSpan.FromSeconds(30));
				return;
			}
			lock (_chunks)
			{
				if (!_chunks.ContainsKey(fileId))
					_chunks[fileId] = new SortedDictionary<int, byte[]>();
				_chunks[fileId][chunkNumber] = chunk;
				ReceivedChunkNumbers.Add(chunkNumber);
			}
		}

		public long GetTransferredBytes(Guid accessCode, Guid fileId)
		{
			lock (_chunks)
			{
				SortedDictionary<int, byte[]> chunks;
				if (!_chunks.TryGetValue(fileId, out chunks))
					return 0;
				// Counts bytes only while chunk keys match their position. For example, with
				// 1024-byte chunks 0, 1, 2, 3 and 5 stored, the result is 4096, because chunk 5
				// follows a gap.
				return chunks.TakeWhile((c, i) => c.Key == i).Sum(c => (long)c.Value.Length);
			}
		}

		public void FinishUploadAndVerify(Guid accessCode, Guid fileId, string md5Hash, string destinationFileName)
		{
			byte[] data;
			lock (_chunks)
				data = _chunks[fileId].Values.SelectMany(c => c).ToArray();
			string md5;
			using (var hash = MD5.Create())
				md5 = string.Concat(hash.ComputeHash(data).Select(b => b.ToString("x2")));
			var ok = string.Equals(md5, md5Hash, StringComparison.OrdinalIgnoreCase);
			if (ok)
				File.WriteAllBytes(Path.Combine(TargetFolder, destinationFileName), data);
			lock (_verified)
				_verified[fileId] = ok ? VerificationStatus.Succeeded : VerificationStatus.Failed;
		}

		public VerificationStatus GetVerifyStatus(Guid accessCode, Guid fileId)
		{
			lock (_verified)
				return _verified.ContainsKey(fileId) ? _verified[fileId] : VerificationStatus.Busy;
		}

		/// <summary>
		/// The job-control members accept every call, while the download members throw
		/// NotSupportedException.
		/// </summary>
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
