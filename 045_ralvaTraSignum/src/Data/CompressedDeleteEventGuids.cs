using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// A batch of deleted event ids in one info: CompressedBytes holds the ids' 16-byte forms one
    /// after another, compressed by the sender. FromBytes reads the decompressed bytes back into
    /// ids, which can be enumerated or taken as a list. (Not a collection type itself, so that it
    /// stays a data contract.)
    /// </summary>
    [DataContract]
    public class CompressedDeleteEventGuids : IInfoBase
    {
        private List<Guid> _ids;

        private List<Guid> _Ids
        {
            get { return _ids ?? (_ids = new List<Guid>()); }
        }

        public CompressedDeleteEventGuids() { }

        public CompressedDeleteEventGuids(byte[] compressedBytes)
        {
            CompressedBytes = compressedBytes;
        }

        [DataMember] public byte[] CompressedBytes { get; set; }

        public static CompressedDeleteEventGuids FromBytes(byte[] uncompressed)
        {
            CompressedDeleteEventGuids ids = new CompressedDeleteEventGuids();
            byte[] id = new byte[16];
            for (int pos = 0; pos + 16 <= uncompressed.Length; pos += 16)
            {
                Buffer.BlockCopy(uncompressed, pos, id, 0, 16);
                ids._Ids.Add(new Guid(id));
            }
            return ids;
        }

        public IEnumerator<Guid> GetEnumerator()
        {
            return _Ids.GetEnumerator();
        }

        public static implicit operator List<Guid>(CompressedDeleteEventGuids ids)
        {
            return new List<Guid>(ids._Ids);
        }

        public Guid InfoType
        {
            get { return InfoTypes.CompressedEventIds; }
        }

        public string UniqueId
        {
            get { return InfoType.ToString(); }
        }
    }
}
