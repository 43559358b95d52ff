/*
 * Reads the patient information control block at offset 128: block id, 16-character device type
 * and block number, then 43 slots of an address and a 16-character field. Slots with a nonzero
 * address become BlockInfo items in PatientInfoBlocks, with a trimmed 10-character name and
 * 6-character linkage information. Unlike the Fenveza1 reader, no reserved field is read after the
 * table. Exceptions are caught and logged.
 */
namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// 患者情報ブロック
/// </summary>
public class PatientControlBlock : ControlBlockBase
{
    private const int _controlBlockSize = 896;
    private const int _blocksCount = 43;
    private int _offset = 128;
    public List<BlockInfo> PatientInfoBlocks = new();

    public PatientControlBlock()
    {

    }
    public PatientControlBlock(FileStream fileStream) : base(fileStream)
    {
    }

    public void ReadBlockData()
    {
        try
        {
            // The guard needs 128 + 896 = 1024 bytes; a shorter or missing stream returns with
            // PatientInfoBlocks unchanged.
            if (FileStream is null || FileStream.Length < (_offset + _controlBlockSize))
            {
                return;
            }
            this.BlockId = FenvezaHelper.ReadBytes<string>(FileStream, _offset, 1, CharacterType.ASCII);
            this.DeviceType = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
            this.BlockNumber = FenvezaHelper.ReadBytes<byte>(FileStream, 0, 0, CharacterType.ASCII);
            PatientInfoBlocks.Clear();
            for (int i = 0; i < _blocksCount; i++)
            {
                var address = FenvezaHelper.ReadBytes<uint>(FileStream, 0, 0, CharacterType.ASCII);
                var mixData = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
                if (address > 0)
                {
                    PatientInfoBlocks.Add(new BlockInfo
                    {
                        Address = address,
                        Name = mixData.Substring(0, 10).TrimEnd(Array.Empty<char>()),
                        LinkageInformation = mixData.Substring(10, 6),
                    });
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error($"Error with reading PatientControlBlock. {ex.Message}");
        }
    }
    private static readonly ILog _logger = LogManager.GetLogger(typeof(PatientControlBlock));
}
