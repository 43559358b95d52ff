/*
 * Drives the ffmpeg and ffprobe command-line tools to cut, probe and convert videos and to list
 * DirectShow capture devices. Each operation starts a child process and collects its text output.
 * It then either parses that output (via FFParser or Json.NET) or scans it for known error
 * phrases. The duration cache and the fast keyframe cache share one file name, _currentFileName,
 * and _ClearCache resets both together, so alternating between files re-probes each time. Full
 * per-frame keyframe data has a separate cache guarded by _keyFrameInfoLock. Tool paths are
 * relative, and the older binaries sit at fixed paths under lib.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Configuration;
using Newtonsoft.Json;
using log4net;


namespace ralvaTra.Signum.LittleHelper.Video
{
	public class VideoHelper
	{
		private static readonly ILog _logger = log4net.LogManager.GetLogger(typeof(VideoHelper));

		public VideoHelper()
		{ }

		public bool CutVideo(string inputFile, string outputFile, TimeSpan startTimeSecs, TimeSpan durationSecs)
		{
			// Runs ffmpeg.exe by plain name; CutVideo_old uses the older binary at a fixed
			// relative path instead.
			return _CutVideo(inputFile, outputFile, startTimeSecs, durationSecs, "ffmpeg.exe");
		}

		public bool CutVideo_old(string inputFile, string outputFile, TimeSpan startTimeSecs, TimeSpan durationSecs)
		{
			return _CutVideo(inputFile, outputFile, startTimeSecs, durationSecs, @"../../../lib/Video/ffmpeg_old.exe");
		}

		public bool _CutVideo(string inputFile, string outputFile, TimeSpan startTimeSecs, TimeSpan durationSecs, string ffmpeg)
		{
			var ret = true;
			// Uses total hours so spans over a day don't wrap. Example: 1 h 2 min 3.045 s gives
			// 01:02:03.045; 25 h gives 25:00:00.000.
			string hhmmss = string.Format("{0:00}:{1:00}:{2:00}.{3:000}", Math.Floor(startTimeSecs.TotalHours), startTimeSecs.Minutes, startTimeSecs.Seconds, startTimeSecs.Milliseconds);
			// Streams are copied, not re-encoded. -t receives durationSecs in TimeSpan's default
			// text form, e.g. 00:00:30 for 30 s, and -y overwrites outputFile.
			string arguments = String.Format(" -ss {0} -i \"{1}\" -t {2} -y -v warning -vcodec copy -acodec copy \"{3}\"", hhmmss, inputFile, durationSecs, outputFile);
			_logger.Info("Cutting video with args: " + arguments);

			var output = _ExecuteFFmpeg(arguments, ffmpeg);

			//Output file is empty
			string errorPattern1 = @"Output file is empty";
			//Seek point invalid
			string errorPattern2 = @"Invalid duration";

			// The combined ffmpeg output is scanned case-insensitively; either phrase leads to an
			// exception, not a false return.
			bool invalidOutputFile = System.Text.RegularExpressions.Regex.IsMatch(output, errorPattern1, RegexOptions.IgnoreCase);
			bool invalidDuration = System.Text.RegularExpressions.Regex.IsMatch(output, errorPattern2, RegexOptions.IgnoreCase);

			if (invalidOutputFile || invalidDuration)
			{
				ret = false;
				throw new Exception("VideoCut error: " + output);
			}

			return ret;
		}

		/// <summary>
		/// -1 means no duration is cached.
		/// </summary>
		private double _cachedDuration = -1;
		public double GetDurationSeconds(string videoFileName)
		{
			// Re-probes when the file changes or nothing is cached; because _ClearCache runs, this
			// also empties the keyframe cache.
			if (_currentFileName != videoFileName || _cachedDuration == -1)
			{
				_ClearCache();
				_currentFileName = videoFileName;

				string json = _ProbeVideoFileGeneral(_currentFileName);
				_cachedDuration = FFParser.ConvertStreamJsonToDuration(json);
			}

			return _cachedDuration;
		}

		/// <summary>
		/// Not cached: every call runs ffprobe again.
		/// </summary>
		public int GetFramesCount(string videoPath)
		{
			string json = _ProbeVideoFileGeneral(videoPath);
			return FFParser.ConvertStreamJsonToFramesCount(json);
		}

		private List<double> _cachedKeyframes = new List<double>();
		public List<double> GetKeyFramesFast(string file)
		{
			// An empty list counts as not cached, so a file without keyframes is probed again on
			// each call.
			if (file != _currentFileName || _cachedKeyframes.Count == 0)
			{
				_ClearCache();
				string json = _ProbeKeyFramesFast(file);
				_currentFileName = file;

				_cachedKeyframes = FFParser.ConvertPacketJsonToKeyframeTime(json);
			}

			// Returns the cached list itself, not a copy; FindKeyframeBeforeFast sorts it in
			// place.
			return _cachedKeyframes;
		}

		public Boolean FindKeyframeBeforeFast(string file, double time, out double frameTime)
		{
			var ret = false;
			frameTime = -1;
			try
			{
				var keyframeTimes = GetKeyFramesFast(file);
				keyframeTimes.Sort();
				ret = _FindKeyframeTime(keyframeTimes, time, out frameTime);
			}
			catch (Exception e)
			{
				throw new Exception("Finding a keyframe in video failed", e);
			}

			return ret;
		}

		/// <summary>
		/// Needs kfTimes sorted ascending and finds the keyframe at or before time. Example with
		/// [0, 2, 4]: time 3 gives 2 and time 4 gives 4. Time -1 gives -1 itself, since no keyframe
		/// precedes it, and time 5 gives 4 through the tail case. An empty list returns false with
		/// frameTime -1.
		/// </summary>
		private bool _FindKeyframeTime(List<double> kfTimes, double time, out double frameTime)
		{
			var ret = false;
			frameTime = -1;

			for (int keyframeIndex = 0; keyframeIndex < kfTimes.Count; ++keyframeIndex)
			{
				var kft = kfTimes[keyframeIndex];
				if (kft == time)
				{
					ret = true;
					frameTime = kft;
					break;
				}
				else if (kft > time)
				{
					//there's no previous keyframe, return the same time
					if (keyframeIndex == 0)
					{
						ret = true;
						frameTime = time;
						break;
					}
					//return the keyframe that is before the current.
					else
					{
						ret = true;
						frameTime = kfTimes[keyframeIndex - 1];//keyframeIndex is the current keyframe - we want the one before that so -1
						break;
					}
				}
			}

			//Special case when "time" is after the last keyframe => return the last keyframe
			if (!ret)
			{
				int lastItem = kfTimes.Count;
				if (kfTimes.Count > 0 && kfTimes[lastItem - 1] < time)
				{
					ret = true;
					frameTime = kfTimes[lastItem - 1];
				}
			}
			return ret;
		}

		private void _ClearCache()
		{
			_cachedDuration = -1;
			_cachedKeyframes.Clear();
		}

		private string _StripQuotes(string value)
		{
			// Removes every double quote so the name can be safely wrapped in quotes on the
			// command line.
			return value == null ? null : value.Replace("\"", string.Empty);
		}

		private string _ProbeVideoFileGeneral(string file)
		{
			// json=c=1 requests compact JSON output from ffprobe.
			string arguments = "-show_streams -v quiet -print_format json=c=1" + " \"" + _StripQuotes(file) + "\"";
			return _ProbeVideoFile(file, arguments, @"ffprobe.exe");
		}

		private string _ProbeKeyFramesFast(string file)
		{
			// Returns only the flags and DTS time of video packets; the output is piped through
			// find.exe /V, which needs the shell that _ProbeVideoFile starts.
			string arguments = String.Format("-select_streams v -v quiet -show_packets -show_entries packet=flags,dts_time -of default=noprint_wrappers=1:nokey=1 -print_format json=c=1 \"{0}\" | %WINDIR%\\system32\\find.exe /V \"\"\"_\" ", _StripQuotes(file));
			return _ProbeVideoFile(file, arguments, @"ffprobe.exe");
		}
  
		private string _ProbeVideoFile(string file, string arguments, string ffprobe)
		{
			using (Process process = new Process())
			{
				// Runs the tool through cmd /c so the pipe and %WINDIR% in the arguments are
				// handled by the shell.
				arguments = "/c \"" + ffprobe + " " + arguments + "\"";

				process.StartInfo.FileName = "cmd.exe";
				process.StartInfo.Arguments = arguments;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.RedirectStandardOutput = true;

				StringBuilder output = new StringBuilder();
				process.OutputDataReceived += (s, e) =>
				{
					try
					{
						// Each output line, including the final null, is appended; exceptions
						// inside the handler are swallowed.
						output.AppendLine(e.Data);
					}
					catch (Exception exc) { }
				};

				process.Start();

				process.BeginOutputReadLine();
				// With asynchronous reading, the parameterless WaitForExit also waits for the
				// redirected output to end, so the builder is complete afterwards.
				process.WaitForExit();

				process.Close();

				return output.ToString();
			}
		}

		/// <summary>
		/// Runs ffmpeg without a shell and returns stdout followed by stderr; ffmpeg writes its log
		/// messages to stderr, which is where callers look for error phrases. Optional handlers
		/// also receive each line, e.g. for progress.
		/// </summary>
		private string _ExecuteFFmpeg(string arguments, string ffmpeg, DataReceivedEventHandler outputDataReceived = null, DataReceivedEventHandler errorDataReceived = null)
		{
			using (Process process = new Process())
			{
				process.StartInfo.FileName = ffmpeg;
				process.StartInfo.Arguments = arguments;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.RedirectStandardError = true;

				StringBuilder output = new StringBuilder();
				process.OutputDataReceived += (s, e) =>
				{
					try
					{
						output.AppendLine(e.Data);
					}
					catch (Exception exc) { }
				};

				if (outputDataReceived != null)
				{
					process.OutputDataReceived += outputDataReceived;
				}

				StringBuilder error = new StringBuilder();
				process.ErrorDataReceived += (s, e) =>
				{
					try
					{
						error.AppendLine(e.Data);
					}
					catch (Exception exc) { }
				};

				if (errorDataReceived != null)
				{
					process.ErrorDataReceived += errorDataReceived;
				}

				process.Start();

				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				Stopwatch sw = Stopwatch.StartNew();
				process.WaitForExit();

				process.Close();
				sw.Stop();

				return (output.ToString() + error.ToString());
			}
		}

		private bool _IsH264(string file, string json)
		{
			string vcodec = FFParser.ConvertStreamJsonToCodec(json, "video");
			// Case-insensitive match on the video codec name that FFParser extracts.
			return string.Compare(vcodec, "h264", ignoreCase: true) == 0;
		}

		private bool _IsMP2L2orAAC(string file, string json)
		{
			string acodec = FFParser.ConvertStreamJsonToCodec(json, "audio");
			// True when the audio codec is mp2, mp3 or aac, ignoring case.
			return new[] { "mp2", "mp3", "aac" }.Where(x => x.Equals(acodec, StringComparison.OrdinalIgnoreCase)).Count() > 0;
		}

		public bool TransFormatToMP4(string src, string dst, DataReceivedEventHandler outputDataReceived = null, DataReceivedEventHandler errorDataReceived = null)
		{
			try
			{
				string ffmpeg = @"ffmpeg.exe";

				string json = _ProbeVideoFileGeneral(src);
				// Streams already in an accepted codec are copied; others are re-encoded with the
				// configured or default codec.
				string videoCodec = _IsH264(src, json) ? "copy" : _VideoTransCodeCodec();
				string audioCodec = _IsMP2L2orAAC(src, json) ? "copy" : _AudioTransCodeCodec();

				// The template takes {0} source, {1} video codec, {2} audio codec and {3}
				// destination; an AppSettings override must keep these placeholders.
				string arguments = String.Format(_FFmpegParameters(), src, videoCodec, audioCodec, dst);

				if (outputDataReceived != null)
				{
					// -progress pipe:1 makes ffmpeg write key=value progress lines to stdout,
					// where they reach outputDataReceived.
					arguments += " -progress pipe:1";
				}

				_ExecuteFFmpeg(arguments, ffmpeg, outputDataReceived, errorDataReceived);
				// Success means the durations differ by under 1 % (see _EstimateError); the exit
				// code is not checked.
				return _EstimateError(src, dst) < 0.01;
			}
			catch (Exception e)
			{
				// Any failure, including a probe failure, is logged and reported as false.
				_logger.Error("Error when transforming video", e);
				return false;
			}
		}
		private string _FFmpegParameters()
		{
			string ffmpegParameters = " -i \"{0}\" -y -v error -vcodec {1} -acodec {2} \"{3}\"";
			// A non-empty FFmpegParameters setting replaces the default template completely.
			string value = ConfigurationManager.AppSettings["FFmpegParameters"];
			if (!string.IsNullOrEmpty(value))
			{
				ffmpegParameters = value;
			}
			return ffmpegParameters;
		}
		private string _VideoTransCodeCodec()
		{
			string codec = "libx264";
			string value = ConfigurationManager.AppSettings["VideoTransCodeCodec"];
			if (!string.IsNullOrEmpty(value))
			{
				codec = value;
			}
			return codec;
		}

		private string _AudioTransCodeCodec()
		{
			string codec = "aac";
			string value = ConfigurationManager.AppSettings["AudioTransCodeCodec"];
			if (!string.IsNullOrEmpty(value))
			{
				codec = value;
			}
			return codec;
		}

		/// <summary>
		/// Returns the relative duration difference. Example: source 100 s and result 99.5 s gives
		/// 0.005, which passes. A source under 0.01 s takes dst as its base, giving 0, or returns 1
		/// if dst is not above 0. Two clips both under 10 s, with dst above 0.01, count as 0.
		/// </summary>
		private double _EstimateError(string src, string dst)
		{
			// Each call replaces the shared duration cache, so dst is probed fresh after src.
			double duration_src = GetDurationSeconds(src);
			double duration_dst = GetDurationSeconds(dst);

			if (duration_src < 0.01)
			{
				if (duration_dst > 0)
				{
					duration_src = duration_dst;
				}
				else
				{
					return 1;
				}
			}
			else if (duration_src < 10 && 0.01 < duration_dst && duration_dst < 10)
			{
				return 0;
			}
			return Math.Abs(duration_src - duration_dst) / duration_src;
		}

		/// <summary>
		/// Returns ("video" or "audio", name) pairs, or null when ffmpeg or the parsing throws.
		/// </summary>
		public List<Tuple<string, string>> GetConnectedDShowDevices()
		{
			try
			{
				string ffmpeg = @"ffmpeg.exe";
				string arguments = "-f dshow -list_devices true -i dummy";
				string output = _ExecuteFFmpeg(arguments, ffmpeg);
				return _FilterDshowDevices(output);
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
			return null;
		}

		private List<Tuple<string, string>> _FilterDshowDevices(string output)
		{
			// If either header is missing or the audio header comes first, Substring throws and
			// the caller returns null.
			var indexEndVideoList = output.IndexOf("DirectShow video");
			var indexEndAudioList = output.IndexOf("DirectShow audio");

			var videoPart = output.Substring(indexEndVideoList, indexEndAudioList - indexEndVideoList);
			var audioPart = output.Substring(indexEndAudioList, output.Length - indexEndAudioList);

			// Balancing groups put the text between each pair of double quotes into "final"; for
			// example, a quoted Cam A yields Cam A.
			Regex parser = new Regex(@"(?<open>"").*?(?<final-open>"")");
			var videoDevices = parser.Matches(videoPart).Cast<Match>().Select(m => m.Groups["final"].Value).ToList();
			var audioDevices = parser.Matches(audioPart).Cast<Match>().Select(m => m.Groups["final"].Value).ToList();
			var retList = new List<Tuple<string, string>>();

			for (int i = 0; i < videoDevices.Count; i++)
			{
				// Names starting with @ are alternative names. A video device followed by one is
				// reported as the name, a newline and the alternative name. A last device is
				// reported alone, and one followed by another plain name is skipped.
				if (!videoDevices[i].StartsWith("@"))
				{
					if (i + 1 >= videoDevices.Count)
					{
						retList.Add(new Tuple<string, string>("video", _ConvertStringToUTF8(videoDevices[i])));
					}
					else
					{
						if (videoDevices[i + 1].StartsWith("@"))
							retList.Add(new Tuple<string, string>("video", _ConvertStringToUTF8(videoDevices[i] + "\n" + videoDevices[i + 1])));
					}
				}
			}

			foreach (var device in audioDevices)
			{
				// Alternative names of audio devices are dropped.
				if (!device.StartsWith("@"))
				{
					retList.Add(new Tuple<string, string>("audio", _ConvertStringToUTF8(device)));
				}
			}

			return retList;
		}

		private string _ConvertStringToUTF8(string value)
		{
			// Re-decodes the text: the string's bytes in Encoding.Default are read back as UTF-8.
			byte[] bytes = Encoding.Default.GetBytes(value);
			return Encoding.UTF8.GetString(bytes);
		}

		public bool TestConnectionToCamera(string deviceName)
		{
			try
			{

				string ffmpeg = @"ffmpeg.exe";
				string arguments = string.Format("-f dshow -list_options true -i \"{0}\"", deviceName);
				var output = _ExecuteFFmpeg(arguments, ffmpeg);

				// Any output without this phrase counts as connected.
				return !output.Contains("Could not find video device");
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
			return false;
		}

		/// <summary>
		/// _currentFileName is shared by the duration and fast keyframe caches; the other three
		/// fields cache full frame info for GetKeyFrames under the lock.
		/// </summary>
		private String _currentFileName;
		private String _keyframeInfoFileName;
		private object _keyFrameInfoLock = new object();
		private Dictionary<String, List<Dictionary<string, Object>>> _currentKeyframeInfo;

		/// <summary>
		/// Maps each keyframe's DTS time to its index among the video frames in ffprobe
		/// -show_frames JSON.
		/// </summary>
		public Dictionary<double, int> GetKeyFrames(string file)
		{
			Dictionary<double, int> keyFrames = new Dictionary<double, int>();
			List<Dictionary<string, Object>> frames = new List<Dictionary<string, Object>>();

			Dictionary<String, List<Dictionary<string, Object>>> kfInfo;
			lock (_keyFrameInfoLock)
			{
				if (file != _keyframeInfoFileName || _currentKeyframeInfo == null)
				{
					if (_currentKeyframeInfo != null)
						_currentKeyframeInfo.Clear();

					string json = _ProbeVideoFileFrames(file);

					_keyframeInfoFileName = file;

					_currentKeyframeInfo = JsonConvert.DeserializeObject<Dictionary<String, List<Dictionary<string, Object>>>>(json);
				}
				// Only the reference is taken under the lock; the frame scan below runs outside
				// it.
				kfInfo = _currentKeyframeInfo;
			}

			// If the JSON has no frames key, an empty map is returned.
			if (kfInfo.ContainsKey("frames"))
			{
				frames = kfInfo["frames"];
				keyFrames = _FindKeyFrames(frames);
			}

			return keyFrames;
		}

		public Boolean FindKeyframeBefore(string file, double time, out double frameTime)
		{
			var ret = false;
			frameTime = -1;
			try
			{
				// Keyframe times come from the per-frame key_frame flags (GetKeyFrames), not from
				// the packet probe that FindKeyframeBeforeFast uses.
				var keyframeTimes = new List<double>(GetKeyFrames(file).Keys);
				keyframeTimes.Sort();

				ret = _FindKeyframeTime(keyframeTimes, time, out frameTime);
			}
			catch (Exception e)
			{
				throw new Exception("Finding a keyframe in video failed", e);
			}

			return ret;
		}

		public string GenerateNonExistingVideoFileName(string fileNameWithoutExtension, string extension)
		{
			var path = fileNameWithoutExtension + extension;
			var counter = 1;

			// Appends _1, _2 and so on until a free name is found. Example: clip with .mp4, when
			// clip.mp4 and clip_1.mp4 exist, gives clip_2.mp4.
			while (File.Exists(path))
			{
				path = String.Format("{0}_{1}{2}", fileNameWithoutExtension, counter, extension);
				++counter;
			}

			return path;
		}

		private Dictionary<double, int> _FindKeyFrames(List<Dictionary<string, Object>> frames)
		{
			Dictionary<double, int> keyFrames = new Dictionary<double, int>();
			// en-US parsing reads '.' as the decimal separator whatever the machine culture is.
			CultureInfo culture = new CultureInfo("en-US");
			for (int idx = 0; idx < frames.Count; idx++)
			{
				if (frames[idx].ContainsKey("key_frame") && frames[idx]["key_frame"].ToString() == "1")
				{
					double time = Double.Parse(frames[idx]["pkt_dts_time"].ToString(), culture);
					// Dictionary.Add throws if two keyframes have the same DTS time.
					keyFrames.Add(time, idx);
				}
			}

			return keyFrames;
		}

		private string _ProbeVideoFileFrames(string file)
		{
			string arguments = String.Format("-select_streams v -show_frames -v quiet -print_format json=c=1 \"{0}\"", _StripQuotes(file));
			// Uses the older ffprobe at a fixed relative path, started through cmd.exe like the
			// other probes.
			return _ProbeVideoFile(file, arguments, @"..\..\..\lib\Video\ffprobe_old.exe");
		}
	}
}
