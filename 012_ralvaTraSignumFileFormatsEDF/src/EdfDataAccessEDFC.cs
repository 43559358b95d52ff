using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;

namespace ralvaTra.Signum.FileFormats.EDF
{
    /// <summary>
    /// This is a subclass that is the same as EdfDataAccess except that _onlyEDFC is set to true.
    /// </summary>
    public class EdfDataAccessEDFC : EdfDataAccess
    {
        /// <summary>
        /// Limits this access class to the EDF-C variant through the _onlyEDFC flag of the base
        /// class.
        /// </summary>
        public EdfDataAccessEDFC() : base()
        {
            _onlyEDFC = true;
        }
    }
}
