/*
 * Declares the contracts for packets that hold a counted, indexable list of items, where each item
 * reads and writes its own header and data at a given start position in a shared byte array.
 * IItemPacket joins IPacket's type id, serialized bytes and fixed header to list access, and
 * limits its item type to IPacketItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ralvaTra.Signum.Data.Packets
{
	public interface IPacketHeader
	{
		short GetPacketItemCount();

		int GetDataSize();
		void SetDataSize(int size);
	}

	[ComVisible(false)]
	public interface IItemPacketHeader : IPacketHeader
	{
		Int16 Count { get; set; }
	}

	public interface IPacketItemHeader
	{
		Int32 DataSize { get; set; }
		object ConvertTo(Type otherType);
	}


	public interface IPacket : ICloneable, IDisposable
	{
		Guid PacketType {get;}
		byte[] SerializedData { get; set;}
		PacketHeader PacketHeader { get;}
	}

	public interface IItemPacket<TItemType> : IPacket, ICloneable, IDisposable, IEnumerable<TItemType>
		where TItemType : IPacketItem
	{
		int Count { get; }

		TItemType this[int index] { get; set; }
		void Add(TItemType serie);
		void Reset();
		void Clear();
		/// <summary>
		/// Trim here takes a count of series, while ITimePacket.Trim takes seconds to cut at the
		/// front and back.
		/// </summary>
		void Trim(int serieCount);
	}

	public interface IPacketItem
	{
		int SerializedSize { get; }

		int GetHeader(byte[] serialized, int dataStart);
		int GetData(byte[] serialized, int dataStart);

		int SetHeader(byte[] serialized, int headerStart);

		int SetData(byte[] serialized, int dataStart);
		
		IPacketItemHeader Header { get; }
        void Reset();
	}
}
