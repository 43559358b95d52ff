/*
 * Settings entry whose identity is a Guid created in the constructor and exposed as a string
 * through UniqueId, while InfoType always reports the same fixed category.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;


namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class LastImpedanceTestUserInfo : SignumDataBase, ISettingsInfo
    {
        public LastImpedanceTestUserInfo()
        {
            this._userInfoId = Guid.NewGuid();
        }

        [DataMember]
        public String UserName { get; set; }

        /// <summary>
        /// Private but marked DataMember, so a deserialized instance carries the stored id and not
        /// a newly generated one.
        /// </summary>
        [DataMember]
        private Guid _userInfoId
        { get; set; }

        public Guid InfoType
        {
            get { return InfoTypes.LastImpedanceTestUserInfo; }
        }
        
        
        public String UniqueId
        {
            get { return _userInfoId.ToString(); }
        }

        public string Name
        {
            get;
        }

        public void PreApply()
        {
        }
    }
}
