using System;
using System.Runtime.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.FileFormats.Signum
{
	[DataContract]
	internal class MatrixBlock : SignumDataBase
	{
		/// <summary>Constructor</summary>
		public MatrixBlock(DateTime startTime)
		{
			// Frames default to eight seconds; NotifyMatrixPacket sets the same value.
			this.MatrixFrameDuration = 8;
			this.StartTime = startTime;
		}

		/// <summary>start time</summary>
		[DataMember]
		public DateTime StartTime { get; set; }

		/// <summary>Stream position in file</summary>
		[DataMember]
		public long StartMatrixStreamPos { get; set; }

		/// <summary>Matrix frame duration</summary>
		[DataMember]
		public int MatrixFrameDuration { get; set; }

		/// <summary>Matrix frame size</summary>
		[DataMember]
		public int MatrixFrameSize { get; set; }

		/// <summary>Number of matrix packets</summary>
		[DataMember]
		public int MatrixCount { get; set; }

		public bool DateToMatrixPos(DateTime date, out long streamPos)
		{
			var td = date - this.StartTime;
			streamPos = 0;

			// Truncation maps times just before StartTime to frame 0.
			int matrixFrame = (int)(td.TotalSeconds / this.MatrixFrameDuration);

			// Unlike DataBlock, this also rejects frames at or past the number of recorded
			// packets.
			if (matrixFrame < 0 || matrixFrame >= this.MatrixCount)
				return false;

			// The product is computed as long, so large frame counts times frame size do not
			// overflow.
			streamPos = ((long)matrixFrame * this.MatrixFrameSize + this.StartMatrixStreamPos);
			return true;
		}
	} //MatrixBlock
}
