/*
 * Reads packets from the data supplier in overlapping time blocks and appends each one to the exam
 * record, retrying a failed append. Block size and overlap are given in seconds in the XML
 * parameters.
 */
namespace ralvaTra.Signum.Server.Operations
{
    using System.Threading;
    using ralvaTra.Signum.Data;
    using ralvaTra.Signum.Data.Packets;
    using Toolbox.Utils;

    public class TransformationOperation : ASupplierOperation
    {
        private double _overlap;
        private double _blockSize;
        private string _labelName;

        public TransformationOperation(string xmlParameters)
            : base(xmlParameters)
        {
            // Each key must be present and hold a double or string as cast, else this constructor
            // throws, because the base constructor only logs its own parse errors.
            _blockSize = (double) _parameters["BlockSize"];
            _overlap = (double) _parameters["Overlap"];
            _labelName = (string) _parameters["LabelName"];
        }


        protected override void _Work()
        {
            // sink collected all the feature vectors, we only need to pass them along into the database

            _supplier.StartContinuousRead(Tools.FromSeconds(_blockSize), Tools.FromSeconds(_overlap));

            IPacket[] pcks;
            while (_supplier.GetNext(out pcks))
            {
                foreach (IPacket pck in pcks)
                {
                    // Allows ten attempts, with r going from 9 down to 0 and a 300 ms sleep after
                    // each of the first nine failures. The tenth failure rethrows, which ends
                    // _Work, and the base _Process then reports an Error status.
                    int r = 10;
                    while (r-- > 0)
                    {
                        try
                        {
                            _dataAccess.Append(pck);
                        }
                        catch (System.Exception e)
                        {
                            if (r == 0)
                                throw e;
                            Thread.Sleep(300);
                            continue;
                        }
                        break;
                    }
                }
            }
        }
    }
}
