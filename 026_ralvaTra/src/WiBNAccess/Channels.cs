/*
 * Describes a fixed set of channels by hemisphere and by relation, and translates numeric ids and
 * text codes into Channel values. Static arrays hold the left and right channel sets, including
 * the LH and RH markers, and ChannelToHemisphere searches them. Separate hemisphere lists and a
 * related-channel dictionary are built lazily by the Init methods, which each accessor calls
 * before reading its field. Lookups return the cached instances, so callers share them and can
 * change them. The left set holds F7, T3, T5, C3 and their pairs, and the right set mirrors it
 * with F8, T4, T6 and C4.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WiBNAccess
{
    public class Channels
    {
        /// <summary>
        /// Returns a new array on each call holding the eight single electrodes, with the left
        /// member of each pair before the right.
        /// </summary>
        public static Channel[] RawChannels()
        {
            Channel[] channels =  {
                Channel.F7,
                Channel.F8,
                Channel.T3,
                Channel.T4,
                Channel.T5,
                Channel.T6,
                Channel.C3,
                Channel.C4
            };
            return channels;
        }
    

        /// <summary>
        /// Returns the shared array itself, so writing into it changes what ChannelToHemisphere
        /// reports.
        /// </summary>
        public static Channel[] ChannelsLH
        {
            get
            {
                return mChannelsLH;
            }
        }

        /// <summary>
        /// Shares its array the same way as ChannelsLH, and its first element is the RH marker.
        /// </summary>
        public static Channel[] ChannelsRH
        {
            get
            {
                return mChannelsRH;
            }
        }

        /// <summary>
        /// The order is the marker followed by electrodes and pairs, but only membership matters to
        /// ChannelToHemisphere.
        /// </summary>
        private static Channel[] mChannelsLH =
            {
                Channel.LH,
                Channel.F7,
                Channel.F7_C3,
                Channel.F7_T3,
                Channel.T3,
                Channel.T3_C3,
                Channel.T3_T5,
                Channel.T5,
                Channel.T5_C3,
                Channel.C3
            };
        

        private static Channel[] mChannelsRH =
            {
                Channel.RH,
                Channel.F8,
                Channel.F8_C4,
                Channel.F8_T4,
                Channel.T4,
                Channel.T4_C4,
                Channel.T4_T6,
                Channel.T6,
                Channel.T6_C4,
                Channel.C4
            };

        /// <summary>
        /// Unlisted ids fall to Channel.None, including 0 and negative values, and 99 is the only
        /// id that yields REF.
        /// </summary>
        public static Channel ChannelIdToChannel(int channelId)
        {
            switch (channelId)
            {
                // Ids run from 3 to 8 and then 11 and 12. Odd ids (3, 5, 7, 11) give left-side
                // channels, and even ids give their right-side counterparts.
                case 3: return Channel.F7;
                case 4: return Channel.F8;
                case 5: return Channel.T3;
                case 6: return Channel.T4;
                case 7: return Channel.T5;
                case 8: return Channel.T6;
                case 11: return Channel.C3;
                case 12: return Channel.C4;
                case 99: return Channel.REF;
                default: return Channel.None;
            }
        }

        /// <summary>
        /// Matching is case-insensitive, comparing the trimmed code with each enum name. For
        /// example, " t3 " becomes "T3" and returns Channel.T3 with true. When nothing matches,
        /// channelOut stays None and false is returned.
        /// </summary>
        public static bool ChannelCodeToChannel(string channelCode, out Channel channelOut)
        {
            channelOut = Channel.None;
            channelCode = channelCode.Trim().ToUpper();
            try
            {
                var channels = Enum.GetValues(
                                    typeof(Channel));
                foreach(Channel c in channels)
                {
                    if (c.ToString().ToUpper().Equals(channelCode))
                    {
                        channelOut = c;
                        return true;
                    }
                }
                // These spaced codes are checked after the loop because their enum names use
                // underscores, so the loop would not match them; the underscore spellings are
                // already accepted there.
                if (channelCode.Equals("EDF ANNOTATIONS"))
                {
                    channelOut = Channel.EDF_Annotations;
                    return true;
                }
                if (channelCode.Equals("WIBN IMPEDANCES"))
                {
                    channelOut = Channel.WIBN_Impedances;
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
 

        /// <summary>
        /// LH and RH are in the arrays, so the markers themselves map to Left and Right. REF, None
        /// and anything else map to None.
        /// </summary>
        public static Hemisphere ChannelToHemisphere(Channel channel)
        {
            if (ChannelsLH.Contains(channel))
            {
                return Hemisphere.Left;
            }
            else if (ChannelsRH.Contains(channel))
            {
                return Hemisphere.Right;
            }
            else
            {
                return Hemisphere.None;
            }
        }


        /// <summary>
        /// Built once by InitRelatedChannels. It is keyed by each single electrode and each pair,
        /// with no entries for LH, RH, REF or None.
        /// </summary>
        public static System.Collections.Generic.Dictionary<Channel,
            System.Collections.Generic.List<Channel>> mDictRelatedChannels = null;
        private static System.Collections.Generic.List<Channel> mLeftHemisphereChannels = null;
        private static System.Collections.Generic.List<Channel> mRightHemisphereChannels = null;
        private static System.Collections.Generic.List<Channel> mAllChannels = null;

        /// <summary>
        /// Unlike ChannelsLH, this list has no LH marker and starts with C3.
        /// </summary>
        public static System.Collections.Generic.List<Channel> LeftHemisphereChannels
        {
            get
            {
                InitHemisphereChannels();
                return mLeftHemisphereChannels;
            }
        }

        public static System.Collections.Generic.List<Channel> RightHemisphereChannels
        {
            get
            {
                InitHemisphereChannels();
                return mRightHemisphereChannels;
            }
        }

        /// <summary>
        /// Example: C3 gives C3, F7_C3, T3_C3, T5_C3 and LH. A channel with no key returns null
        /// rather than an empty list.
        /// </summary>
        public static System.Collections.Generic.List<Channel> GetRelatedChannels(
            Channel channel)
        {
            System.Collections.Generic.List<Channel> relChannels = null;
            Channels.InitRelatedChannels();
            if (mDictRelatedChannels.TryGetValue(channel, out relChannels))
            {
                return relChannels;
            }
            return null;
        }

        /// <summary>
        /// Because ChannelToHemisphere accepts LH and RH, passing a marker returns its hemisphere's
        /// list even though the marker itself is not in that list.
        /// </summary>
        public static System.Collections.Generic.List<Channel> GetHemisphereChannels(
            Channel channel)
        {
            Channels.InitHemisphereChannels();
            // The default case is written first but applies only to Hemisphere.None or other
            // values; its position does not affect which case matches.
            switch (ChannelToHemisphere(channel))
            {
                default: return null;
                case Hemisphere.Left: return mLeftHemisphereChannels;
                case Hemisphere.Right: return mRightHemisphereChannels;
            }
        }

        /// <summary>
        /// Each list is built only while its field is null, so repeated calls cost a few null
        /// checks. The three checks are independent, and mAllChannels is the left list followed by
        /// the right list.
        /// </summary>
        private static void InitHemisphereChannels()
        {
            if (mLeftHemisphereChannels == null)
            {
                mLeftHemisphereChannels = new System.Collections.Generic.List<Channel>();
                mLeftHemisphereChannels.Add(Channel.C3);
                mLeftHemisphereChannels.Add(Channel.F7);
                mLeftHemisphereChannels.Add(Channel.T3);
                mLeftHemisphereChannels.Add(Channel.T5);
                mLeftHemisphereChannels.Add(Channel.F7_C3);
                mLeftHemisphereChannels.Add(Channel.F7_T3);
                mLeftHemisphereChannels.Add(Channel.T3_C3);
                mLeftHemisphereChannels.Add(Channel.T3_T5);
                mLeftHemisphereChannels.Add(Channel.T5_C3);
            }
            if (mRightHemisphereChannels == null)
            {
                mRightHemisphereChannels = new System.Collections.Generic.List<Channel>();
                mRightHemisphereChannels.Add(Channel.C4);
                mRightHemisphereChannels.Add(Channel.F8);
                mRightHemisphereChannels.Add(Channel.T4);
                mRightHemisphereChannels.Add(Channel.T6);
                mRightHemisphereChannels.Add(Channel.F8_C4);
                mRightHemisphereChannels.Add(Channel.F8_T4);
                mRightHemisphereChannels.Add(Channel.T4_C4);
                mRightHemisphereChannels.Add(Channel.T4_T6);
                mRightHemisphereChannels.Add(Channel.T6_C4);
            }
            if (mAllChannels == null)
            {
                mAllChannels = new System.Collections.Generic.List<Channel>();
                mAllChannels.Add(Channel.C3);
                mAllChannels.Add(Channel.F7);
                mAllChannels.Add(Channel.T3);
                mAllChannels.Add(Channel.T5);
                mAllChannels.Add(Channel.F7_C3);
                mAllChannels.Add(Channel.F7_T3);
                mAllChannels.Add(Channel.T3_C3);
                mAllChannels.Add(Channel.T3_T5);
                mAllChannels.Add(Channel.T5_C3);
                mAllChannels.Add(Channel.C4);
                mAllChannels.Add(Channel.F8);
                mAllChannels.Add(Channel.T4);
                mAllChannels.Add(Channel.T6);
                mAllChannels.Add(Channel.F8_C4);
                mAllChannels.Add(Channel.F8_T4);
                mAllChannels.Add(Channel.T4_C4);
                mAllChannels.Add(Channel.T4_T6);
                mAllChannels.Add(Channel.T6_C4);
            }
        }

        /// <summary>
        /// The early return means the dictionary is built once. Dictionary.Add throws on a repeated
        /// key, so each channel may appear as a key only once below.
        /// </summary>
        private static void InitRelatedChannels()
        {
            if (mDictRelatedChannels != null)
            {
                return;
            }
            mDictRelatedChannels = new System.Collections.Generic.Dictionary<Channel, 
                System.Collections.Generic.List<Channel>>();
            
            // Each single electrode maps to itself, every pair that contains it, and its
            // hemisphere marker.
            System.Collections.Generic.List<Channel> relChannels = null;
            relChannels = new System.Collections.Generic.List<Channel>();
            relChannels.Add(Channel.C3);
            relChannels.Add(Channel.F7_C3);
            relChannels.Add(Channel.T3_C3);
            relChannels.Add(Channel.T5_C3);
            relChannels.Add(Channel.LH);
            Channels.mDictRelatedChannels.Add(Channel.C3, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.C4);
            relChannels.Add(Channel.F8_C4);
            relChannels.Add(Channel.T4_C4);
            relChannels.Add(Channel.T6_C4);
            relChannels.Add(Channel.RH);
            Channels.mDictRelatedChannels.Add(Channel.C4, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.F7);
            relChannels.Add(Channel.F7_C3);
            relChannels.Add(Channel.F7_T3);
            relChannels.Add(Channel.LH);
            Channels.mDictRelatedChannels.Add(Channel.F7, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.F8);
            relChannels.Add(Channel.F8_C4);
            relChannels.Add(Channel.F8_T4);
            // F8 is listed with RH like its other right-hemisphere entries.
            relChannels.Add(Channel.RH);
            Channels.mDictRelatedChannels.Add(Channel.F8, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.T3);
            relChannels.Add(Channel.T3_C3);
            relChannels.Add(Channel.T3_T5);
            relChannels.Add(Channel.F7_T3);
            relChannels.Add(Channel.LH);
            Channels.mDictRelatedChannels.Add(Channel.T3, relChannels);
                       
            relChannels = new List<Channel>();
            relChannels.Add(Channel.T4);
            relChannels.Add(Channel.T4_C4);
            relChannels.Add(Channel.T4_T6);
            relChannels.Add(Channel.F8_T4);
            relChannels.Add(Channel.RH);
            Channels.mDictRelatedChannels.Add(Channel.T4, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.T5);
            relChannels.Add(Channel.T3_T5);
            relChannels.Add(Channel.T5_C3);
            relChannels.Add(Channel.LH);
            Channels.mDictRelatedChannels.Add(Channel.T5, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.T6);
            relChannels.Add(Channel.T4_T6);
            relChannels.Add(Channel.T6_C4);
            relChannels.Add(Channel.RH);
            Channels.mDictRelatedChannels.Add(Channel.T6, relChannels);

            // Each pair maps to itself, its two electrodes and its hemisphere marker, mirroring
            // the electrode entries above.
            relChannels = new List<Channel>();
            relChannels.Add(Channel.F7_C3);
            relChannels.Add(Channel.F7);
            relChannels.Add(Channel.C3);
            relChannels.Add(Channel.LH);
            Channels.mDictRelatedChannels.Add(Channel.F7_C3, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.F7_T3);
            relChannels.Add(Channel.F7);
            relChannels.Add(Channel.T3);
            relChannels.Add(Channel.LH);
            Channels.mDictRelatedChannels.Add(Channel.F7_T3, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.F8_C4);
            relChannels.Add(Channel.F8);
            relChannels.Add(Channel.C4);
            relChannels.Add(Channel.RH);
            Channels.mDictRelatedChannels.Add(Channel.F8_C4, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.F8_T4);
            relChannels.Add(Channel.F8);
            relChannels.Add(Channel.T4);
            relChannels.Add(Channel.RH);
            Channels.mDictRelatedChannels.Add(Channel.F8_T4, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.T3_C3);
            relChannels.Add(Channel.T3);
            relChannels.Add(Channel.C3);
            relChannels.Add(Channel.LH);
            Channels.mDictRelatedChannels.Add(Channel.T3_C3, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.T3_T5);
            relChannels.Add(Channel.T3);
            relChannels.Add(Channel.T5);
            relChannels.Add(Channel.LH);
            Channels.mDictRelatedChannels.Add(Channel.T3_T5, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.T4_T6);
            relChannels.Add(Channel.T4);
            relChannels.Add(Channel.T6);
            relChannels.Add(Channel.RH);
            Channels.mDictRelatedChannels.Add(Channel.T4_T6, relChannels);   

            relChannels = new List<Channel>();
            relChannels.Add(Channel.T4_C4);
            relChannels.Add(Channel.T4);
            relChannels.Add(Channel.C4);
            relChannels.Add(Channel.RH);
            Channels.mDictRelatedChannels.Add(Channel.T4_C4, relChannels);   

            relChannels = new List<Channel>();
            relChannels.Add(Channel.T5_C3);
            relChannels.Add(Channel.T5);
            relChannels.Add(Channel.C3);
            relChannels.Add(Channel.LH);
            Channels.mDictRelatedChannels.Add(Channel.T5_C3, relChannels);

            relChannels = new List<Channel>();
            relChannels.Add(Channel.T6_C4);
            relChannels.Add(Channel.T6);
            relChannels.Add(Channel.C4);
            relChannels.Add(Channel.RH);
            Channels.mDictRelatedChannels.Add(Channel.T6_C4, relChannels);
        }      
    }
}
