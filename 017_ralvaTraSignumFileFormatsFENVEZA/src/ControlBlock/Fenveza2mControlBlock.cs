/*
 * Reads an extended directory of up to 255 entries, each an address plus a 16-character
 * name/linkage field. For every entry with a nonzero address it builds a FenvezaDataBlock on the
 * same stream. All entries are collected first, and then each data block's ReadBlockData runs in
 * table order. BlockInfoHeader must be set before ReadBlockData is called, since the block id is
 * read at its Address.
 */
namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using ralvaTra.Signum.FileFormats.FENVEZA.DataBlock;
using System;
using System.Collections.Generic;
using System.IO;
/// <summary>
/// FENVEZA-2000,FENVEZA-1100,FENVEZA-1200
/// [0006H + FENVEZA-2000:900H|FENVEZA-1100:480H|FENVEZA-1200:480H] + 1 ～1300H
/// </summary>
public class Fenveza2mControlBlock : ControlBlockBase
{
    private const int _controlBlockSize = 5118;
    private const int _blocksCount = 255;
    private int _offset = 1024;
    public List<FenvezaDataBlock> FenvezaDataBlocks = new();

    public Fenveza2mControlBlock()
    {

    }
    public Fenveza2mControlBlock(FileStream fileStream) : base(fileStream)
    {
    }

    /// <summary>
    /// 拡張データフォルダ/番号ブロックデータ
    /// </summary>
    public BlockInfo BlockInfoHeader { get; set; }

    /// <summary>
    /// This method has no try/catch, unlike the other control blocks. A null BlockInfoHeader, a
    /// name field shorter than 16 characters or an exception inside a data block reaches the
    /// caller.
    /// </summary>
    public void ReadBlockData()
    {
        // The guard checks 1024 + 5118 = 6142 bytes, whatever BlockInfoHeader.Address holds.
        if (FileStream is null || FileStream.Length < (_offset + _controlBlockSize))
        {
            return;
        }
        this.BlockId = FenvezaHelper.ReadBytes<string>(FileStream, BlockInfoHeader.Address, 1, CharacterType.ASCII);
        this.DeviceType = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
        this.BlockNumber = FenvezaHelper.ReadBytes<byte>(FileStream, 0, 0, CharacterType.ASCII);
        FenvezaDataBlocks.Clear();
        for (int i = 0; i < _blocksCount; i++)
        {
            var address = FenvezaHelper.ReadBytes<uint>(FileStream, 0, 0, CharacterType.ASCII);
            var mixData = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
            if (address > 0)
            {
                var blockData = new BlockInfo
                {
                    Address = address,
                    Name = mixData.Substring(0, 10).TrimEnd(Array.Empty<char>()),
                    LinkageInformation = mixData.Substring(10, 6),
                };
                var fenvezaDataBlock = new FenvezaDataBlock(FileStream)
                {
                    BlockInfoHeader = blockData,
                };
                FenvezaDataBlocks.Add(fenvezaDataBlock);
            }
        }
        foreach (var block in FenvezaDataBlocks)
        {
            block.ReadBlockData();
        }
    }

}
