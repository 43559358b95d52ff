/*
 * Replays a recorded file as if it were live input. The constructor picks a reader class from the
 * file extension and opens the file. Each call to GenerateFENVEZADataFromFile turns the wall-clock
 * time since the replay started into the next block of samples at the caller's sampling rate. The
 * stopwatch, the count of samples already emitted and the segment index are state shared between
 * that method and ResetRecordFromFile, which restarts the replay when the recording's length is
 * used up or no segment covers the current time. Dispose closes the reader and restarts the clock.
 */
using System;
using System.Linq;
using System.Diagnostics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    class DateFromFileGenerator : IDisposable
    {
        private static ILog     _logger = LogManager.GetLogger(typeof(DateFromFileGenerator));

        /// <summary>
        /// Wall-clock time of the current replay pass; it stays null until the first generate call,
        /// and that null is what triggers the first reset.
        /// </summary>
        private Stopwatch	    _elapsedFileTime;
		/// <summary>
		/// Samples already emitted in this pass, counted at the caller's sampling rate; the next
		/// block starts here.
		/// </summary>
		private long			_lastFileSample;
        private int             _lastFileSegment;
        /// <summary>
        /// Recorded length of the file up to the exam end, held as a TimeSpan despite its name;
        /// once the stopwatch reaches it the replay starts over.
        /// </summary>
        private TimeSpan		_totalFileTimeSeconds;
        


        private IDataAccess2    _dataAccessFromFile;

        public DateFromFileGenerator(string datefile)
        {
        	var extension = System.IO.Path.GetExtension(datefile);
        	// The extension selects the assembly and class name of the reader, which is then
        	// loaded and created by reflection and opened under a fresh Guid.
        	var dataaccess = FileFormats.GetAssemblyAndClassNameByExtension(extension);
                
            var type = Toolbox.Utils.AssemblyLoader.GetTypeByAssemblyAndName(dataaccess.Item1,dataaccess.Item2);
        	_dataAccessFromFile = Activator.CreateInstance(type) as IDataAccess2;
        	_dataAccessFromFile.Open(Guid.NewGuid(),datefile,true);
        	if (_dataAccessFromFile.Segments.Count == 0)
        	{
                throw new Exception("No Segments in file to generate data from");
        	}
        }


        internal virtual IPacket GenerateFENVEZADataFromFile(AmplifierSetup amplifiersetup)
        {
            Segments segments = _dataAccessFromFile.Segments;
            TimeSpan timesinceGenerationStart = _elapsedFileTime == null ? TimeSpan.Zero : _elapsedFileTime.Elapsed;
            // The first call, and every call after the whole recording has been played, restarts
            // the pass, so the output loops over the file.
            if (_elapsedFileTime == null || timesinceGenerationStart >= _totalFileTimeSeconds)
			{
				ResetRecordFromFile(segments);
				timesinceGenerationStart = _elapsedFileTime.Elapsed;
			}

			// Example: at 256 Hz with 512 samples emitted, lastsec is 2.0, so the block starts two
			// recorded seconds in; if the stopwatch shows 2.5 s, postDateTime lies half a second
			// later.
			double lastsec = _lastFileSample / (double)amplifiersetup.CommonSamplingRate;
			DateTime lastDateTime = segments.RecordedSeconds2DateTime(Tools.FromSeconds(lastsec));

			DateTime postDateTime = segments.RecordedSeconds2DateTime(timesinceGenerationStart);
			AmplifierSetup amplifiersetupOfRecord = _dataAccessFromFile.GetAsRecordedAmplifierSetupCollection().GetAmplifierSetup(postDateTime);
			// Only the file's rate at the current position is checked; a mismatch yields an
			// IssuePacket instead of data.
			if (amplifiersetup.CommonSamplingRate != amplifiersetupOfRecord.CommonSamplingRate)
			{
			    _logger.Error(new Exception("Sampling Rate does not match the sampling rate that is in the generation file = " + ((int)amplifiersetupOfRecord.CommonSamplingRate)));
		        return new IssuePacket(new Exception("Sampling Rate does not match the sampling rate that is in the generation file = " + ((int)amplifiersetupOfRecord.CommonSamplingRate)));
			}
			int segmentIndex = 0;
			bool found = false;


			segments.GetLastSegment(postDateTime, out segmentIndex, out found );
			// No segment covers the current time, so the replay restarts and this call yields
			// nothing.
			if (!found)
			{
				ResetRecordFromFile(segments);
				return null;
			}
			// On crossing into another segment, the block is cut at the end of the segment holding
			// the last emitted sample, so one packet does not run past that segment's end.
			if (segmentIndex != _lastFileSegment)
			{
			    segments.GetLastSegment(lastDateTime, out segmentIndex, out found);        //The current spot when the generation was started
                postDateTime = segments[segmentIndex].EndTime;
                _lastFileSegment = segmentIndex + 1;
			}

			TimeSpan increment = postDateTime - lastDateTime;
			// Truncated toward zero; 0.5 s at 256 Hz gives 128 samples, while a call made too soon
			// after the last one gives 0 and returns null without advancing.
			int incrementSamples = (int)(increment.TotalSeconds * amplifiersetup.CommonSamplingRate);
			if (incrementSamples == 0)
			{
				return null;
			}

			StoragePacket packet = _GenerateDataPacketFromFile(segments, amplifiersetup, amplifiersetupOfRecord, segmentIndex, increment, incrementSamples);
			// Advanced only after a packet is built, so the next call continues where this block
			// ended.
			_lastFileSample += incrementSamples;

			return packet;

        }
        
        void ResetRecordFromFile(Segments segments)
		{
		    _elapsedFileTime = Stopwatch.StartNew();
            _totalFileTimeSeconds = (segments == null)?_totalFileTimeSeconds : segments.DateTime2RecordedSeconds(segments.ExamEndTime);
		    _lastFileSample = 0;
            _lastFileSegment = 0;
		}

	    private StoragePacket _GenerateDataPacketFromFile(Segments segments, AmplifierSetup amplifierSetup,  AmplifierSetup ampsetupfromFile, int currentsegmentIndex, TimeSpan duration, int samplestoRead)
	    {

	        // Integer division gives the whole second holding the next sample; for example, sample
	        // 600 at 256 Hz is in second 2, which starts at sample 512, so the read starts at that
	        // second and copying begins 88 samples in.
	        long currentsec = _lastFileSample / (int) amplifierSetup.CommonSamplingRate;

	        long lastsampleInSecond = currentsec * (int) amplifierSetup.CommonSamplingRate;
	        int relativestartsample = (int) (_lastFileSample - lastsampleInSecond);
	        DateTime datetimeStart = segments.RecordedSeconds2DateTime(Toolbox.Utils.Tools.FromSeconds(currentsec));
	        TimeSpan timeLeftInSegment = segments[currentsegmentIndex].EndTime.Subtract(datetimeStart);

	        // Reads at most to the segment end, otherwise the duration rounded up plus one second,
	        // which covers the offset inside the starting second.
	        double timetoRead = Math.Min(timeLeftInSegment.TotalSeconds, Math.Ceiling(duration.TotalSeconds + 1));

	        IPacket packetRead;
	        _dataAccessFromFile.Read(datetimeStart, timetoRead, null, out packetRead);
	        StoragePacket packet = packetRead as StoragePacket;
	        StoragePacket newpacket = new StoragePacket();


	        ChannelDescriptions descriptionstoAdd = amplifierSetup.OnChannels;

	        
	        ChannelDescriptions descriptionsOfRecord = ampsetupfromFile.OnChannels;
	        // Output channels follow the caller's on-channels in order and are matched to the
	        // recording by label name; a channel not found there, or any channel when the rates
	        // differ, gets a series allocated to the requested length but not filled from the
	        // file.
	        for (int i = 0; i < descriptionstoAdd.Count; i++)
	        {
	            var read = descriptionsOfRecord.FirstOrDefault(x => x.LabelName == descriptionstoAdd[i].LabelName);
	            double currentResolution = descriptionstoAdd[i].Resolution;
	            StorageSerieShort newserie = new StorageSerieShort(descriptionstoAdd[i].LabelName, (short)i,
	                new SamplingRate((double)amplifierSetup.CommonSamplingRate), 0, currentResolution,
	                SeriesDescriptions.FENVEZA);
	            if (read == null ||  amplifierSetup.CommonSamplingRate != ampsetupfromFile.CommonSamplingRate)
	            {
		            newserie.Alloc(samplestoRead);
		            newpacket.Add(newserie);
		            continue;
	            }
	            // The packet read is indexed by position in the file's full channel list, not its
	            // on-channel list.
	            var indexInFile = ampsetupfromFile.Channels.IndexOf(read);
	            newserie = new StorageSerieShort(descriptionstoAdd[i].LabelName, (short)i,
	                packet[indexInFile].SamplingRate, 0, currentResolution,
	                SeriesDescriptions.FENVEZA);
	            var samples = packet[indexInFile].GetSamples(relativestartsample, samplestoRead);
	            newserie.Set(samples, 0, samples.Length);
	            newserie.Duration = duration;
	            newpacket.Add(newserie);
	        }
	        return newpacket;
	    }

	    

        public void Dispose()
        {
		    if (_dataAccessFromFile != null)
		    {
			    _dataAccessFromFile.Dispose();
			    _dataAccessFromFile = null;
		    }
            // Called with null segments, so the recorded length is kept while the stopwatch and
            // counters restart.
            ResetRecordFromFile();
        }

        internal void ResetRecordFromFile()
        {
            ResetRecordFromFile(null);
        }
    }
}
