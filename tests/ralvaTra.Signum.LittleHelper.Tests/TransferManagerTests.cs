/*
 * Hosts one StandInFileStream instance over net.tcp on the loopback address and runs
 * TransferManager uploads against it. The first test cuts the host mid-upload, then starts a new
 * host and a new manager on the same settings file and expects the job to resume and finish. The
 * second test corrupts chunks so MD5 verification fails, and the third feeds a truncated settings
 * file. _WaitCompleted subscribes to a manager's events before running the start action, then
 * blocks until the job ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using ralvaTra.Patient.Data;
using Toolbox.Utils.FileTransferManagement;
using Toolbox.Utils.Interfaces;
using Xunit;

namespace ralvaTra.Signum.LittleHelper.Tests
{
	public class TransferManagerTests : IDisposable
	{
		/// <summary>
		/// With 1024-byte chunks, the 10 × 1024 + 100 byte file below splits into chunks 0 to 10,
		/// and the last one holds 100 bytes.
		/// </summary>
		private const int ChunkSize = 1024;
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "lh-tests-" + Guid.NewGuid().ToString("N"));
		private readonly StandInFileStream _server = new StandInFileStream();
		private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
		/// <summary>
		/// No security and 10-second timeouts, so calls to an aborted host fail well within the
		/// 40-second wait for job completion.
		/// </summary>
		private readonly NetTcpBinding _binding = new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromSeconds(10), ReceiveTimeout = TimeSpan.FromSeconds(10) };
		private EndpointAddress _address;

		public TransferManagerTests()
		{
			Directory.CreateDirectory(Path.Combine(_folder, "server"));
			_server.TargetFolder = Path.Combine(_folder, "server");
			_StartHost();
		}

		public void Dispose()
		{
			_server.Release.Set();
			foreach (var host in _hosts)
				try { host.Abort(); } catch { }
			try { Directory.Delete(_folder, true); } catch { }
		}

		/// <summary>
		/// Hosts the stand-in (the same instance each time) on a new free port of 127.0.0.1.
		/// </summary>
		private void _StartHost()
		{
			// Each call opens a new host on a new port around the same _server object, so chunks
			// stored before a cut survive into the next host. _address is updated so later
			// channels reach the newest host.
			var address = new Uri("net.tcp://127.0.0.1:" + _FreePort() + "/FileStream");
			var host = new ServiceHost(_server);
			host.AddServiceEndpoint(typeof(IFileStream), _binding, address);
			host.Open();
			_hosts.Add(host);
			_address = new EndpointAddress(address);
		}

		/// <summary>
		/// A factory per channel: under Mono, aborting a channel disposes its factory.
		/// </summary>
		private IFileStream _NewChannel()
		{
			return new ChannelFactory<IFileStream>(_binding, _address).CreateChannel();
		}

		private static int _FreePort()
		{
			// Port 0 lets the OS pick a free port, and the listener is stopped so the service host
			// can bind to it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static FileTransferJobCompletedEventArgs _WaitCompleted(TransferManager manager, Action start)
		{
			FileTransferJobCompletedEventArgs result = null;
			var done = new ManualResetEventSlim();
			string last = null;
			// Handlers are attached before start runs, so a job that ends at once is not missed.
			manager.JobCompleted += (s, e) => { result = e; done.Set(); };
			// Keeps the latest progress line for the timeout message only.
			manager.JobProgressChanged += (s, e) => last = e.TaskStatus + " " + e.CurrentFileStatus + " " + e.CurrentFileChunksTransferred;
			start();
			Assert.True(done.Wait(TimeSpan.FromSeconds(40)), "job did not end, last: " + last);
			return result;
		}

		[Fact]
		public void UploadsInChunksAndResumesAfterCut()
		{
			var source = Path.Combine(_folder, "exam.edf");
			var content = new byte[10 * ChunkSize + 100];
			new Random(1).NextBytes(content);
			File.WriteAllBytes(source, content);
			var settings = Path.Combine(_folder, "transfers.xml");
			Guid accessCode = Guid.NewGuid(), examId = Guid.NewGuid(), fileId = Guid.NewGuid(), connectionId = Guid.NewGuid();

			// First run: the server goes away while chunk 4 is on its way.
			_server.CutAtChunk = 4;
			// The settings file is what lets the second manager, built later on the same path,
			// find and resume this job.
			var first = new TransferManager(_NewChannel(), connectionId, settings, ChunkSize);
			first.StartWithoutPopulatingQueue();
			var failed = _WaitCompleted(first, () =>
			{
				first.CreateFileTransferJob(accessCode, examId, FileTransferJobType.UploadExam, false, null, false);
				first.SetTransferJobFilesAndFinalizeAsync(accessCode, new Dictionary<Guid, string> { { fileId, source } });
				// Once the call carrying chunk 4 is blocked, the host is aborted and only then is
				// the call released, so chunk 4 is never stored.
				Assert.True(_server.CutReached.Wait(TimeSpan.FromSeconds(30)), "cut point not reached");
				_hosts[0].Abort();
				_server.Release.Set();
			});
			first.Stop();
			Assert.Equal(TaskStatus.Failed, failed.JobStatus);
			Assert.Equal(new[] { 0, 1, 2, 3 }, _server.ReceivedChunkNumbers);

			// Second run, as after a restart of both sides: a new manager on the same settings file resumes.
			_StartHost();
			var second = new TransferManager(_NewChannel(), connectionId, settings, ChunkSize);
			second.StartWithoutPopulatingQueue();
			// The failed job is still resumable from the settings file.
			Assert.True(second.CanResume(accessCode));
			var completed = _WaitCompleted(second, () => second.ResumeTransferJob(accessCode));
			second.Stop();

			Assert.Equal(TaskStatus.Completed, completed.JobStatus);
			// Each chunk number appears once, so the resumed run started at chunk 4 instead of
			// resending 0 to 3.
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, _server.ReceivedChunkNumbers);
			Assert.Equal(content, File.ReadAllBytes(Path.Combine(_server.TargetFolder, "exam.edf")));
			// After completion, a new manager on the same settings file no longer offers the job
			// for resume; a null channel is enough for this check.
			Assert.False(new TransferManager(null, connectionId, settings, ChunkSize).CanResume(accessCode));
		}

		[Fact]
		public void FailedVerificationFailsTheJobAndKeepsItResumable()
		{
			var source = Path.Combine(_folder, "exam.edf");
			File.WriteAllBytes(source, new byte[3 * ChunkSize]);
			var settings = Path.Combine(_folder, "transfers.xml");
			var accessCode = Guid.NewGuid();
			var fileId = Guid.NewGuid();
			// The wrapper damages every chunk on the way, so the MD5 of the source file cannot
			// match what the server assembles.
			var manager = new TransferManager(new CorruptingFileStream(_NewChannel()), Guid.NewGuid(), settings, ChunkSize);
			manager.StartWithoutPopulatingQueue();

			var result = _WaitCompleted(manager, () =>
			{
				manager.CreateFileTransferJob(accessCode, Guid.NewGuid(), FileTransferJobType.UploadExam, false, null, false);
				// Adds the file and finalizes in separate calls, unlike the combined async call in
				// the first test.
				manager.AddFileToFileTransferJob(accessCode, source, fileId);
				manager.FinalizeTransferJob(accessCode);
			});
			manager.Stop();

			Assert.Equal(TaskStatus.Failed, result.JobStatus);
			Assert.Contains("Failed to verify", result.Details);
			// A job that failed verification stays resumable.
			Assert.True(manager.CanResume(accessCode));
		}

		[Fact]
		public void CorruptSettingsFileThrowsXmlException()
		{
			var settings = Path.Combine(_folder, "transfers.xml");
			File.WriteAllText(settings, "<TransferJobs><Job");
			// Construction alone reads the settings file, so the XmlException comes from the
			// constructor.
			Assert.Throws<XmlException>(() => new TransferManager(null, Guid.NewGuid(), settings, 0));
		}

		/// <summary>
		/// Passes calls on to the stand-in, but flips a byte of every chunk on the way.
		/// </summary>
		private class CorruptingFileStream : IFileStream
		{
			private readonly IFileStream _inner;
			public CorruptingFileStream(IFileStream inner) { _inner = inner; }
			/// <summary>
			/// XOR with 0xFF inverts every bit of the first byte of the array it is given, then
			/// passes the call on.
			/// </summary>
			public void UploadFileChunk(Guid a, Guid f, int n, byte[] chunk) { chunk[0] ^= 0xFF; _inner.UploadFileChunk(a, f, n, chunk); }
			public long GetTransferredBytes(Guid a, Guid f) { return _inner.GetTransferredBytes(a, f); }
			public void FinishUploadAndVerify(Guid a, Guid f, string md5, string name) { _inner.FinishUploadAndVerify(a, f, md5, name); }
			public VerificationStatus GetVerifyStatus(Guid a, Guid f) { return _inner.GetVerifyStatus(a, f); }
			public void CancelTransferJob(Guid a) { }
			public void ReleaseAccess(Guid a) { }
			public bool RetryTransfer(Guid a, Guid t) { return true; }
			public bool Ping() { return true; }
			public void UploadFile(RemoteFileInfo request) { throw new NotSupportedException(); }
			public void VerifyDownload(Guid a, Guid f, string md5) { throw new NotSupportedException(); }
			public bool IsReadyToBeDownloaded(Guid a, Guid f, out long size) { throw new NotSupportedException(); }
			public byte[] DownloadFileChunk(Guid a, Guid f, int n) { throw new NotSupportedException(); }
		}
	}
}
