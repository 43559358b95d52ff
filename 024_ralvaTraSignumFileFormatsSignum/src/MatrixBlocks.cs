/*
 * Keeps one MatrixBlock per segment and records where each block's matrix packets start and how
 * many it holds.
 */
using System;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.FileFormats.Signum
{
	internal class MatrixBlocks : ACollectionBase<MatrixBlock>
	{
		/// <summary>Constructor</summary>
		public MatrixBlocks()
		{ }


    public void NotifyMatrixPacket(Segments segments, DateTime time, long pos, int matrixSize)
    {
      // Find the current segment
      int iSegment = -1;
      bool validSegment = false;
      segments.GetLastSegment(time,out iSegment, out validSegment);

      // break if not in a valid segment
      if (iSegment<0)
        return;

      // The segment index selects the block directly, so blocks must be stored in segment order.
      var currMatrixBlock = this[iSegment];

      if (currMatrixBlock != null)
      {
        // The first packet of a block, found while its frame size is still 0, sets the frame size,
        // the 8-second duration and the start position. Later packets only raise MatrixCount.
        if (currMatrixBlock.MatrixFrameSize == 0)
        {
          currMatrixBlock.MatrixFrameSize = matrixSize;
          currMatrixBlock.MatrixFrameDuration = 8;
          currMatrixBlock.StartMatrixStreamPos = pos;
        }
        currMatrixBlock.MatrixCount++;
      }
    }
	}
}
