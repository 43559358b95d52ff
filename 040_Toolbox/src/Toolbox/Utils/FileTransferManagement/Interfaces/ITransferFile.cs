/*
 * Contract for one file in a transfer: its identity and status, a size split into ChunkSize pieces
 * giving TotalChunks, progress counters, open and close calls, a checksum, and chunk-by-chunk or
 * stream access to the content.
 */
using System;
using System.IO;

namespace Toolbox.Utils.FileTransferManagement.Interfaces
{
	public interface ITransferFile : ITransferItem, IDisposable
	{
		Guid FileId { get; }
		TransferFileStatus FileStatus { get; }

		//Chunk
		int ChunkSize { get; set; }

		//File
		long FileSize { get; }
		string Path { get; }
		string Extension { get; }
		int TotalChunks { get; }

		//Progress
		int Progress { get; }
		int ChunksSuccessfullyRead { get; }

		void Open();
		void OpenStream();

		void Close(TransferFileStatus status);

		string GetCheckSum(FileShare share = FileShare.Read);

		FileChunk GetNextChunk();

		void SetNextChunk(byte[] chunk);
		ProgressNotifyingStream GetStream();
		void SetTransferredBytes(long transferredBytes);
		bool NoServerKEEGSupport { get; set; }
	}
}
