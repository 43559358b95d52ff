/*
 * Reads the log register block: block id, device type and block number from offset 128, then a
 * table of log-folder entries whose length depends on the device type. FENVEZA-2110 devices get 43
 * entries. Every other device gets 21 entries, followed by a second 21-entry table of sub event
 * log folders that is merged into the main entries by slot index. Zero-address slots are skipped,
 * and exceptions are logged instead of thrown.
 */
namespace ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// log register block
/// </summary>
public class LogControlBlock : ControlBlockBase
{
    private const int _controlBlockSize = 896;
    /// <summary>
    /// Both table sizes share the same 896-byte block size, so the length guard does not vary by
    /// device type.
    /// </summary>
    private const int _blocksCountFenveza2110 = 43;
    private const int _blocksCountFenveza1100 = 21;
    private int _offset = 128;
    /// <summary>
    /// 書込管理ブロック + ログデータフォルダ
    /// </summary>
    public List<BlockInfo> LogBlockInfos { get; set; } = new();

    public LogControlBlock()
    {

    }
    public LogControlBlock(FileStream fileStream) : base(fileStream)
    {
    }
    public void ReadBlockData()
    {
        try
        {
            // This needs at least 128 + 896 = 1024 bytes; a shorter stream leaves LogBlockInfos as
            // it was.
            if (FileStream is null || FileStream.Length < (_offset + _controlBlockSize))
            {
                return;
            }
            this.BlockId = FenvezaHelper.ReadBytes<string>(FileStream, _offset, 1, CharacterType.ASCII);
            this.DeviceType = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
            this.BlockNumber = FenvezaHelper.ReadBytes<byte>(FileStream, 0, 0, CharacterType.ASCII);
            // FENVEZA-2110 devices have 43 log slots; every other device type falls back to the
            // 21-slot layout.
            var blocksCount = DeviceType.StartsWith("FENVEZA-2110", System.StringComparison.InvariantCultureIgnoreCase) ? _blocksCountFenveza2110 : _blocksCountFenveza1100;
            LogBlockInfos.Clear();
            for (int i = 0; i < blocksCount; i++)
            {
                var address = FenvezaHelper.ReadBytes<uint>(FileStream, 0, 0, CharacterType.ASCII);
                var mixData = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
                if (address > 0)
                {
                    LogBlockInfos.Add(new BlockInfo
                    {
                        Index = i,
                        Address = address,
                        Name = mixData.Substring(0, 10).TrimEnd(Array.Empty<char>()),
                        LinkageInformation = mixData.Substring(10, 6),
                    });
                }
            }
            if (blocksCount == _blocksCountFenveza1100)
            {
                //1100 sub event logデータフォルダ:
                var subEventLogAddress = FenvezaHelper.ReadBytes<uint>(FileStream, 0, 0, CharacterType.ASCII);
                var subEventLogName = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
                for (int i = 0; i < _blocksCountFenveza1100; i++)
                {
                    var address = FenvezaHelper.ReadBytes<uint>(FileStream, 0, 0, CharacterType.ASCII);
                    var mixData = FenvezaHelper.ReadBytes<string>(FileStream, 0, 16, CharacterType.ASCII);
                    if (address > 0)
                    {
                        // For example, if sub-table slot 5 has an address but main slot 5 was
                        // zero, no entry has Index 5 and that sub event data is dropped.
                        var logBlock = LogBlockInfos.FirstOrDefault(x => x.Index == i);
                        if (logBlock != null)
                        {
                            logBlock.SubEventLogBlock.Address = address;
                            logBlock.SubEventLogBlock.Name = mixData.Substring(0, 10).TrimEnd(Array.Empty<char>());
                            logBlock.SubEventLogBlock.LinkageInformation = mixData.Substring(10, 6);
                        }
                    }
                }
            }

        }
        catch (Exception ex)
        {
            // Entries and sub event data set before the exception stay in LogBlockInfos.
            _logger.Error($"Error with reading LogControlBlock. {ex.Message}");
        }
    }
    private static readonly ILog _logger = LogManager.GetLogger(typeof(LogControlBlock));
}
