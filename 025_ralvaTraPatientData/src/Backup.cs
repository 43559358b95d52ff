/*
 * Maps the PatManModel Backup entity onto an Entity Framework EntityObject with three required
 * columns: the BackupId key, ArchiveName and Date. CreateBackup assigns all three through the
 * setters. Each setter reports changing and changed around its store so the ObjectContext can
 * track edits.
 */
using System;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.EntityClient;
using System.Xml.Serialization;
using System.Runtime.Serialization;
namespace ralvaTra.Patient.Data
{
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Backup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Backup : EntityObject
    {
        /// <summary>
        /// A null archiveName throws in the ArchiveName setter, so a Backup built here always
        /// carries a name.
        /// </summary>
        public static Backup CreateBackup(global::System.Guid backupId, global::System.String archiveName, global::System.DateTime date)
        {
            Backup backup = new Backup();
            backup.BackupId = backupId;
            backup.ArchiveName = archiveName;
            backup.Date = date;
            return backup;
        }
        private Guid _BackupId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid BackupId
        {
            get
            {
                return _BackupId;
            }
            set
            {
                // Guarded because BackupId is the entity key. The ArchiveName and Date setters
                // have no guard and notify on every assignment.
                if (_BackupId != value)
                {
                    ReportPropertyChanging("BackupId");
                    _BackupId = StructuralObject.SetValidValue(value, "BackupId");
                    ReportPropertyChanged("BackupId");
                }
            }
        }
        #region Simple Properties
        
        private String _ArchiveName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public String ArchiveName
        {
            get
            {
                return _ArchiveName;
            }
            set
            {
                ReportPropertyChanging("ArchiveName");
                // The false argument makes SetValidValue reject null, matching IsNullable=false on
                // the attribute.
                _ArchiveName = StructuralObject.SetValidValue(value, false, "ArchiveName");
                ReportPropertyChanged("ArchiveName");
            }
        }
        
        private DateTime _Date;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                ReportPropertyChanging("Date");
                _Date = StructuralObject.SetValidValue(value, "Date");
                ReportPropertyChanged("Date");
            }
        }

        #endregion
    
    }
}
