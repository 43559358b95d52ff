/*
 * Describes one named analysis session tied to an exam, with fixed ids and names for built-in
 * sessions, and plugs it into the settings framework through ISettingsInfo.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class AnalysisSession : ISettingsInfo
    {
        /// <summary>
        /// Fixed ids that mark the built-in as-recorded, review and training sessions; comparing
        /// AnalysisSessionId with these recognises them.
        /// </summary>
        public static readonly Guid AsRecordedAnalysisSessionId = Guid.Parse("CCE7DE2D-36C8-402E-BEE5-0BB0D9B223FB");
        public static readonly Guid ReviewAnalysisSessionId = Guid.Parse("6CC8AB01-D7F8-40A2-8B8C-6FC29B38EC41");
        public static readonly Guid TrainingAnalysisSessionId = Guid.Parse("a8561a42-afd9-424f-8b24-50c8223d3a78");

        /// <summary>
        /// Display names for the as-recorded and review sessions; no name is defined for the
        /// training session.
        /// </summary>
        public static readonly string AsRecordedAnalysisSessionName = "As recorded";
        public static readonly string ReviewAnalysisSessionName = "Review";


        [DataMember]
        public Guid AnalysisSessionId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string CreateByUser { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public Guid ExamId { get; set; }

        //
        // password field to allow protected analysis sessions
        //
        [DataMember]
        public string Password { get; set; }


        #region IInfoBase Members

        public Guid InfoType
        {
            get { return InfoTypes.AnalysisSessionsInfo; }
        }

        public string UniqueId
        {
            get { return AnalysisSessionId.ToString(); }
        }

        public void SubscribeToChange()
        {
        }

        public void PreApply()
        {
            // save atomatically by VS framework
        }


        #endregion


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Add and remove discard handlers, so subscribers are never stored and no change
        /// notification is ever raised.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { }
            remove { }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Copies every data-member field; LastUpdated is not copied.
        /// </summary>
        public object Clone()
        {
            return new AnalysisSession { AnalysisSessionId = this.AnalysisSessionId, CreateByUser = CreateByUser, CreatedDate = this.CreatedDate, ExamId = this.ExamId, Name = this.Name, Password = this.Password };
        }

        #endregion

        /// <summary>
        /// Not a data member, so it is left out of serialization.
        /// </summary>
        public DateTime? LastUpdated { get; set; }
    }
}
