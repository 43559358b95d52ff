/*
 * Reads JSON text whose top level maps keys to lists of objects and pulls video facts from it:
 * keyframe times from the "packets" list, and duration, codec name or frame count from the first
 * matching entry of the "streams" list. Each public method deserializes the whole string again, so
 * the methods share no state and can be called in any order. A null "packets" or "streams" value
 * skips the switch and yields the empty or zero default, while a missing key throws from the
 * dictionary indexer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.LittleHelper.Video
{
	public class FFParser
	{
		public static List<double> ConvertPacketJsonToKeyframeTime(string strJson)
		{
			List<double> keyframeTime = new List<double>();
			Dictionary<string, List<Dictionary<string, object>>> valueSet1 = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>(strJson);
			switch (valueSet1["packets"])
			{
				case List<Dictionary<string, object>> packetList:
					for (int i = 0; i < packetList.Count; ++i)
					{
						Dictionary<string, object> packet = packetList[i];
						if (packet.ContainsKey("flags"))
						{
							// Only flags that are exactly "K" or "K_" count as keyframes, so any
							// other flag string skips the packet.
							if (packet["flags"].ToString() == "K" || packet["flags"].ToString() == "K_")
							{
								if (packet.ContainsKey("dts_time"))
								{
									string dtsTimeStr = packet["dts_time"].ToString();
									double dtsTime = -1;
									// The time is parsed with the invariant culture, so "12.5"
									// reads as 12.5 on any machine. A time that fails to parse
									// drops that packet and never adds the -1 starting value.
									if(Double.TryParse(dtsTimeStr, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dtsTime))
									{
										keyframeTime.Add(dtsTime);
									}
								}
							}
						}
					}
					break;
			}
			return keyframeTime;
		}

		public static double ConvertStreamJsonToDuration(string strJson)
		{
			double videoDuration = 0;
			Dictionary<string, List<Dictionary<string, object>>> valueSet1 = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>(strJson);
			switch (valueSet1["streams"])
			{
				case List<Dictionary<string, object>> streamList:
					Dictionary<string, object> videoStream = streamList.FirstOrDefault(x => x["codec_type"].ToString().Equals("video", StringComparison.OrdinalIgnoreCase));
					// A JSON null duration becomes null text here, so it takes the same tag
					// fallback as a missing key.
					string durationText = videoStream.TryGetValue("duration", out object durationValue) ? durationValue?.ToString() : null;
					if (durationText == null)
					{
						// A missing or unreadable tag duration gives 0.
						TryReadTagDuration(videoStream, out videoDuration);
					}
					else if (!Double.TryParse(durationText, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out videoDuration))
					{
						videoDuration = 0;
					}
					break;
			}
			return videoDuration;
		}

		public static string ConvertStreamJsonToCodec(string strJson, string type)
		{
			string codec = "";
			Dictionary<string, List<Dictionary<string, object>>> valueSet1 = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>(strJson);
			switch (valueSet1["streams"])
			{
				case List<Dictionary<string, object>> streamList:
					// Takes the first stream whose codec_type equals type, ignoring case, so
					// "Audio" matches an "audio" stream.
					Dictionary<string, object> videoStream = streamList.FirstOrDefault(x => x["codec_type"].ToString().Equals(type,StringComparison.OrdinalIgnoreCase));
					if (videoStream == null) return "";
					codec = videoStream["codec_name"].ToString();
					break;
			}
			return codec;
		}

		public static int ConvertStreamJsonToFramesCount(string strJson)
		{
			Dictionary<string, List<Dictionary<string, object>>> valueSet1 = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>(strJson);
			switch (valueSet1["streams"])
			{
				case List<Dictionary<string, object>> streamList:
					Dictionary<string, object> videoStream = streamList.FirstOrDefault(x => x["codec_type"].ToString().Equals("video", StringComparison.OrdinalIgnoreCase));
					if (videoStream == null)
						throw new Exception("Cannot find video stream in file");
					int nb_frames;
					// A frame count that is not an integer throws instead of returning a number.
					if (!int.TryParse(videoStream["nb_frames"].ToString(), out nb_frames))
					{
						throw new Exception("Cannot find frames count");
					}
					return nb_frames;
			}
			return 0;
		}

		private static bool TryReadTagDuration(Dictionary<string, object> stream, out double seconds)
		{
			seconds = 0;
			// Nested JSON objects land in object-typed slots as JObject, so the tags are read only
			// in that form. Any other form leaves the result at 0 and returns false.
			if (!stream.TryGetValue("tags", out object tagsValue) || !(tagsValue is Newtonsoft.Json.Linq.JObject tags))
				return false;
			string text = tags["DURATION"]?.ToString();
			if (text == null)
				return false;
			// Expects hours, minutes and seconds. "01:02:03.5" gives 1*3600 + 2*60 + 3.5 = 3723.5
			// seconds, and any other number of parts returns false.
			string[] parts = text.Split(':');
			if (parts.Length != 3)
				return false;
			if (!int.TryParse(parts[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int hours)
				|| !int.TryParse(parts[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int minutes)
				|| !Double.TryParse(parts[2], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out double secs))
				return false;
			seconds = hours * 3600 + minutes * 60 + secs;
			return true;
		}
	}
}
