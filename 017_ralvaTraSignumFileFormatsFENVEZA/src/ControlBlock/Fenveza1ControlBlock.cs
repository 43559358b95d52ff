/*
 * Reads a fixed-size control block from the stream given to the constructor. It reads a block id,
 * a 16-character device type and a block number, then a 43-slot table of addresses with
 * 16-character name/linkage fields, then an 18-character reserved field. Only slots with a
 * positive address go into Fenveza2mBlockInfos, so list positions need not match slot numbers.
 * Exceptions are logged instead of thrown.
 */
namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// fenveza ブロック　連続データフォルダ
/// [100H + FENVEZA-2000:480H|FENVEZA-1100:520H|FENVEZA-1200:480H] + FENVEZA-2000:1400～1580H|FENVEZA-1100:1000～117CH|FENVEZA-1200:1300～1400H  
/// </summary>
public class Fenveza1ControlBlock : ControlBlockBase
{
    private const int _controlBlockSize = 896;
    private const int _blocksCount = 43;
    private int _offset = 128;
    public List<BlockInfo> Fenveza2mBlockInfos = new();

    public Fenveza1ControlBlock()
    {

    }
    public Fenveza1ControlBlock(FileStream fileStream) : base(fileStream)
    {
    }

    public void ReadBlockData()
    {
        try
        {
            // The guard needs 128 + 896 = 1024 bytes; a shorter or missing stream returns with
            // every property and the list unchanged.
            if (FileStream is null || FileStream.Length < (_offset + _controlBlockSize))
            {
                return;
            }
            // Only this read passes a nonzero position, the 128-byte offset; the reads after it
            // pass 0, so keep their order as it is.
            this.BlockId = FenvezaHelper.ReadBytes<string>(FileStream, _offset, 1, CharacterType.ASCII);
            this.DeviceType = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
            this.BlockNumber = FenvezaHelper.ReadBytes<byte>(FileStream, 0, 0, CharacterType.ASCII);
            Fenveza2mBlockInfos.Clear();
            for (int i = 0; i < _blocksCount; i++)
            {
                var address = FenvezaHelper.ReadBytes<int>(FileStream, 0, 0, CharacterType.ASCII);
                var mixData = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
                // Zero or negative addresses mark empty slots. Name is the first 10 characters
                // with trailing whitespace trimmed, and LinkageInformation is the last 6.
                if (address > 0)
                {
                    Fenveza2mBlockInfos.Add(new BlockInfo
                    {
                        Address = address,
                        Name = mixData.Substring(0, 10).TrimEnd(Array.Empty<char>()),
                        LinkageInformation = mixData.Substring(10, 6),
                    });
                }
            }
            Reserved = FenvezaHelper.ReadBytes<string>(FileStream, 0, 18, CharacterType.ASCII);
        }
        catch (Exception ex)
        {
            // Only the message is logged, and entries added before the failure stay in the list.
            _logger.Error($"Error with reading Fenveza1ControlBlock. {ex.Message}");
        }
    }
    private static readonly ILog _logger = LogManager.GetLogger(typeof(Fenveza1ControlBlock));
}
