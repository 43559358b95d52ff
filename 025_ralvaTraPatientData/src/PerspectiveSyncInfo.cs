using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Класс для сериализации данных о Перспективе
    /// </summary>
    [DataContract]
    public class PerspectiveSyncInfo
    {
        /// <summary>
        /// ИД Перспективы
        /// </summary>
        [DataMember]
        public Guid PerspectiveId { get; set; }
        /// <summary>
        /// Time of the last configuration sync for this perspective, serialized with the other
        /// members.
        /// </summary>
        [DataMember]
        public DateTime LastConfigSync { get; set; }
        /// <summary>
        /// Имя Перспективы
        /// </summary>
        [DataMember]
        public string PerspectiveName { get; set; }
    }
}
