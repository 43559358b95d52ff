using System.Runtime.Serialization;
using System.Collections.Generic;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs
{
    /// <summary>
    /// A serializable collection of transfer jobs. This is the root object stored in the
    /// FENVEZATransferQueue file.
    /// </summary>
    [DataContract]
    public class FENVEZATransfers : ACollectionBase<FENVEZATransferInfo>
    {
        public FENVEZATransfers()
            : base()
        {

        }

        public FENVEZATransfers(IEnumerable<FENVEZATransferInfo> items)
            : base(items)
        {

        }
    }
}
