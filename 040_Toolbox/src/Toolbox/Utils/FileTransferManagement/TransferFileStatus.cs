/*
 * States of one transferred file; the numbers are set explicitly and don't follow declaration
 * order, so Opening is 9.
 */
namespace Toolbox.Utils.FileTransferManagement
{
	public enum TransferFileStatus
	{
		Pending = 1,
		Opening = 9,
		Transferring = 2,
		Verifying = 5,
		Succeeded = 3,
		Failed = 4,
		Cancelled = 6,
		Stopped = 7,
		Error = 8,
		NonExistent = 10,
		Compressing = 11,
		Decompressing = 12
	}
}
