/*
 * Parses, holds and writes the per-signal part of an EDF or BDF header, which stores one field for
 * every signal before moving to the next field. The parsing constructor reads each field block
 * through _GetStringArrayFromBuffer and its int and double variants. It then sums the data record
 * size, derives resolution and offset, and splits each label into type, trace, active name and
 * reference in _ParseLabels. The value constructor takes the arrays as given and runs only
 * _ParseLabels. _ParseLabels can append '*' to labels in _labels, so Serialize writes the adjusted
 * labels.
 */
using ralvaTra.Signum.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// This header contains the information related to the signals that are contained in the data records.
    /// </summary>
    public class EdfHeaderRecord
    {
        /// <summary>
        /// Must be encoded in ASCII and left justified, padded with trailing spaces.
        /// For example: "FENVEZA Fpz-Cz", "FENVEZA Pz-Oz", "ResP NasalPress", "SaO2", "EDF Annotations"
        /// </summary>
        public const int EdfHeaderLabelSize = 16;

        /// <summary>
        /// Must be encoded in ASCII and left justified, padded with trailing spaces.
        /// For example: "AgAgCl electrode", "nasal probe", "temperature sensor", "pulse oximeter"
        /// </summary>
        public const int EdfHeaderTransducerTypeSize = 80;

        /// <summary>
        /// Must be encoded in ASCII and left justified, padded with trailing spaces.
        /// For example: "uV", "a.u.", "°C", "%"
        /// </summary>
        public const int EdfHeaderPhysicalDimensionSize = 8;

        /// <summary>
        /// For example "-500"
        /// </summary>
        public const int EdfHeaderPhysicalMinumumSize = 8;

        /// <summary>
        /// For example "500"
        /// </summary>
        public const int EdfHeaderPhysicalMaximumSize = 8;

        /// <summary>
        /// For example "-2048"
        /// </summary>
        public const int EdfHeaderDigitalMinumumSize = 8;

        /// <summary>
        /// For example "2047"
        /// </summary>
        public const int EdfHeaderDigitalMaximumSize = 8;

        /// <summary>
        /// Must be encoded in ASCII and left justified, padded with trailing spaces.
        /// For example: "HP: DC, LP: 0.53", "None", "AC:10Hz,LP:1.6kHz"
        /// </summary>
        public const int EdfHeaderPreFilteringSize = 80;

        /// <summary>
        /// This gives, together with DURATIONDATARECORD, the sample frequency. For example "53"
        /// </summary>
        public const int EdfHeaderSamplesInEachDataRecordSize = 8;
        /// <summary>
        /// Per signal the field sizes add up to 16+80+8+8+8+8+8+80+8+32 = 256 bytes. That makes the
        /// record 256 bytes per signal, the size Serialize allocates.
        /// </summary>
        public const int EdfHeaderReservedSize = 32;

        /// <summary>
        /// Sets how many entries every per-signal array holds and how many rows each field block
        /// has.
        /// </summary>
        private int _numberOfSignalsInDataRecord;

        private string[] _labels;
        /// <summary>
        /// _activeLabelName, _referenceLabelName, _traceName and _labelTypes are derived from
        /// _labels by _ParseLabels, one entry per label. Reference entries stay null for labels
        /// without a dash.
        /// </summary>
        private string[] _activeLabelName;
        private string[] _referenceLabelName;
        private string[] _traceName;
        private string[] _labelTypes;
        private string[] _transducers;
        private string[] _physicalDimensions;
        private double[] _physicalMinimum;
        private double[] _physicalMaximum;

        private Int32[] _digitalMinimum;
        private Int32[] _digitalMaximum;
        private string[] _preFiltering;

        private Int32[] _numberOfSamplesInEachDataRecord;
        private string[] _reserved;
        private double[] _resolution;
        private double[] _offset;
        /// <summary>
        /// Bytes per sample, as passed in by EdfHeader; used only for the data record byte count.
        /// </summary>
        private int _dataSampleSize;
        private bool _valid;
        private DefaultSettingsHelper _defaultSettings;
        /// <summary>
        /// Sum over all signals of samples times sample size. Only _Parse sets it.
        /// </summary>
        private long _numberofBytesInDataRecord;

        /// <summary>
        /// Construct from an EDF header.
        /// </summary>
        /// <param name="numberOfSignalsInDataRecord">The number of signals in the header</param>
        /// <param name="headerRecordBuffer">The buffer with additional generic header information</param>
        public EdfHeaderRecord(int numberOfSignalsInDataRecord, byte[] headerRecordBuffer, IConfigCache config, int dataSampleSize)
        {
            // The signal count must be set before _Parse, which sizes every block from it. Any
            // failure inside _Parse is caught there and only makes IsValid false.
            this._numberOfSignalsInDataRecord = numberOfSignalsInDataRecord;
            this._defaultSettings = new DefaultSettingsHelper(config);
            this._dataSampleSize = dataSampleSize;
            this._valid = this._Parse(headerRecordBuffer);
        }

        public EdfHeaderRecord(int numberOfSignalsInDataRecord, string[] labels, string[] transducers, string[] physicalDimensions,
            double[] physicalMinimum, double[] physicalMaximum,
            Int32[] digitalMinimum, Int32[] digitalMaximum, string[] preFiltering, Int32[] numberOfSamplesInEachDataRecord,
            string[] reserved, double[] resolution, double[] offset, IConfigCache config)
        {
            // The settings helper is created first because _ParseLabels looks up default label
            // types through it.
            _defaultSettings = new DefaultSettingsHelper(config);
            this._numberOfSignalsInDataRecord = numberOfSignalsInDataRecord;
            this._labels = labels;
            // _ParseLabels works on the caller's labels array and may rewrite its entries in place
            // when it appends '*' to duplicate names. _valid and the data record byte count are
            // not set by this constructor, so IsValid is false and NumberOfBytesInDataRecord is 0.
            this._ParseLabels();
            this._transducers = transducers;
            this._physicalDimensions = physicalDimensions;
            this._physicalMinimum = physicalMinimum;
            this._physicalMaximum = physicalMaximum;
            this._digitalMinimum = digitalMinimum;
            this._digitalMaximum = digitalMaximum;
            this._preFiltering = preFiltering;
            this._numberOfSamplesInEachDataRecord = numberOfSamplesInEachDataRecord;
            this._reserved = reserved;
            // Resolution and offset are taken as given, not derived from the physical and digital
            // ranges.
            this._resolution = resolution;
            this._offset = offset;
        }

        #region Properties
        public string[] LabelTypes
        {
            get
            {
                return this._labelTypes;
            }
        }

        public string[] TraceName
        {
            get
            {
                return this._traceName;
            }
        }

        public string[] ActiveLabelName
        {
            get
            {
                return this._activeLabelName;
            }
        }

        public string[] ReferenceLabelName
        {
            get
            {
                return this._referenceLabelName;
            }
        }

        /// <summary>
        /// Ascii : n * {EdfHeaderLabelSize} : labels (e.g. FENVEZA Fpz-Cz or Body temp) (mind item 2)
        /// </summary>
        public string[] LabelNames
        {
            get
            {
                return this._labels;
            }
        }

        /// <summary>
        /// ascii : n * 80 : transducer type (e.g. AgAgCl electrode)
        /// </summary>
        public string[] Transducers
        {
            get
            {
                return this._transducers;
            }
        }

        /// <summary>
        /// ascii : n * 8 : physical dimension (e.g. uV or degreeC)
        /// </summary>
        public string[] PhysicalDimensions
        {
            get
            {
                return this._physicalDimensions;
            }
        }

        /// <summary>
        /// ascii : n * {EdfHeaderSamplesInEachDataRecordSize} : samples in each data record
        /// </summary>
        public Int32[] NumberOfSamplesInEachDataRecord
        {
            get
            {
                return this._numberOfSamplesInEachDataRecord;
            }
        }

        /// <summary>
        /// Virtual; by default it returns the same array as NumberOfSamplesInEachDataRecord.
        /// </summary>
        public virtual Int32[] NumberOfSamplesInDataRecord
        {
            get
            {
                return this._numberOfSamplesInEachDataRecord;
            }
        }

        public double[] Resolution
        {
            get
            {
                return this._resolution;
            }
            set
            {
                this._resolution = value;
            }
        }

        public double[] Offset
        {
            get
            {
                return this._offset;
            }
            set
            {
                this._offset = value;
            }
        }

        public long NumberOfBytesInDataRecord
        {
            get
            {
                return this._numberofBytesInDataRecord;
            }
        }

        public bool IsValid
        {
            get
            {
                return this._valid;
            }
        }
        #endregion Properties

        private bool _Parse(byte[] headerRecordBuffer)
        {
            try
            {
                List<byte> list = headerRecordBuffer.ToList<byte>();

                int startIndexInBuffer = 0;
                // Blocks are field-major. With 2 signals, labels fill bytes 0-31, transducers
                // 32-191 and physical dimensions 192-207, and so on up to the reserved block at
                // 448-511. A buffer shorter than a block makes GetRange throw, and the parse
                // returns false.
                int sizeInStringOfLabelTotal = this._numberOfSignalsInDataRecord * EdfHeaderLabelSize;
                byte[] buffer = list.GetRange(startIndexInBuffer, sizeInStringOfLabelTotal).ToArray();
                this._labels = this._GetStringArrayFromBuffer(EdfHeaderLabelSize, this._numberOfSignalsInDataRecord, buffer);
                // Runs before the other blocks are read and may already append '*' to entries of
                // _labels.
                this._ParseLabels();
                startIndexInBuffer += sizeInStringOfLabelTotal;

                int sizeInStringOfTransducerTotal = this._numberOfSignalsInDataRecord * EdfHeaderTransducerTypeSize;
                buffer = list.GetRange(startIndexInBuffer, sizeInStringOfTransducerTotal).ToArray();
                this._transducers = this._GetStringArrayFromBuffer(EdfHeaderTransducerTypeSize, this._numberOfSignalsInDataRecord, buffer);
                startIndexInBuffer += sizeInStringOfTransducerTotal;

                int sizeInStringOfPhysicalDimensionTotal = this._numberOfSignalsInDataRecord * EdfHeaderPhysicalDimensionSize;
                buffer = list.GetRange(startIndexInBuffer, sizeInStringOfPhysicalDimensionTotal).ToArray();
                this._physicalDimensions = this._GetStringArrayFromBuffer(EdfHeaderPhysicalDimensionSize, this._numberOfSignalsInDataRecord, buffer);
                startIndexInBuffer += sizeInStringOfPhysicalDimensionTotal;

                int sizeInStringOfPhysicalMinimumTotal = this._numberOfSignalsInDataRecord * EdfHeaderPhysicalMinumumSize;
                buffer = list.GetRange(startIndexInBuffer, sizeInStringOfPhysicalMinimumTotal).ToArray();
                this._physicalMinimum = this._GetDoubleArrayFromBuffer(EdfHeaderPhysicalMinumumSize, this._numberOfSignalsInDataRecord, buffer);
                startIndexInBuffer += sizeInStringOfPhysicalMinimumTotal;


                int sizeInStringOfPhysicalMaximumTotal = this._numberOfSignalsInDataRecord * EdfHeaderPhysicalMaximumSize;
                buffer = list.GetRange(startIndexInBuffer, sizeInStringOfPhysicalMaximumTotal).ToArray();
                this._physicalMaximum = this._GetDoubleArrayFromBuffer(EdfHeaderPhysicalMaximumSize, this._numberOfSignalsInDataRecord, buffer);
                startIndexInBuffer += sizeInStringOfPhysicalMaximumTotal;

                int sizeInStringOfDigitalMinimumTotal = this._numberOfSignalsInDataRecord * EdfHeaderDigitalMinumumSize;
                buffer = list.GetRange(startIndexInBuffer, sizeInStringOfDigitalMinimumTotal).ToArray();
                this._digitalMinimum = this._GetIntArrayFromBuffer(EdfHeaderDigitalMinumumSize, this._numberOfSignalsInDataRecord, buffer);
                startIndexInBuffer += sizeInStringOfDigitalMinimumTotal;

                int sizeInStringOfDigitalMaximumTotal = this._numberOfSignalsInDataRecord * EdfHeaderDigitalMaximumSize;
                buffer = list.GetRange(startIndexInBuffer, sizeInStringOfDigitalMaximumTotal).ToArray();
                this._digitalMaximum = this._GetIntArrayFromBuffer(EdfHeaderDigitalMaximumSize, this._numberOfSignalsInDataRecord, buffer);
                startIndexInBuffer += sizeInStringOfDigitalMaximumTotal;

                int sizeInStringOfPreFilteringTotal = this._numberOfSignalsInDataRecord * EdfHeaderPreFilteringSize;
                buffer = list.GetRange(startIndexInBuffer, sizeInStringOfPreFilteringTotal).ToArray();
                this._preFiltering = this._GetStringArrayFromBuffer(EdfHeaderPreFilteringSize, this._numberOfSignalsInDataRecord, buffer);
                startIndexInBuffer += sizeInStringOfPreFilteringTotal;

                int sizeInStringOfNumberOfSamplesInDataRecordTotal = this._numberOfSignalsInDataRecord * EdfHeaderSamplesInEachDataRecordSize;
                buffer = list.GetRange(startIndexInBuffer, sizeInStringOfNumberOfSamplesInDataRecordTotal).ToArray();
                this._numberOfSamplesInEachDataRecord = this._GetIntArrayFromBuffer(EdfHeaderSamplesInEachDataRecordSize, this._numberOfSignalsInDataRecord, buffer);
                // Counts bytes per data record from the sample counts just read. Samples of 256
                // and 128 with 2-byte EDF samples give (256 + 128) * 2 = 768.
                _numberofBytesInDataRecord = 0;
                for (int i = 0; i < _numberOfSignalsInDataRecord; i++)
                {
                    _numberofBytesInDataRecord += _numberOfSamplesInEachDataRecord[i] * _dataSampleSize;
                }
                startIndexInBuffer += sizeInStringOfNumberOfSamplesInDataRecordTotal;

                // The reserved block is skipped, not read, so _reserved stays null on this path.
                int sizeInStringOfReservedTotal = this._numberOfSignalsInDataRecord * EdfHeaderReservedSize;
                startIndexInBuffer += sizeInStringOfReservedTotal;

                // Needs the physical and digital ranges, so it runs after all blocks are read. An
                // exception here also ends in false.
                this._CalcResolutionAndOffset();
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Works in two passes over the labels. The first pass derives type, trace, active name and
        /// reference for each label and makes active names unique. The second pass rewrites signals
        /// to a shared reference when most referenced signals use the same one.
        /// </summary>
        private void _ParseLabels()
        {
            _labelTypes = new string[_labels.Length];
            _activeLabelName = new string[_labels.Length];
            _referenceLabelName = new string[_labels.Length];
            _traceName = new string[_labels.Length];


            var spaceSeparator = new char[1] { ' ' };
            var dashTrimChars = new char[1] { '-' };
            var dashSeparator = new char[1] { '-' };

            for (int i = 0; i < _labels.Count(); i++)
            {
                spaceSeparator[0] = ' ';

                // A limit of two keeps later spaces in the trace name. For example, "FENVEZA Fp1 - A2"
                // gives type "FENVEZA" and trace "Fp1 - A2".
                var rawSplit = _labels[i].Split(spaceSeparator,2);

                // Dashes at both ends of the type and the trace are trimmed. A label without a
                // space is all trace and gets no type in this step.
                for (int j = 0; j < rawSplit.Length; j++)
                {
                    rawSplit[j] = rawSplit[j].Trim(dashTrimChars);
                }
                if (rawSplit.Length > 1)
                {
                    _labelTypes[i] = rawSplit[0];
                    _traceName[i] = rawSplit[1];
                }
                else
                {
                    _traceName[i] = rawSplit[0];
                }

                // The first dash separates sensor and reference. "Fp1 - A2" splits into "Fp1 " and
                // " A2", giving trace "Fp1-A2" and reference "A2". Without a dash the reference
                // stays null.
                var split = _traceName[i].Split(dashSeparator, 2);
                string sensor = String.Empty;

                if (split.Length == 1)
                {
                    sensor = split[0].Trim();
                }
                else if (split.Length == 2)
                {
                    sensor = split[0].Trim() + "-" + split[1].Trim();
                    _referenceLabelName[i] = split[1].Trim();
                }
                _traceName[i] = sensor;

                // When the label carries no type, the type comes from the configured label
                // defaults keyed by sensor name, and otherwise falls back to "FENVEZA".
                if (_labelTypes[i]==null || _labelTypes[i] == string.Empty)
                {
                    // The lookup key is the untrimmed text before the first dash of the trace.
                    if (_defaultSettings.TryGetLabel(split[0], out Label label))
                    {
                        _labelTypes[i] = label.SeriesDescriptionId.StringFromSeriesDescription();
                    }
                    else
                    {
                        _labelTypes[i] = "FENVEZA";
                    }

                }

                // A "-Ref" or "-Gnd" suffix, matched without regard to case, is cut from the
                // active name together with anything after it. So "C3-Ref" becomes "C3", while the
                // trace keeps "C3-Ref".
                int index = sensor.IndexOf(string.Format("-{0}", "Ref"), StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                    sensor = sensor.Remove(index);

                int index2 = sensor.IndexOf(string.Format("-{0}", "Gnd"), StringComparison.OrdinalIgnoreCase);
                if (index2 >= 0)
                    sensor = sensor.Remove(index2);


                // Active names must be unique. A name already used by an earlier signal gets '*'
                // appended until it is free, and the same replacement goes into the trace and the
                // raw label, so a second "C3" becomes "C3*". Only earlier entries take part in the
                // comparison, because later ones are still null.
                var originalSensor = sensor;
                var existingEntryForThisSensor = _activeLabelName.FirstOrDefault(x => x == sensor);
                while (existingEntryForThisSensor != null)
                {
                    sensor = sensor + "*";
                    existingEntryForThisSensor = _activeLabelName.FirstOrDefault(x => x == sensor);
                    _traceName[i] = _traceName[i].Replace(originalSensor, sensor);
                    _labels[i] = _labels[i].Replace(originalSensor, sensor);
                }
                _activeLabelName[i] = sensor;

            }

            // Counts how often each reference occurs and keeps the most frequent one; on a tie,
            // the first to reach the top count wins. nonReferenceSignals counts the signals that
            // have any reference.
            Dictionary<string, int> labelCount = new Dictionary<string, int>();
            string currentReferenceString = null;
            Int32 currentReferenceStringCount = 0;
            Int32 nonReferenceSignals = 0;


            foreach (var reference in _referenceLabelName)
            {
                if (reference != null)
                {
                    if (labelCount.ContainsKey(reference))
                    {
                        labelCount[reference]++;
                    }
                    else
                    {
                        labelCount.Add(reference, 1);
                    }
                    if (labelCount[reference] > currentReferenceStringCount)
                    {
                        currentReferenceString = reference;
                        currentReferenceStringCount = labelCount[reference];
                    }
                    nonReferenceSignals += 1;
                }
            }

            Int32 refCount;
            Int32 gndCount;

            labelCount.TryGetValue("Ref", out refCount);
            labelCount.TryGetValue("Gnd", out gndCount);

            // Signals referenced exactly to "Ref" or "Gnd" are left out of the ratio's
            // denominator. When none remain, the method ends with the first pass's result.
            var valueCount = nonReferenceSignals - refCount - gndCount;
            double referenceRatio = 0;
            if (valueCount != 0)
            {

                referenceRatio = ((double)labelCount[currentReferenceString]) / valueCount;
            }
            else
            {
                return;
            }


            // Rewrites happen only with more than one referenced signal, a top reference other
            // than Ref or Gnd, and a share above 0.8. For "Fp1-A2", "C3-A2", "O1-A2" and "C4-A2"
            // plus "EKG", A2 has 4 of 4, so "Fp1-A2" becomes trace "Fp1-Ref", active name "Fp1"
            // and reference "Ref".
            if
            (
                nonReferenceSignals > 1 &&
                String.Equals(currentReferenceString, "Ref", StringComparison.OrdinalIgnoreCase) == false &&
                currentReferenceString != "Gnd" &&
                referenceRatio > .8
            )
            {
                for (int i = 0; i < _labels.Count(); i++)
                {
                    // Signals with any other reference, or none, keep the names from the first
                    // pass.
                    if (_referenceLabelName[i] == currentReferenceString)
                    {
                        var split = _traceName[i].Split(dashSeparator, 2);
                        // A trace without a dash is left unchanged. Otherwise its reference part
                        // becomes "Ref".
                        if (split.Length == 2)
                        {
                            _traceName[i] = split[0].Trim() + "-Ref";
                        }


                        string sensor = _activeLabelName[i];
                        // Cuts the common reference from the active name, so "C3-A2" becomes "C3".
                        // The result is then made unique against all other active names, as in the
                        // first pass.
                        int index = sensor.IndexOf(string.Format("-{0}", currentReferenceString), StringComparison.OrdinalIgnoreCase);
                        if (index >= 0)
                            sensor = sensor.Remove(index);


                        var originalSensor = sensor;
                        var existingEntryForThisSensor = _activeLabelName.FirstOrDefault(x => x == sensor);
                        while (existingEntryForThisSensor != null)
                        {
                            sensor = sensor + "*";
                            existingEntryForThisSensor = _activeLabelName.FirstOrDefault(x => x == sensor);
                            _traceName[i] = _traceName[i].Replace(originalSensor, sensor);
                            _labels[i] = _labels[i].Replace(originalSensor, sensor);
                        }
                        _activeLabelName[i] = sensor;

                        _referenceLabelName[i] = "Ref";

                    }
                }
            }

        }

        /// <summary>
        /// Maps digital values to physical values linearly. For digital -2048..2047 and physical
        /// -500..500, resolution is 1000/4095, about 0.2442, and offset is 500 - 2047*0.2442, about
        /// 0.122. Then digital*resolution+offset gives 500 at 2047 and -500 at -2048. An empty or
        /// inverted digital range gives resolution 1 and offset 0.
        /// </summary>
        private void _CalcResolutionAndOffset()
        {
            this._resolution = new double[this._numberOfSignalsInDataRecord];
            this._offset = new double[this._numberOfSignalsInDataRecord];

            for (int i = 0; i < this._numberOfSignalsInDataRecord; i++)
            {
                double denominator = (this._digitalMaximum[i] - this._digitalMinimum[i]);
                if (denominator <= 0)
                {
                    this._resolution[i] = 1.0;
                    this._offset[i] = 0;
                }
                else
                {
                    double numerator = this._physicalMaximum[i] - this._physicalMinimum[i];
                    this._resolution[i] = numerator / denominator;
                    this._offset[i] = this._physicalMaximum[i] - this._digitalMaximum[i] * this._resolution[i];
                }
            }
        }
        private Int32[] _GetIntArrayFromBuffer(Int32 rowSize, Int32 length, byte[] buffer)
        {
            try
            {
                string[] tmp = this._GetStringArrayFromBuffer(rowSize, length, buffer);
                Int32[] tmpArray = new Int32[tmp.Length];
                for (int i = 0; i < tmp.Length; i++)
                {
                    CultureInfo customCulture = new CultureInfo("en-US");
                    // Parsed as a double with en-US rules and truncated toward zero, so "2047"
                    // gives 2047 and "12.7" gives 12. An empty or non-numeric field throws, and
                    // _Parse turns that into a false result.
                    tmpArray[i] = (int)Double.Parse(tmp[i], customCulture);
                }
                return tmpArray;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private double[] _GetDoubleArrayFromBuffer(int rowSize, Int32 length, byte[] buffer)
        {
            try
            {
                string[] tmp = this._GetStringArrayFromBuffer(rowSize, length, buffer);
                double[] tmpArray = new double[tmp.Length];
                for (int i = 0; i < tmp.Length; i++)
                {
                    CultureInfo customCulture = new CultureInfo("en-US");
                    // Uses the same en-US parsing as the int variant, but without truncation.
                    tmpArray[i] = Double.Parse(tmp[i], customCulture);
                }
                return tmpArray;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private string[] _GetStringArrayFromBuffer(Int32 rowSize, Int32 length, byte[] buffer)
        {
            try
            {
                string[] tmpArray = new string[length];
                for (int i = 0; i < length; i++)
                {
                    // Row i is the rowSize bytes starting at i * rowSize, converted to a string
                    // and trimmed. The buffer must hold length * rowSize bytes, or GetRange
                    // throws.
                    tmpArray[i] = (buffer.ToList<byte>()
                        .GetRange(i * rowSize, rowSize)
                        .ToArray()).Convert().Trim();
                }
                return tmpArray;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public byte[] Serialize()
        {
            // Sized at 256 bytes per signal, matching the block sizes. EdfHeader.Serialize copies
            // the whole array after its fixed fields.
            var ret = new byte[_numberOfSignalsInDataRecord * EdfHeader.EdfHeaderSize];

            int currentOffset = 0;
            byte[] tmp;

            /// 16 ascii * ns : ELectrode names
            tmp = EdfHelper.Convert(_labels, EdfHeaderLabelSize);
            // Blocks are written field-major in the order _Parse reads them, each copying as many
            // bytes as the conversion returned. The labels include any '*' suffixes added by
            // _ParseLabels.
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
            currentOffset += tmp.Length;

            /// 80 ascii * ns : Transducer names
            tmp = EdfHelper.Convert(_transducers, EdfHeaderTransducerTypeSize);
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
            currentOffset += tmp.Length;

            /// 8 ascii * ns : Units as V or uV
            tmp = EdfHelper.Convert(_physicalDimensions, EdfHeaderPhysicalDimensionSize);
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
            currentOffset += tmp.Length;

            /// 8 ascii * ns : Physical min value as -262144 or -32767
            tmp = EdfHelper.Convert(_physicalMinimum.ToStringArray(true), EdfHeaderPhysicalMinumumSize);
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
            currentOffset += tmp.Length;

            /// 8 ascii * ns : Physical max value as 262142 or 32767
            tmp = EdfHelper.Convert(_physicalMaximum.ToStringArray(true), EdfHeaderPhysicalMaximumSize);
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
            currentOffset += tmp.Length;

            /// 8 ascii * ns : Digital min value as -262144 or -32767
            tmp = EdfHelper.Convert(_digitalMinimum.ToStringArray(), EdfHeaderDigitalMinumumSize);
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
            currentOffset += tmp.Length;

            /// 8 ascii * ns : Digital max value as 262142 or 32767
            tmp = EdfHelper.Convert(_digitalMaximum.ToStringArray(), EdfHeaderDigitalMaximumSize);
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
            currentOffset += tmp.Length;

            /// 80 ascii * ns : Pre filtering info as HP:DC or HP:0.1Hz
            tmp = EdfHelper.Convert(_preFiltering, EdfHeaderPreFilteringSize);
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
            currentOffset += tmp.Length;

            /// 8 ascii * ns : Number of samples in this recording
            tmp = EdfHelper.Convert(_numberOfSamplesInEachDataRecord.ToStringArray(), EdfHeaderSamplesInEachDataRecordSize);
            Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
            currentOffset += tmp.Length;

            /// 32 * ns : reserved
            if(_reserved != null)
            {
                // Without reserved strings, as after parsing, the last ns*32 bytes keep the zero
                // value the array was created with.
                tmp = EdfHelper.Convert(_reserved, EdfHeaderReservedSize);
                System.Buffer.BlockCopy(tmp, 0, ret, currentOffset, tmp.Length);
                currentOffset += tmp.Length;
            }

            return ret;
        }
    }
}
