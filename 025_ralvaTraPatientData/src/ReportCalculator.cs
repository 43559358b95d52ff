/*
 * Defines a PatManModel entity keyed by a required string id, with a flag, an optional string
 * Object and a last-changed time. It also holds an in-memory array of ReportField objects that the
 * model does not map. Each scalar setter wraps its assignment in ReportPropertyChanging and
 * ReportPropertyChanged so the change tracker sees it. The ISyncable members adapt the entity for
 * syncing: LastUpdated is a nullable view of LastChanged, and UniqueId is computed from the string
 * key, never stored.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    [EdmEntityTypeAttribute(NamespaceName = "ralvaTra.Patient.Data.PatManModel", Name = "ReportCalculator")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class ReportCalculator : EntityObject, ISyncable
    {
        /// <summary>
        /// Create a new ReportCalculator object.
        /// </summary>
        /// <param name="reportCalculatorId">Initial value of the ReportCalculatorId property.</param>
        /// <param name="forExtraFields">Initial value of the ForExtraFields property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static ReportCalculator CreateReportCalculator(global::System.String reportCalculatorId, global::System.Boolean forExtraFields, global::System.DateTime lastChanged)
        {
            // The initializer runs the setters in order, so a null reportCalculatorId is rejected
            // by SetValidValue. Object is left null, which its IsNullable=true mapping allows.
            return new ReportCalculator {ReportCalculatorId = reportCalculatorId, ForExtraFields = forExtraFields, LastChanged = lastChanged};
        }
        #region Primitive Properties

        private global::System.String _ReportCalculatorId;
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String ReportCalculatorId
        {
            get
            {
                return _ReportCalculatorId;
            }
            set
            {
                // Only the key setter compares first, so re-assigning an equal id raises no
                // events. The other setters report a change on every assignment, even when the
                // value is equal.
                if (_ReportCalculatorId != value)
                {
                    ReportPropertyChanging("ReportCalculatorId");
                    _ReportCalculatorId = StructuralObject.SetValidValue(value, false, "ReportCalculatorId");
                    ReportPropertyChanged("ReportCalculatorId");
                }
            }
        }

        private global::System.Boolean _ForExtraFields;
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Boolean ForExtraFields
        {
            get
            {
                return _ForExtraFields;
            }
            set
            {
                ReportPropertyChanging("ForExtraFields");
                _ForExtraFields = StructuralObject.SetValidValue(value, "ForExtraFields");
                ReportPropertyChanged("ForExtraFields");
            }
        }
        
        private global::System.String _Object;
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.String Object
        {
            get
            {
                return _Object;
            }
            set
            {
                ReportPropertyChanging("Object");
                // Passing true lets Object be null. For the key, false makes SetValidValue throw
                // on null.
                _Object = StructuralObject.SetValidValue(value, true, "Object");
                ReportPropertyChanged("Object");
            }
        }

        private global::System.DateTime _LastChanged;
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastChanged
        {
            get
            {
                return _LastChanged;
            }
            set
            {
                ReportPropertyChanging("LastChanged");
                _LastChanged = StructuralObject.SetValidValue(value, "LastChanged");
                ReportPropertyChanged("LastChanged");
            }
        }

        /// <summary>
        /// The array carries no EDM or DataMember attributes, and its setter sends no
        /// notifications. It is therefore not persisted, not tracked, and not written by
        /// data-contract serialization.
        /// </summary>
        private ReportField[] _reportFields;
        public ReportField[] ReportFields
        {
            get
            {
                return _reportFields;
            }
            set
            {
                _reportFields = value;
            }
        }

        #endregion

        #region ISyncable
        
        public DateTime? LastUpdated
        {
            get { return LastChanged; }
            // A null value is replaced by the fixed fallback date built here, because LastChanged
            // is non-nullable. The getter therefore never returns null.
            set { LastChanged = value.GetValueOrDefault(new DateTime(1900, 1, 1)); }
        }

        public Guid UniqueId
        {
           get
           {
               // A 128-bit MD5 digest of the UTF-8 id gives the same Guid on every runtime and
               // platform, and fills all 16 bytes.
               using (var md5 = MD5.Create())
               {
                   // Equal ids give equal Guids. A ReportField whose ReportFieldId has the same
                   // text hashes the same bytes and gets the same UniqueId. A null
                   // ReportCalculatorId makes GetBytes throw.
                   var tail = md5.ComputeHash(Encoding.UTF8.GetBytes(ReportCalculatorId));
                   return new Guid(tail);
               }
           }
           set
           {
               // The Guid is derived from the key on every read, so assigning it is refused.
               throw new NotSupportedException();
           }
        }
        
        #endregion

    }
}
