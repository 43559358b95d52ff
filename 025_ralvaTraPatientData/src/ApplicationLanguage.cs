/*
 * Serializable language choice that stores only a Windows locale ID and builds its CultureInfo
 * from it on first use, so Name and NativeName both read through Culture.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class ApplicationLanguage
    {
        private CultureInfo _cultureInfo;

        [DataMember]
        public int LCID { get; set; }

        public string Name
        {
            get { return Culture.Name; }
        }

        public string NativeName
        {
            get { return Culture.NativeName; }
        }

        public System.Globalization.CultureInfo Culture
        {
            get
            {
                // An LCID of zero means unset; Name and NativeName throw as well, since both go
                // through Culture.
                if (LCID == 0)
                   throw new System.InvalidOperationException("This object has not yet been assigned a valid culture!");
                
                // Built once on the first read and reused by every later read.
                if (_cultureInfo == null)
                    _cultureInfo = new CultureInfo(LCID);
                
                return _cultureInfo;
            }
        }

        /// <summary>
        /// The parameterless constructor delegates to the lcid constructor with 1033.
        /// </summary>
        public ApplicationLanguage()
            : this(1033)
        {
        }

        public ApplicationLanguage(int lcid)
        {
            LCID = lcid;
        }
    }
}
