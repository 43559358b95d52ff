/*
 * Packet types for carrying a matrix of doubles. MatrixPacket wraps a MaMatrix and keeps its row
 * and column counts in a MatrixPacketHeader. That header also gives the byte size used when the
 * matrix is written to, or rebuilt from, a byte array. MatrixDataPacket pairs a current and a
 * previous MatrixPacket and disposes both together with itself.
 */
using System;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix;

namespace ralvaTra.Signum.Server.Packets
{
  
  /// <summary>
  /// Holds the current and previous matrix packets and takes ownership of both.
  /// </summary>
  public class MatrixDataPacket : IPacket,IDisposable
  {
    public static TimeSpan MatrixBlockSize = TimeSpan.FromSeconds(8);

    public MatrixPacket MatrixPacket { get; private set; }
    public MatrixPacket PreviousPacket { get; private set; }

    public MatrixDataPacket(MatrixPacket matrixPacket, MatrixPacket previousMatrix)
    {
      this.MatrixPacket = matrixPacket;
         PreviousPacket = previousMatrix;
    }

    public Guid PacketType
    {
      get
      {
        return PacketTypes.MatrixDataPacket;
      }
    }

    public byte[] SerializedData
    {
      get
      {
        throw new NotImplementedException();
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    public PacketHeader PacketHeader
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public object Clone()
    {
      throw new NotImplementedException();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Each packet is disposed and then set to null, so a second Dispose call skips it.
        if (MatrixPacket != null)
        {
          MatrixPacket.Dispose();
          MatrixPacket = null;
        }
        if (PreviousPacket != null)
        {
          PreviousPacket.Dispose();
          PreviousPacket = null;
        }
      }
    }
  }

  /// <summary>
  /// Header values for a matrix packet; Rows and Columns alone determine the payload size.
  /// </summary>
  [Serializable]
  public struct MatrixPacketHeader : IMatrixPacketHeader
  {
    private DateTime _timestamp;

    public DateTime Timestamp
    {
      get { return _timestamp; }
      set { _timestamp = value; }
    }

    private Guid _seriesDescription;

    public Guid SeriesDescriptionId 
    {
      get { return _seriesDescription; }
      set { _seriesDescription = value; } 
    }

    private SamplingRate _samplingrate;

    public SamplingRate SamplingRate 
    { 
      get
      { 
        return _samplingrate;
      }
      set
      { 
        _samplingrate = value; 
      } 
    }

    private int _columns;

    public int Columns
    {
      get { return _columns; }
      set { _columns = value; }
    }

    private int _rows;

    public int Rows
    {
      get { return _rows; }
      set { _rows = value; }
    }

    public short GetPacketItemCount()
    {
      return 0;
    }

    /// <summary>
    /// Eight bytes per double, so a 3 by 4 matrix gives 96 bytes.
    /// </summary>
    public int GetDataSize()
    {
      return Rows * Columns * 8;
    }

    /// <summary>
    /// The size is derived from Rows and Columns, so the value passed in is ignored.
    /// </summary>
    public void SetDataSize(int size)
    {
      //nothing from size
    }
  }

  /// <summary>
  /// Because _header is a struct field, the assignments below change the stored header in place.
  /// </summary>
  [Serializable]
  public class MatrixPacket : APacket<MatrixPacketHeader>
  {
    public const int MatrixBlockSize = 8;
    public MaMatrix Matrix { get; set; }

    public MatrixPacket() : base(PacketTypes.MatrixPacket)
    {
      Matrix = new MaMatrix();
    }

    /// <summary>
    /// Allocates the matrix at the given size and records that size in the header.
    /// </summary>
    public MatrixPacket(int rows, int columns) : base(PacketTypes.MatrixPacket)
    {
      Matrix = new MaMatrix();
      Alloc(rows, columns);
    }

    /// <summary>
    /// Uses the given matrix as is and copies its dimensions into the header.
    /// </summary>
    public MatrixPacket(MaMatrix matrix) : base(PacketTypes.MatrixPacket)
    {
      this.Matrix = matrix;

      _header.Rows = matrix.Rows;
      _header.Columns = matrix.Columns;
    }

    /// <summary>
    /// Header Rows and Columns must follow any reallocation, because DataSize and the Data setter
    /// read them.
    /// </summary>
    public void Alloc(int rows, int columns)
    {
      Matrix.Alloc(rows, columns);

      _header.Rows = rows;
      _header.Columns = columns;
    }

    public DateTime Timestamp
    {
      get { return _header.Timestamp; }
      set { _header.Timestamp = value; }
    }

    public Guid SeriesDescriptionId
    {
      get { return _header.SeriesDescriptionId; }
      set { _header.SeriesDescriptionId = value; }
    }

    public SamplingRate SamplingRate
    {
      get { return _header.SamplingRate; }
      set { _header.SamplingRate = value; }
    }

    public int Columns
    {
      get { return _header.Columns; }
    }

    public int Rows
    {
      get { return _header.Rows; }
    }

    public double this[int row, int column]
    {
      get { return Matrix[row, column]; }
      set { Matrix[row, column] = value; }
    }

    public void ReplaceCol(double[] newData, int col)
    {
      Matrix.ReplaceCol(newData, col);
    }

    protected override int DataSize
    {
      get
      {
        return _header.GetDataSize();
      }
    }

    /// <summary>
    /// Refreshes the header from the matrix, covering a Matrix replaced through its public setter.
    /// </summary>
    protected override void _UpdateHeader()
    {
      _header.Rows = Matrix.Rows;
      _header.Columns = Matrix.Columns;
    }

    protected override byte[] Data
    {
      get
      {
        // Copies DataSize bytes, that is Rows * Columns * 8, from the matrix storage into a new
        // byte array.
        var data = new byte[DataSize];
        Buffer.BlockCopy(Matrix.Data, 0, data, 0, DataSize);
        return data;
      }
      set
      {
        // Rebuilds the matrix from bytes using the header's Rows and Columns, so the header must
        // already hold the dimensions before Data is assigned. For example, a 2 by 3 header reads
        // the first 48 bytes into 6 doubles.
        var newData = new double[_header.Rows * _header.Columns];
        Buffer.BlockCopy(value, 0, newData, 0, _header.Rows * _header.Columns * sizeof (double));
        Matrix.Wrap(newData, _header.Rows, _header.Columns);
      }
    }

  }

}
