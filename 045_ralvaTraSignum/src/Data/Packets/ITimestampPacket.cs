/*
 * Declares a packet that carries a data block id, a data id, a sample column, a timestamp id and
 * an analysis session id.
 */
using System;

namespace ralvaTra.Signum.Data.Packets
{
	public interface ITimestampPacket : IPacket, ICloneable, IDisposable
	{
		Guid DatablockId { get;set;}
		int DataId {get;set;}
		short SampleColumn { get; set; }

		Guid TimestampId { get; set; }
		Guid AnalysisSessionId { get; set; }
	}
}
