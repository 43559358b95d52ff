/*
 * Holds one text attribute per channel, either cut from a received packet or filled in by hand,
 * and tags it with a package-type byte. The byte constructor splits the packet body after its
 * first three bytes into equal fixed-width ASCII fields, one per expected channel. SetContent,
 * AddContent and Copy build or move lists by index, and AreEqual compares two attributes on the
 * first 15 characters of each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
    public class EDFAttribute : EventArgs
    {
        /// <summary>
        /// Two lists of the same length that hold only null or empty entries count as equal.
        /// Otherwise the entries are compared in order after cutting each to 15 characters, so
        /// "Fp1-EEG-Channel-A" and "Fp1-EEG-Channel-B" match.
        /// </summary>
        internal static bool AreEqual( EDFAttribute a, EDFAttribute b )
        {
            if( ( null == a) && (null == b) )
                return true;
            if ((null == a) || (null == b))
                return false;

            if((null == a._content ) && (null == b._content))
                return true;

            if((null == a._content ) || (null == b._content))
                return false;

            var ax = a._content.Select(x => x?.Substring(0, Math.Min(15, x.Length))).ToList();
            var bx = b._content.Select(x => x?.Substring(0, Math.Min(15, x.Length))).ToList();
            var hasContentA = ax.Count(s => string.IsNullOrEmpty(s)) != ax.Count;
            var hasContentB = bx.Count(s => string.IsNullOrEmpty(s)) != bx.Count;
            if (ax.Count != bx.Count || hasContentA || hasContentB)
              return ax.SequenceEqual(bx);
            return true;
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        // FIELDS
        //////////////////////////////////////////////////////////////////////////////////////////
        protected List<string> _content = new List<string>();
        private byte[] _buffer;
        private byte _type;
        public EDFAttribute( byte[] data, int expectedchannels, byte type )
        {
            _buffer = data;
            _SetAttribute( expectedchannels );
            _type = type;
        }
        public byte Type
        {
            get
            {
                return _type;
            }
        }

        public EDFAttribute()
        {
        }

        private void _SetAttribute( Int32 expextedchannels )
        {
            if (expextedchannels > 0)
            {
                // Integer division drops leftover bytes: 36 bytes and 4 channels give 33 / 4 = 8
                // characters each, read from offsets 3, 11, 19 and 27, and the byte at 35 is never
                // read.
                var attributeChars = (_buffer.Length - 3) / expextedchannels;

                for (int channelNumber = 0; channelNumber < expextedchannels; channelNumber++)
                {
                    _content.Add( Encoding.ASCII.GetString( _buffer, channelNumber * attributeChars + 3,
                     attributeChars ).Trim() );
                }
            }
        }

        public void Copy( EDFAttribute attribute )
        {
            // Only this attribute's entries are written; the target grows as needed and keeps any
            // entries past this count.
            for( int i = 0; i < GetChannelCount(); i++ )
            {
                attribute.SetContent( i, GetContent( i ) );
            }
        }

        public int GetChannelCount()
        {
            return _content.Count;
        }

        public string GetContent( int index )
        {
            return _content[index];
        }

        public void SetContent( int index, string value )
        {
            // Pads with empty strings up to index: with 2 entries, SetContent(4, "x") adds three
            // entries and sets the last one.
            while( _content.Count - 1 < index )
            {
                _content.Add( "" );
            }
            _content[index] = value;
        }

        public void AddContent( string value )
        {
            _content.Add( value );
        }


        public bool HasValue( string value )
        {
            if( null != _content )
                return _content.Where(c => null != c).Any(c => c.Equals(value, StringComparison.OrdinalIgnoreCase));
            return false;
        }
    }
}
