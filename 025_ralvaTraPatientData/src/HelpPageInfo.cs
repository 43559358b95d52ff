/*
 * Wraps an ExamTypeHelpPage as an IInfoBase data contract tagged with the help-page info type.
 * Only HelpPage is serialized, and it is set once by the constructor.
 */
using System;
using System.Runtime.Serialization;

using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class HelpPageInfo : IInfoBase
    {
        public HelpPageInfo(ExamTypeHelpPage page)
        {
            this.HelpPage = page;
        }

        [DataMember]
        public ExamTypeHelpPage HelpPage { get; private set; }

        public Guid InfoType
        {
            get
            {
                return ExtensionInfoTypes.HelpPageInfo;
            }
        }

        public String UniqueId 
        { 
            get 
            {
                throw new System.NotImplementedException();
            } 
        }
    }
}
