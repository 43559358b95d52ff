using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Toolbox.Utils.FileTransferManagement.Interfaces;

namespace Toolbox.Utils.FileTransferManagement
{
	/// <summary>
	/// A local file read (or written) in numbered chunks of ChunkSize bytes. The size is read from
	/// disk on each access, since the file may still be growing or not exist yet when it is added.
	/// </summary>
	internal class TransferFile : ITransferFile
	{
		private FileStream _stream;

		public TransferFile(string path, Guid fileId, int chunkSize)
		{
			Path = path;
			FileId = fileId;
			ChunkSize = chunkSize;
			FileStatus = TransferFileStatus.Pending;
		}

		public Guid ID { get { return FileId; } }
		public Guid FileId { get; private set; }
		public TransferFileStatus FileStatus { get; private set; }
		public int ChunkSize { get; set; }
		public long FileSize { get { return File.Exists(Path) ? new FileInfo(Path).Length : 0; } }
		public string Path { get; private set; }
		public string Extension { get { return System.IO.Path.GetExtension(Path); } }
		public int TotalChunks { get { return (int)((FileSize + ChunkSize - 1) / ChunkSize); } }
		public int Progress { get { return TotalChunks == 0 ? 100 : 100 * ChunksSuccessfullyRead / TotalChunks; } }
		public int ChunksSuccessfullyRead { get; private set; }
		public bool NoServerKEEGSupport { get; set; }

		public void Open()
		{
			OpenStream();
			FileStatus = TransferFileStatus.Transferring;
		}

		public void OpenStream()
		{
			if (_stream == null)
				_stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		public void Close(TransferFileStatus status)
		{
			FileStatus = status;
			if (_stream != null)
				_stream.Dispose();
			_stream = null;
		}

		/// <summary>
		/// MD5 of the whole file as lower-case hex.
		/// </summary>
		public string GetCheckSum(FileShare share = FileShare.Read)
		{
			using (var md5 = MD5.Create())
			using (var stream = new FileStream(Path, FileMode.Open, FileAccess.Read, share | FileShare.Write))
			{
				var sb = new StringBuilder();
				foreach (var b in md5.ComputeHash(stream))
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}

		/// <summary>
		/// The chunk after the last one read; null at the end of the file.
		/// </summary>
		public FileChunk GetNextChunk()
		{
			OpenStream();
			var buffer = new byte[ChunkSize];
			int read = 0, n;
			while (read < ChunkSize && (n = _stream.Read(buffer, read, ChunkSize - read)) > 0)
				read += n;
			if (read == 0)
				return null;
			if (read < ChunkSize)
				Array.Resize(ref buffer, read);
			return new FileChunk { ChunkNumber = ChunksSuccessfullyRead++, Data = buffer };
		}

		public void SetNextChunk(byte[] chunk)
		{
			if (_stream == null)
				_stream = new FileStream(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			_stream.Position = (long)ChunksSuccessfullyRead * ChunkSize;
			_stream.Write(chunk, 0, chunk.Length);
			ChunksSuccessfullyRead++;
		}

		public ProgressNotifyingStream GetStream()
		{
			return new ProgressNotifyingStream(new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
		}

		/// <summary>
		/// Continues after what the other side already holds: whole chunks only.
		/// </summary>
		public void SetTransferredBytes(long transferredBytes)
		{
			OpenStream();
			ChunksSuccessfullyRead = (int)(transferredBytes / ChunkSize);
			_stream.Position = (long)ChunksSuccessfullyRead * ChunkSize;
		}

		public void Dispose()
		{
			Close(FileStatus);
		}
	}
}
