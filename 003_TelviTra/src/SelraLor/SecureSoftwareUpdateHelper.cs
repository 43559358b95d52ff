/*
 * Builds and reads an encrypted software-update container. It holds a header with signature, file
 * type and file count, then one fixed-size entry per file, then the file payloads, each padded to
 * 16 bytes and encrypted with StratusCryptoHelper. To write one, call SetParameters for type and
 * signature, call AddFile once per file to read it into memory with its MD5 hash, then call
 * CreateOutputFile to lay out the header, entries and payloads with computed offsets.
 * LoadAndParseFile decrypts the same pieces in the same order, checks signature bytes, numbering,
 * offsets, sizes and hashes, and appends the recovered files to the same item list. LastError
 * holds the message of the latest failure.
 */
using SelraLor.Packets;
using log4net;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

namespace SelraLor
{
    /// <summary>
    /// In-memory form of one packaged file: FileDataSize is the real length, while
    /// FileDataIncludingPadding holds the data rounded up to a multiple of 16 with zero bytes.
    /// </summary>
    public class SSU_FileItem
    {
        public byte Unused1;
        public string SourceFile;
        public string DestinationFilePath;
        public ushort Unused2;
        public long FileDataSize;
        public byte[] FileDataIncludingPadding = null;
        public byte[] MD5_hash = null;

        public override string ToString()
        {
            var s = "src: " + SourceFile + "\n" + "dest: " + DestinationFilePath + "\n" + $"file size: {FileDataSize}\n";

            if (FileDataIncludingPadding != null)
                s += $"file size incl. padding: {FileDataIncludingPadding.Length}\n";

            if (MD5_hash != null)
                s += "MD5: " + GetMD5asString(MD5_hash) + "\n";

            return s;
        }

        /// <summary>
        /// Returns lowercase hex, two characters per byte, so bytes 0x0A and 0xFF give "0aff"; null
        /// gives an empty string.
        /// </summary>
        public static string GetMD5asString(byte[] md5_hash)
        {
            if (md5_hash == null)
                return "";

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < md5_hash.Length; i++)
            {
                sb.Append(md5_hash[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }
    public class SecureSoftwareUpdateHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SecureSoftwareUpdateHelper));

        protected StratusCryptoHelper _StratusCryptoHelper;

        protected SelraLor.Packets.FileType _fileType;
        public SelraLor.Packets.FileType FileType { get { return _fileType; } }

        protected byte[] _signature;

        /// <summary>
        /// Nothing in this class removes entries, so items from AddFile and LoadAndParseFile
        /// accumulate in order. That order sets the 1-based file numbers and the payload order in
        /// the output.
        /// </summary>
        protected List<SSU_FileItem> _fileItems = new List<SSU_FileItem>();

        /// <summary>
        /// Cleared at the start of SetParameters, AddFile and CreateOutputFile and set on each
        /// failure path; LoadAndParseFile only sets it when it fails.
        /// </summary>
        public string LastError = "";

        /// <summary>
        /// The IV and key go straight to StratusCryptoHelper, which uses them for every Encrypt and
        /// Decrypt this helper performs.
        /// </summary>
        public SecureSoftwareUpdateHelper(byte[] crypto_iv, byte[] crypto_key)
        {
            _StratusCryptoHelper = new StratusCryptoHelper(crypto_iv, crypto_key);
        }

        /// <summary>
        /// Only stores the values for a later CreateOutputFile; it does no checks and returns true.
        /// </summary>
        public bool SetParameters(SelraLor.Packets.FileType filetype, byte[] signature)
        {
            _fileType = filetype;
            _signature = signature;
            LastError = "";
            return true;
        }

