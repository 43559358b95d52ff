/*
 * Reads BDF data records on top of EdfFile, where each sample is a 24-bit little-endian
 * two's-complement value. ReadBdf seeks to a record, checks the header sizes, and unpacks records
 * into per-signal int arrays laid out as BDFDataAccess._Read expects. It skips the annotation
 * signal, which GetIndexOfAnnotations finds by its label. _GetFileList and _GetSearchString
 * collect the files of the same recording by a shared name prefix. Header access and stream reads
 * happen under _headerLock.
 */
using ralvaTra.Patient.Extensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;

namespace ralvaTra.Signum.FileFormats.EDF
{
    public class BDFFile : EdfFile
    {
        public const string BdfFileExtension = ".bdf";


        /// <summary>
        /// Returns the number of records actually decoded, which drops to the whole records present
        /// when the file ends early. Example: 10 records of 1536 bytes are requested but only 4000
        /// bytes remain, giving 2 records; the partial third record is ignored.
        /// </summary>
        public override int ReadBdf(ref int[][] data, int dataRecord, int dataRecords)
        {
            try
            {
                long offset = 0;
                lock (_headerLock)
                {
                    if (Header.NumberOfBytesInDataRecord <= 0)
                    {
                        throw new InvalidDataException("Invalid data record size in bdf header: " + Header.NumberOfBytesInDataRecord);
                    }

                    offset += Header.NumberOfBytesInHeaderRecord;
                    // Example: a 2048-byte header, 1536-byte records and dataRecord 3 start the
                    // read at 2048 + 3 × 1536 = 6656.
                    offset += (long)Header.NumberOfBytesInDataRecord * dataRecord;

                    int idxOfAnnotations = GetIndexOfAnnotations();

                    // The samples of all signals must fit within one data record
                    long sampleBytesPerRecord = 0;
                    for (int i = 0; i < Header.NumberOfSignalsInDataRecord; i++)
                    {
                        if (i == idxOfAnnotations) continue;
                        if (Header.SampleCount[i] < 0)
                        {
                            throw new InvalidDataException("Invalid sample count in bdf header for signal " + i);
                        }
                        sampleBytesPerRecord += 3L * Header.SampleCount[i];
                    }
                    // Checked up front so that the per-record decoding below cannot run past a
                    // record's bytes.
                    if (sampleBytesPerRecord > Header.NumberOfBytesInDataRecord)
                    {
                        throw new InvalidDataException("Sample counts in bdf header exceed the data record size");
                    }

                    // Read buffer, limited to the data available in the file
                    long requestedBytes = Math.Max(0L, (long)Header.NumberOfBytesInDataRecord * dataRecords);
                    long availableBytes = Math.Max(0L, _stream.Length - offset);
                    // The buffer never exceeds the bytes between offset and the end of the stream,
                    // so a request past the end allocates only the available bytes.
                    byte[] buffer = new byte[Math.Min(requestedBytes, availableBytes)];
                    _stream.Position = offset;
                    int bytesRead = _stream.Read(buffer, 0, buffer.Length);
                    if (bytesRead < requestedBytes)
                    {
                        dataRecords = (int)(bytesRead / Header.NumberOfBytesInDataRecord);
                    }

                    int[] buf = new int[Header.NumberOfSignalsInDataRecord];
                    buf[0] = 0;
                    for (int j = 0; j < dataRecords; j++)
                    {
                        int offset2 = (int)(j * Header.NumberOfBytesInDataRecord);
                        byte[] buffer2 = new byte[Header.NumberOfBytesInDataRecord];
                        System.Buffer.BlockCopy(buffer, offset2, buffer2, 0, buffer2.Length);

                        // Loop through signals
                        int bufferIdx = 0;
                        for (int i = 0; i < Header.NumberOfSignalsInDataRecord; i++)
                        {
                            if (i == idxOfAnnotations)
                            {
                                // The annotation signal's bytes are stepped over so that the
                                // following signals start at the right place in the record.
                                bufferIdx += 3 * Header.SampleCount[i];
                                continue;
                            }

                            // data is indexed by packet position, as _Read fills it, so
                            // signals after the annotation signal move down by one.
                            int dataIdx = (idxOfAnnotations >= 0 && i > idxOfAnnotations) ? i - 1 : i;

                            // Loop through each 24 bit (3 byte) sample for a signal
                            for (int k = 0; k < Header.SampleCount[i]; k++)
                            {
                                // Sign-extends the 24-bit value to 32 bits by adding a 0xFF fourth
                                // byte when the top bit of the third byte is set. Examples on a
                                // little-endian host: FF FF FF gives -1, 00 00 80 gives -8388608,
                                // and 01 00 00 gives 1.
                                byte sign = (buffer2[bufferIdx + 2] & 0x80) != 0x00 ? (byte)0xff : (byte)0x00;
                                int value = System.BitConverter.ToInt32(new byte[] { buffer2[bufferIdx], buffer2[bufferIdx + 1], buffer2[bufferIdx + 2], sign }, 0);

                                // Record j's samples follow those of earlier records. Example:
                                // SampleCount 256, j = 2 and k = 5 write index 517.
                                data[dataIdx][k + j * Header.SampleCount[i]] = value;

                                bufferIdx += 3;
                            }
                        }
                    }
                    return dataRecords;
                }
            }
            catch (Exception e)
            {
                EdfFile._logger.Error(e);
                throw;
            }
        }

