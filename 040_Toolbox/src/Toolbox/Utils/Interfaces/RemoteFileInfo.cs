/*
 * WCF message contract for streaming one file: identifiers, length, chunk size and checksum travel
 * as SOAP headers, and the data stream forms the body.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace Toolbox.Utils.Interfaces
{
    [MessageContract]
    public class RemoteFileInfo : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public Guid AccessCode;

        [MessageHeader(MustUnderstand = true)]
        public Guid FileId;

        [MessageHeader(MustUnderstand = true)]
        public Int64 Length;

        [MessageHeader(MustUnderstand = true)]
        public Int32 ChunkSize;

        [MessageHeader(MustUnderstand = true)]
        public String MD5Checksum;

        /// <summary>
        /// The stream is the only body member, while every other field goes in a header.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream;

        /// <summary>
        /// Closes the stream and clears the field, so a second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (FileByteStream != null)
            {
                FileByteStream.Close();
                FileByteStream = null;
            }
        }
    }
}