        public bool AddFile(string source_file, string destination_file_path)
        {
            try
            {
                LastError = "";

                // The entry's filename field is 256 bytes and ASCII gives one byte per character,
                // so capping at 255 leaves at least one zero byte for the reader to find the end
                // of the name.
                if (destination_file_path.Length > 255)
                {
                    LastError = $"AddFile - destination file path length too long - maximum is 255. '{destination_file_path}'";
                    _logger.Error(LastError);
                    return false;
                }

                long dataSizeUnPadded = 0;
                long dataSizePadded = 0;

                if (!File.Exists(source_file))
                {
                    LastError = $"AddFile - '{source_file}' file not found.";
                    _logger.Error(LastError);
                    return false;
                }

                var fi = new FileInfo(source_file);
                dataSizeUnPadded = fi.Length;

                // 16 byte align
                long dataSizePadding = (dataSizeUnPadded & 0x0F) == 0 ? 0 : 16 - (dataSizeUnPadded & 0b1111);
                // Example: a 100-byte file gives 100 & 15 = 4, padding 12 and a padded size of
                // 112; a 32-byte file needs no padding, and a 0-byte file gives an empty array.
                dataSizePadded = dataSizeUnPadded + dataSizePadding;

                var ssu_item = new SSU_FileItem()
                {
                    Unused1 = 0,
                    SourceFile = source_file,
                    DestinationFilePath = destination_file_path,
                    Unused2 = 0,
                    FileDataSize = dataSizeUnPadded,
                    FileDataIncludingPadding = new byte[dataSizePadded],
                };

                // The new array is already zero-filled, so only the real bytes are read and the
                // tail stays as padding; an empty file skips the read.
                if (dataSizeUnPadded > 0)
                {
                    using (var fs = File.OpenRead(source_file))
                    {
                        int _actualread = fs.Read(ssu_item.FileDataIncludingPadding, 0, (int)dataSizeUnPadded);
                        // A read that returns fewer bytes than requested is treated as failure,
                        // not retried.
                        if (_actualread != dataSizeUnPadded)
                        {
                            LastError = $"AddFile - read failed. read {_actualread} of {dataSizeUnPadded}";
                            _logger.Error(LastError);
                            return false;
                        }
                    }
                }

                var md5 = MD5.Create();
                // The hash covers the padded bytes, which is exactly what LoadAndParseFile
                // recomputes after decrypting a payload.
                ssu_item.MD5_hash = md5.ComputeHash(ssu_item.FileDataIncludingPadding);

                _logger.Debug("AddFile - " + ssu_item.ToString());

                _fileItems.Add(ssu_item);

                return true;
            }
            catch (Exception ex)
            {
                LastError = "AddFile failed. Error: " + ex.Message;
                _logger.Error(LastError);
            }
            
            return false;
        }