        public override int Read(ref short[][] data, int dataRecord, int dataRecords)
        {
            throw new NotImplementedException();

        }

        /// <summary>
        /// Collects this recording's files from the folder: the event id file, .tev, .tvx, .tvs,
        /// .bdf and video files. The .tev, .tvx and .bdf names are filtered by the name prefix, and
        /// the video and .tvs lookups receive the exam start and end. With matchVideo, only .tvs
        /// files whose base name equals a video file's base name are kept.
        /// </summary>
        protected override string[] _GetFileList(bool matchVideo)
        {
            List<string> fileList = new List<string>();
            var searchString = _GetSearchString();

            var idFiles = Directory.GetFiles(Path.GetDirectoryName(FilePath), Path.GetFileName(EventIdDictionary.GetPath(FilePath)));
            var tevFiles = Directory.GetFiles(Path.GetDirectoryName(FilePath), searchString + "*.tev");
            var tvxFiles = Directory.GetFiles(Path.GetDirectoryName(FilePath), searchString + "*.tvx");

            var bdfFiles = Directory.GetFiles(Path.GetDirectoryName(FilePath), searchString + "*.bdf");

            var aviFiles = _GetVideoFiles(Segments?.ExamStartTime, Segments?.ExamEndTime);
            var tvsFiles = _GetTvsFiles(Segments?.ExamStartTime, Segments?.ExamEndTime);

            var aviFileNames = aviFiles.Select(a => Path.GetFileNameWithoutExtension(a));
            if (matchVideo)
            {
                tvsFiles = tvsFiles.Where(t => aviFileNames.Contains(Path.GetFileNameWithoutExtension(t))).ToArray();
            }

            fileList.AddRange(idFiles);
            fileList.AddRange(tevFiles);
            fileList.AddRange(tvxFiles);
            fileList.AddRange(tvsFiles);

            fileList.AddRange(bdfFiles);
            fileList.AddRange(aviFiles);

            return fileList.ToArray();
        }

        /// <summary>
        /// Examples: ABCDE_00001 gives ABCDE, AB_1 gives AB, and ABCDEFG gives ABCDE.
        /// BDFDataAccess._Open builds its pattern the same way.
        /// </summary>
        protected override string _GetSearchString()
        {
            // Remove "_xxxxx" from file
            // Standard is having 5 digits, but the potential 0-7 should be well covered
            string filename = Path.GetFileNameWithoutExtension(FilePath);
            int index = filename.IndexOf("_");
            if (index > 0)
            {
                filename = filename.Substring(0, index);
            }
            return filename.Substring(0, Math.Min(filename.Length, 5));
        }

        /// <summary>
        /// Returns -1 when no label is exactly BDF Annotations. ReadBdf and BDFDataAccess._Read
        /// then treat every signal as data.
        /// </summary>
        internal override int GetIndexOfAnnotations()
        {
            lock (_headerLock)
            {
                return Header.FullLabelNames.ToList().IndexOf("BDF Annotations");
            }
        }
    }
}
