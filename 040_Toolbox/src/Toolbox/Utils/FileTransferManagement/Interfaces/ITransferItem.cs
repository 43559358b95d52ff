/*
 * Base contract shared by ITransferFile and ITransferJob: a single Guid ID.
 */
using System;

namespace Toolbox.Utils.FileTransferManagement.Interfaces
{
	public interface ITransferItem
	{
		Guid ID { get; }
	}
}