        public bool CreateOutputFile(string output_file_pathname)
        {
            try
            {
                LastError = "";

                // A container with no entries is rejected.
                if (_fileItems.Count == 0)
                {
                    LastError = "CreateOutputFile - no file items.";
                    _logger.Error(LastError);
                    return false;
                }

                // num_files is stored as a byte, so the item count is cast to byte here.
                SecureSoftwareUpdateHeader s_header = new SecureSoftwareUpdateHeader()
                {
                    signature = _signature,
                    file_type = (byte)_fileType,
                    num_files = (byte)_fileItems.Count 
                };

                _logger.Debug($"CreateOutputFile - filename: {output_file_pathname} - header: " + s_header.ToString());

                // An existing output is deleted first because File.OpenWrite opens without
                // truncating, which would leave any longer old tail after the new data.
                if (File.Exists(output_file_pathname))
                {
                    _logger.Debug($"CreateOutputFile - filename: {output_file_pathname} - already exists. Will delete it");

                    File.Delete(output_file_pathname);
                }

                byte[] buffer_header = StratusPacketHelper.Serialize<SecureSoftwareUpdateHeader>(s_header);

                int ssu_header_bytesize = Marshal.SizeOf<SecureSoftwareUpdateHeader>();
                uint ssu_file_item_bytesize = (uint)Marshal.SizeOf<SecureSoftwareUpdateFileItem>();

                byte file_number = 1;   // 1-based
                // The first payload starts right after the header and all entries, so with two
                // items it is header size + 2 × entry size. Each entry then advances it by its
                // padded payload size.
                uint payload_offset = (uint)ssu_header_bytesize + (uint)((long)_fileItems.Count * (long)ssu_file_item_bytesize);

                using (Stream ms = File.OpenWrite(output_file_pathname))
                {
                    // The header, each entry and each payload are encrypted as separate calls, and
                    // LoadAndParseFile decrypts them in the same pieces. Zero padding rounds each
                    // encrypted piece up to a multiple of 16, while the reader reads exactly the
                    // struct sizes. Both struct sizes therefore need to stay multiples of 16 for
                    // writer and reader to agree.
                    byte[] buffer_header_enc = _StratusCryptoHelper.Encrypt(buffer_header);
                    ms.Write(buffer_header_enc, 0, buffer_header_enc.Length);
                    _logger.Debug($"Write header to file. Length: {buffer_header_enc.Length}");

                    foreach (var fi in _fileItems)
                    {
                        SecureSoftwareUpdateFileItem ssu_item = new SecureSoftwareUpdateFileItem()
                        {
                            file_number = file_number++,
                            unused1 = 0,
                            filename = new byte[256],
                            unused2 = 0,
                            file_size = (uint)fi.FileDataSize,
                            payload_size = (uint)fi.FileDataIncludingPadding.Length,
                            file_offset = payload_offset,
                            md5_hash = new byte[16]
                        };

                        byte[] filenameBytes = Encoding.ASCII.GetBytes(fi.DestinationFilePath);
                        // Copies the name into the zeroed 256-byte field, and the remaining zeros
                        // mark where the name ends.
                        Buffer.BlockCopy(filenameBytes, 0, ssu_item.filename, 0, filenameBytes.Length);
                        Buffer.BlockCopy(fi.MD5_hash, 0, ssu_item.md5_hash, 0, 16);

                        byte[] bufferFileKItemHeader = StratusPacketHelper.Serialize<SecureSoftwareUpdateFileItem>(ssu_item);
                        byte[] bufferFileKItemHeader_enc = _StratusCryptoHelper.Encrypt(bufferFileKItemHeader);

                        ms.Write(bufferFileKItemHeader_enc, 0, bufferFileKItemHeader_enc.Length);
                        _logger.Debug($"Write file item header to file. Length: {bufferFileKItemHeader_enc.Length}");

                        // Advances by the padded size; that data is already a multiple of 16, so
                        // it is also the length of the encrypted payload written below.
                        payload_offset += ssu_item.payload_size;
                    }

                    // Payloads are written in the same list order as the entries, so each one
                    // lands at the offset its entry recorded.
                    foreach (var _fi in _fileItems)
                    {
                        byte[] buffer_enc = _StratusCryptoHelper.Encrypt(_fi.FileDataIncludingPadding);
                        ms.Write(buffer_enc, 0, buffer_enc.Length);
                        _logger.Debug($"Write file data to file. Length: {buffer_enc.Length}");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LastError = "CreateOutputFile failed. Error: " + ex.Message;
                _logger.Error(LastError);
            }
            
            return false;
        }


        /// <summary>
        /// Checks run from cheap to costly: length shape, decrypted header, each entry, total size,
        /// and only then payloads and hashes. Any failure returns false with LastError set. Items
        /// appended before a later payload or hash failure stay in _fileItems.
        /// </summary>
        public bool LoadAndParseFile(string pathname, byte[] signature)
        {
            try
            {
                // The passed signature replaces the stored one even if loading then fails.
                _signature = signature;

                if (!File.Exists(pathname))
                {
                    LastError = $"LoadAndParseFile - '{pathname}' file not found.";
                    _logger.Error(LastError);
                    return false;
                }

                var finfo = new FileInfo(pathname);
                long fileSize = finfo.Length;

                // Every piece of the container is a whole number of 16-byte blocks, so any other
                // length is rejected before reading.
                if ((fileSize & 15) != 0)
                {
                    LastError = $"LoadAndParseFile - '{pathname}' file length is not 16 byte aligned.";
                    _logger.Error(LastError);
                    return false;
                }

                if (fileSize < 1024)
                {
                    LastError = $"LoadAndParseFile - '{pathname}' file length ({fileSize}) is too short to be a SSU file.";
                    _logger.Error(LastError);
                    return false;
                }

                int ssu_header_bytesize = Marshal.SizeOf<SecureSoftwareUpdateHeader>();
                uint ssu_file_item_bytesize = (uint)Marshal.SizeOf<SecureSoftwareUpdateFileItem>();

                using (Stream fs = File.OpenRead(pathname))
                {
                    // First read the SVU header
                    byte[] bufferSsuHeader_enc = new byte[ssu_header_bytesize];
                    if (fs.Read(bufferSsuHeader_enc, 0, ssu_header_bytesize) != ssu_header_bytesize)
                    {
                        LastError = $"LoadAndParseFile - '{pathname}' read header failed.";
                        _logger.Error(LastError);
                        return false;
                    }

                    var bufferSsuHeader = _StratusCryptoHelper.Decrypt(bufferSsuHeader_enc);
                    SecureSoftwareUpdateHeader ssuHeader = Serialization.Deserialize<SecureSoftwareUpdateHeader>(bufferSsuHeader);

                    // A plain byte-by-byte equality between the decrypted header's signature field
                    // and the supplied array.
                    if (!ssuHeader.signature.SequenceEqual(_signature))
                    {
                        LastError = $"LoadAndParseFile - '{pathname}' signature verify failed.";
                        _logger.Error(LastError);
                        return false;
                    }

                    // Header plus num_files entries: this is both the least possible size and the
                    // offset of the first payload, matching payload_offset in CreateOutputFile.
                    // Example: 3 files need header size + 3 × entry size bytes before any data.
                    long ssuMinimumFileSize = (uint)ssu_header_bytesize + ((long)ssuHeader.num_files * ssu_file_item_bytesize);
                    if (ssuMinimumFileSize > fileSize)
                    {
                        LastError = $"LoadAndParseFile - '{pathname}' file size ({fileSize}) " + $"is too small to contain {ssuHeader.num_files} file item headers.";
                        _logger.Error(LastError);
                        return false;
                    }

                    // The file type is taken from the header before the entries are validated, so
                    // it changes even if a later check fails.
                    _fileType = (FileType)ssuHeader.file_type;

                    // parse SSU file item headers 
                    uint expected_item_payload_sizes = 0;
                    var ssu_items = new List<SecureSoftwareUpdateFileItem>();

                    for (int i = 0; i < ssuHeader.num_files; i++)
                    {
                        byte[] bufferSsuItem_enc = new byte[ssu_file_item_bytesize];
                        if (fs.Read(bufferSsuItem_enc, 0, (int)ssu_file_item_bytesize) != ssu_file_item_bytesize)
                        {
                            LastError = $"LoadAndParseFile - '{pathname}' read file item header failed.";
                            _logger.Error(LastError);
                            return false;
                        }

                        var bufferSsuItem = _StratusCryptoHelper.Decrypt(bufferSsuItem_enc);
                        var ssuItem = Serialization.Deserialize<SecureSoftwareUpdateFileItem>(bufferSsuItem);

                        if (ssuItem.file_number != (i+1))
                        {
                            LastError = $"LoadAndParseFile - '{pathname}' file number invalid." + $" item {i} - number is: {ssuItem.file_number} but should be {(i+1)}.";
                            _logger.Error(LastError);
                            return false;
                        }

                        // Each offset must equal the first payload position plus all earlier
                        // payload sizes, so the second entry after a 112-byte payload must point
                        // 112 bytes past the first.
                        uint expected_item_payload_offset = (uint)ssuMinimumFileSize + expected_item_payload_sizes;
                        if (expected_item_payload_offset != ssuItem.file_offset)
                        {
                            LastError = $"LoadAndParseFile - '{pathname}' file offset invalid." + $" item {i} - offset is: {ssuItem.file_offset} but should be {expected_item_payload_offset}.";
                            _logger.Error(LastError);
                            return false;
                        }

                        // file_size is the unpadded length and may not exceed the stored padded
                        // payload.
                        if (ssuItem.file_size > ssuItem.payload_size)
                        {
                            LastError = $"LoadAndParseFile - '{pathname}' file size invalid." + $" item {i} - size is: {ssuItem.file_size} " 
                                + $"but should less or equal to {ssuItem.payload_size}.";
                            _logger.Error(LastError);
                            return false;
                        }

                        expected_item_payload_sizes += ssuItem.payload_size;

                        ssu_items.Add(ssuItem);
                    }

                    long expectedTotalFileSize = ssuMinimumFileSize + expected_item_payload_sizes;
                    // The file must end exactly at the last payload, so extra or missing trailing
                    // bytes fail here.
                    if (fileSize != expectedTotalFileSize)
                    {
                        LastError = $"LoadAndParseFile - '{pathname}' file size invalid." + $" expected size is {expectedTotalFileSize} - but is: {fileSize}.";
                        _logger.Error(LastError);
                        return false;
                    }

                    foreach (var ssuItem in ssu_items)
                    {
                        byte zeroTerminator = 0;
                        // The first zero byte ends the name. If there is none, IndexOf gives -1,
                        // GetString throws, and the catch block reports the failure.
                        int filenameClipIdx = Array.IndexOf(ssuItem.filename, zeroTerminator);

                        var fi = new SSU_FileItem()
                        {
                            Unused1 = ssuItem.unused1,
                            DestinationFilePath = Encoding.ASCII.GetString(ssuItem.filename, 0, filenameClipIdx),
                            Unused2 = ssuItem.unused2,
                            FileDataSize = ssuItem.file_size,
                            MD5_hash = new byte[16]
                        };

                        Buffer.BlockCopy(ssuItem.md5_hash, 0, fi.MD5_hash, 0, 16);
                  
                        // Payloads are read in entry order straight after the entries; the offset
                        // checks above have already shown they are contiguous.
                        byte[] bufferFileData_enc = new byte[ssuItem.payload_size];
                        if (fs.Read(bufferFileData_enc, 0, (int)ssuItem.payload_size) != (int)ssuItem.payload_size)
                        {
                            LastError = $"LoadAndParseFile - '{pathname}' read binary file data failed for item {fi.DestinationFilePath}.";
                            _logger.Error(LastError);
                            return false;
                        }

                        // The decrypted data keeps its padding, and FileDataSize gives how many
                        // leading bytes are real; SourceFile stays unset for loaded items.
                        fi.FileDataIncludingPadding = _StratusCryptoHelper.Decrypt(bufferFileData_enc);

                        using (var md5 = MD5.Create())
                        {
                            var md5_calculated = md5.ComputeHash(fi.FileDataIncludingPadding);

                            // The stored hash was computed over the padded plaintext, so it is
                            // compared with the decrypted padded buffer.
                            if (!md5_calculated.SequenceEqual(fi.MD5_hash))
                            {
                                LastError = $"LoadAndParseFile - '{pathname}' verify MD5 hash failed for item {fi.DestinationFilePath}.";
                                _logger.Error(LastError);
                                return false;
                            }
                        }

                        _fileItems.Add(fi);
                    }
                }
                           
                return true;
            }
            catch (Exception ex)
            {
                LastError = "LoadAndParseFile failed. Error: " + ex.Message;
                _logger.Error(LastError);
            }

            return false;
        }


        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"FileType: {_fileType}");
            sb.AppendLine($"File list:");
            
            foreach (var fi in _fileItems)
            {
                sb.AppendLine(fi.ToString());
            }

            return sb.ToString();
        }
    }
}
