/*
 * Holds an EDF header and ten per-channel attribute lists, and builds them up for writing.
 * Initialize must run first to create the header and the empty lists. ConfigureHeader then fills
 * in header fields, and each Configure*Channel call appends one entry to every list, so the lists
 * stay aligned by position and channel order equals call order. The ChannelConfig setter watches
 * for the SaO2 hardware channel marker and raises HasNonin. ChannelCount, MaxSamplingRate,
 * GetResolution and ToStringAttributes read the stored text back, parsing numbers where needed.
 */
using System;
using ralvaTra.Signum.FileFormats.EDF.Trackit;

namespace ralvaTra.Signum.FileFormats.EDF
{

    public class EDFInfo
    {
        /// <summary>
        /// Backing field for ChannelConfig, so that the setter can inspect each newly assigned
        /// value.
        /// </summary>
        private EDFAttribute _channelConfig;

        public static bool AreEqual(EDFInfo a, EDFInfo b)
        {
            // Any null argument gives false, even when both are null; otherwise the header and all
            // ten attribute sets must each match through their own AreEqual.
            if (a == null && b == null) return false;
            if (a == null && b != null) return false;
            if (a != null && b == null) return false;

            if (
                EDFHeader.AreEqual(a.Header, b.Header, false) &&
                EDFAttribute.AreEqual(a.Label, b.Label) &&
                EDFAttribute.AreEqual(a.Transducer, b.Transducer) &&
                EDFAttribute.AreEqual(a.Dimension, b.Dimension) &&
                EDFAttribute.AreEqual(a.Phymin, b.Phymin) &&
                EDFAttribute.AreEqual(a.Phymax, b.Phymax) &&
                EDFAttribute.AreEqual(a.Digmin, b.Digmin) &&
                EDFAttribute.AreEqual(a.Digmax, b.Digmax) &&
                EDFAttribute.AreEqual(a.Prefilter, b.Prefilter) &&
                EDFAttribute.AreEqual(a.SamplingRate, b.SamplingRate) &&
                EDFAttribute.AreEqual(a.ChannelConfig, b.ChannelConfig)
            )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Replaces the header and every attribute with fresh empty instances, discarding prior
        /// content; call it before ConfigureHeader or any Configure*Channel method, since those
        /// dereference these properties without null checks.
        /// </summary>
        public void Initialize(bool hasNonin = false)
        {
            Header = new EDFHeader();
            Label = new EDFAttribute();
            Transducer = new EDFAttribute();
            Dimension = new EDFAttribute();
            Phymin = new EDFAttribute();
            Phymax = new EDFAttribute();
            Digmin = new EDFAttribute();
            Digmax = new EDFAttribute();
            Prefilter = new EDFAttribute();
            SamplingRate = new EDFAttribute();
            ChannelConfig = new EDFAttribute();
            // Assigned after ChannelConfig, so the argument decides HasNonin here, whatever the
            // setter did for the new empty config.
            HasNonin = hasNonin;
        }

        public EDFHeader Header { get; set; }

        public EDFAttribute Label { get; set; }

        public EDFAttribute Transducer { get; set; }

        public EDFAttribute Dimension { get; set; }

        public EDFAttribute Phymin { get; set; }

        public EDFAttribute Phymax { get; set; }

        public EDFAttribute Digmin { get; set; }

        public EDFAttribute Digmax { get; set; }

        public EDFAttribute Prefilter { get; set; }

        public EDFAttribute SamplingRate { get; set; }

        public EDFAttribute ChannelConfig
        {
            get
            {
                return _channelConfig;
            }
            set
            {
                _channelConfig = value;
                // Only assigning the whole property runs this check; entries appended later
                // through AddContent, as ConfigureSaO2Channel does, leave HasNonin unchanged. The
                // flag is only raised here, never cleared.
                if (_channelConfig != null && _channelConfig.HasValue("H/W CHAN=60")) HasNonin = true;
            }
        }

        /// <summary>
        /// Physical units per digital step. With the FENVEZA defaults, 20000 / 65535 ≈ 0.305.
        /// Int32.Parse throws if any of the four entries is not an integer.
        /// </summary>
        public double GetResolution(int channel)
        {
            // Uses the four range entries of one channel, subtracted as integers before the
            // division. With ConfigureChannel defaults: (5000 - -5000) / (32767 - -32768) = 10000
            // / 65535 ≈ 0.153; the SaO2 channel gives exactly 1.0.
            return (double)(Int32.Parse(Phymax.GetContent(channel)) - Int32.Parse(Phymin.GetContent(channel))) /
                    (double)(Int32.Parse(Digmax.GetContent(channel)) - Int32.Parse(Digmin.GetContent(channel)));
        }

        public void ConfigureHeader(int channels, string patient,string id, string version = "0", string reserved = "")
        {
            Header.Version = version;
            Header.Patient = patient;
            Header.Id = id;
            // EDF header length is 256 fixed bytes plus 256 per signal, so 4 channels give "1280".
            Header.HeaderSize = (256 + ((256) * channels)).ToString();
            Header.Reserved = reserved;
            // The data record count starts at "0" and the record duration is fixed at "1".
            Header.DataRecords = "0";
            Header.Duration = "1";
            Header.SignalCount = channels.ToString();
        }

        /// <summary>
        /// Configures header from a given Patient ID and Exam ID
        /// </summary>
        /// <param name="patient">Patient ID</param>
        /// <param name="exam">Exam ID</param>
        public void ConfigureHeader(string patient, string exam)
        {
            // Sets only patient and exam; version, sizes, counts and reserved fields keep whatever
            // they already held.
            Header.Patient = patient;
            Header.Id = exam;
        }


        public int ChannelCount
        {
            get
            {
                // No header yields 0, while a SignalCount that is null or not an integer yields
                // -1, so callers can tell the two cases apart.
                if (Header == null)
                    return 0;

                int val = 0;
                if (Header != null)
                {
                    string str = Header.SignalCount;
                    // The whole field is parsed, so "128" reads as 128.
                    if (!int.TryParse(str, out val))
                        return -1;
                }
                return val;
            }

        }

        public int MaxSamplingRate
        {
            get
            {
                // Starts at -1, which is returned unchanged when SamplingRate is null or holds no
                // channels. Example: entries "256", "512", "128" give 512.
                int maxRate = -1;
                if (SamplingRate != null)
                {
                    int count = SamplingRate.GetChannelCount();
                    for (int i = 0; i < count; i++)
                    {
                        int nextRate;
                        // The first non-integer entry stops the scan with -1, discarding any
                        // maximum found so far.
                        if (!int.TryParse(SamplingRate.GetContent(i), out nextRate))
                            return -1;
                        maxRate = Math.Max(maxRate, nextRate);
                    }
                }
                return maxRate;
            }
        }

        public bool HasNonin
        {
            get;
            set;


        }

        public void ConfigureChannel(int index, string active, string reference, int samplingRate, bool bipolar,
            string transducer = "AgAgCl", string dimension = "uV", int phymin = -5000, int phymax = 5000,
            int digmin = -32768, int digmax = 32767,
            string filter = "HP:0Hz LP:0Hz N:0Hz")
        {
            // One entry goes to each of the ten lists, in the same order in every Configure
            // method, so position i is the same channel across all lists; index affects only the
            // hardware channel text.
            Label.AddContent(active + "-" + reference);
            Transducer.AddContent(transducer);
            Dimension.AddContent(dimension);
            Phymin.AddContent(phymin.ToString());
            Phymax.AddContent(phymax.ToString());
            Digmin.AddContent(digmin.ToString());
            Digmax.AddContent(digmax.ToString());
            Prefilter.AddContent(filter);
            SamplingRate.AddContent(samplingRate.ToString());
            bool isReferential = !bipolar;
            string topOffset = "H/W CHAN=" + (index).ToString();
            // Only indices 8 through 23 get a suffix. Index 10 referential gives "H/W CHAN=10PR"
            // and bipolar gives "H/W CHAN=10PB", while index 3 gives plain "H/W CHAN=3".
            if (8 <= index && index <= 23)
            {
                string endOffset = (isReferential) ? "PR" : "PB";
                topOffset += endOffset;
            }
            ChannelConfig.AddContent(topOffset);
        }



        /// <summary>
        /// configures an fenveza channel, defaults to a 10k range
        /// </summary>
        /// <param name="index">tells us the position of the channel correspondent to the edf</param>
        /// <param name="active">name of active channel</param>
        /// <param name="reference">name of reference channel</param>
        /// <param name="samplingRate">channels sampling rate</param>
        /// <param name="phymin">physical minimum</param>
        /// <param name="phymax">physical maximum</param>
        /// <param name="digmin">digital minimum</param>
        /// <param name="digmax">digital maximum</param>
        /// <param name="filter">filter settings</param>
        public void ConfigureFENVEZAChannel(int index, string active, string reference, int samplingRate,
            string transducer = "AgAgCl", string dimension = "uV", int phymin = -10000, int phymax = 10000,
            int digmin = -32768, int digmax = 32767,
            string filter = "HP:0.1Hz LP:70Hz")
        {
            Label.AddContent(active + "-" + reference);
            Transducer.AddContent(transducer);
            Dimension.AddContent(dimension);
            Phymin.AddContent(phymin.ToString());
            Phymax.AddContent(phymax.ToString());
            Digmin.AddContent(digmin.ToString());
            Digmax.AddContent(digmax.ToString());
            Prefilter.AddContent(filter);
            SamplingRate.AddContent(samplingRate.ToString());

            // The index is shifted by 24, so index 0 becomes "H/W CHAN=24"; no reference-type
            // suffix is added.
            const int FENVEZA_CHANNEL_OFFSET = 24;
            string s = "H/W CHAN=" + (FENVEZA_CHANNEL_OFFSET + index).ToString();
            ChannelConfig.AddContent(s);
        }

        /// <summary>
        /// configures aux channels, defaults to a 10k range
        /// </summary>
        /// <param name="index">tells us the position of the channel correspondent to the edf</param>
        /// <param name="active">name of active channel</param>
        /// <param name="reference">name of reference channel</param>
        /// <param name="samplingRate">channels sampling rate</param>
        /// <param name="phymin">physical minimum</param>
        /// <param name="phymax">physical maximum</param>
        /// <param name="digmin">digital minimum</param>
        /// <param name="digmax">digital maximum</param>
        /// <param name="filter">filter settings</param>
        public void ConfigureAUXChannel(int index, string active, string reference, int samplingRate,
            string transducer = "Unknown", string dimension = "uV", int phymin = -10000, int phymax = 10000,
            int digmin = -32768, int digmax = 32767,
            string filter = "HP:0.1Hz LP:70Hz")
        {
            Label.AddContent(active + "-" + reference);
            Transducer.AddContent(transducer);
            Dimension.AddContent(dimension);
            Phymin.AddContent(phymin.ToString());
            Phymax.AddContent(phymax.ToString());
            Digmin.AddContent(digmin.ToString());
            Digmax.AddContent(digmax.ToString());
            Prefilter.AddContent(filter);
            SamplingRate.AddContent(samplingRate.ToString());

            // The index is shifted by 4, so index 2 becomes "H/W CHAN=6", with no suffix.
            const int AUX_CHANNEL_OFFSET = 4;
            string s = "H/W CHAN=" + (AUX_CHANNEL_OFFSET + index).ToString();
            ChannelConfig.AddContent(s);
        }



        /// <summary>
        /// configures a poly channel, default values suitable for uV signals
        /// </summary>
        /// <param name="index">tells us the position of the channel correspondent to the edf</param>
        /// <param name="active">name of active channel</param>
        /// <param name="reference">name of reference channel</param>
        /// <param name="samplingRate">channels sampling rate</param>
        /// <param name="bipolar">true = bipolar; false = referential</param>
        /// <param name="isDC">true if this is a DC poly (or false if it is an AC poly</param>
        /// <param name="phymin">physical minimum</param>
        /// <param name="phymax">physical maximum</param>
        /// <param name="digmin">digital minimum</param>
        /// <param name="digmax">digital maximum</param>
        /// <param name="filter">filter settings</param>
        public void ConfigurePolyChannel(int index, string active, string reference, int samplingRate, bool bipolar,
            bool isDC,
            string transducer = "Unknown", string dimension = "uV", int phymin = -10000, int phymax = 10000,
            int digmin = -32768, int digmax = 32767,
            string filter = "HP:0.1Hz LP:70Hz")
        {
            Label.AddContent(active + "-" + reference);
            Transducer.AddContent(transducer);
            Dimension.AddContent(dimension);
            Phymin.AddContent(phymin.ToString());
            Phymax.AddContent(phymax.ToString());
            Digmin.AddContent(digmin.ToString());
            Digmax.AddContent(digmax.ToString());
            Prefilter.AddContent(filter);
            SamplingRate.AddContent(samplingRate.ToString());
            string referenceType = bipolar ? "PB" : "PR";

            // AC polys start at 8 and DC polys at 16, and the suffix is always added. A DC bipolar
            // channel at index 3 gives "H/W CHAN=19PB".
            int polyOffset = (isDC) ? 16 : 8;
            string s = "H/W CHAN=" + (polyOffset + index).ToString() + referenceType;
            ChannelConfig.AddContent(s);
        }

        public void ConfigureSaO2Channel(int samplingRate)
        {
            Label.AddContent("SaO2-Gnd");
            Transducer.AddContent("Nonin");
            Dimension.AddContent("%");
            // The physical and digital ranges are identical, so GetResolution returns 1.0 for this
            // channel.
            Phymin.AddContent("-32768");
            Phymax.AddContent("32767");
            Digmin.AddContent("-32768");
            Digmax.AddContent("32767");
            Prefilter.AddContent("HP:0.1Hz LP:70Hz");
            SamplingRate.AddContent(samplingRate.ToString());
            // This fixed text is the same marker the ChannelConfig setter tests to raise HasNonin.
            string s = "H/W CHAN=60";
            ChannelConfig.AddContent(s);

        }


        public string ToStringAttributes()
        {
            string ret = string.Empty;
            // The channel count comes from Label alone; the other lists are read at the same
            // positions, which relies on every Configure method having appended to all of them.
            int channels = Label.GetChannelCount();

            string sep = "   --   ";
            for (int i = 0; i < channels; i++)
            {
                string channelAttributes = Label.GetContent(i) + sep +
                        Transducer.GetContent(i) + sep +
                        Dimension.GetContent(i) + sep +
                        Phymin.GetContent(i) + sep +
                        Phymax.GetContent(i) + sep +
                        Digmin.GetContent(i) + sep +
                        Digmax.GetContent(i) + sep +
                        Prefilter.GetContent(i) + sep +
                        SamplingRate.GetContent(i) + sep +
                        ChannelConfig.GetContent(i);
                // Produces one line per channel, with fields joined by the separator and ended by
                // a newline.
                ret += channelAttributes + "\n";
            }
            return ret;
        }
    }
}
