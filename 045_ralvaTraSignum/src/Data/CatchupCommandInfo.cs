/*
 * Settings info that carries only the AbortCatchup flag. Name and UniqueId are constants, so every
 * instance has the same identity, the string form of its InfoType GUID.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class CatchupCommandInfo : ISettingsInfo
    {
        [DataMember]
        public bool AbortCatchup { get; set; }

        public String Name
        {
            get { return "CatchupCommand"; }
        }

        public Guid InfoType
        {
            get { return InfoTypes.CatchupCommandInfo; }
        }

        public string UniqueId
        {
            get { return InfoTypes.CatchupCommandInfo.ToString(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the single flag into a new instance; this class never raises PropertyChanged.
        /// </summary>
        public object Clone()
        {
            CatchupCommandInfo info = new CatchupCommandInfo();
            info.AbortCatchup = AbortCatchup;
            return info;                           
        }


        public void PreApply()
        {
            
        }
        public void SubscribeToChange()
        {
        }
    }
}
