/*
 * Defines an Entity Framework entity for the Abnormality type of the PatManModel conceptual model,
 * identified by the composite key AbnormalityIndex plus ImpressionId. CreateAbnormality builds a
 * detached instance by assigning both key parts and the four required integers, and leaves the
 * nullable Description at null. Every setter brackets its field write with ReportPropertyChanging
 * and ReportPropertyChanged, so an object context's change tracker and any PropertyChanging or
 * PropertyChanged listeners observe the edit. The two key setters do this only when the new value
 * differs from the stored one, while the other setters report every assignment.
 */
using System;
using System.ComponentModel;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Abnormality")]
    [Serializable()]
    public class Abnormality : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Abnormality object.
        /// </summary>
        /// <param name="abnormalityIndex">Initial value of the AbnormalityIndex property.</param>
        /// <param name="impressionId">Initial value of the ImpressionId property.</param>
        /// <param name="abnormality1">Initial value of the Abnormality1 property.</param>
        /// <param name="prevalence">Initial value of the Prevalence property.</param>
        /// <param name="wakefulness">Initial value of the Wakefulness property.</param>
        /// <param name="location">Initial value of the Location property.</param>
        public static Abnormality CreateAbnormality(int abnormalityIndex, global::System.Guid impressionId, int abnormality1, int prevalence, int wakefulness, int location)
        {
            // The parameterless constructor leaves both key fields at their defaults, 0 and
            // Guid.Empty, and the object belongs to no context yet, so the notifications fired by
            // the assignments below reach no change tracker.
            Abnormality abnormality = new Abnormality();
            // Example: passing 0 matches the field's default of 0, so the key setter's equality
            // guard skips the notification pair and the field simply stays 0; passing 5 runs the
            // full setter.
            abnormality.AbnormalityIndex = abnormalityIndex;
            abnormality.ImpressionId = impressionId;
            abnormality.Abnormality1 = abnormality1;
            abnormality.Prevalence = prevalence;
            abnormality.Wakefulness = wakefulness;
            // Description is not a parameter because it is the only property declared nullable; it
            // stays null until a caller sets it.
            abnormality.Location = location;
            return abnormality;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int AbnormalityIndex
        {
            get
            {
                return this._AbnormalityIndex;
            }
            set
            {
                // Key parts are compared before anything is reported, so reassigning the current
                // value is silent and only a real change of identity goes through
                // ReportPropertyChanging and ReportPropertyChanged.
                if (this._AbnormalityIndex != value)
                {
                    this.ReportPropertyChanging("AbnormalityIndex");
                    this._AbnormalityIndex = StructuralObject.SetValidValue(value, "AbnormalityIndex");
                    this.ReportPropertyChanged("AbnormalityIndex");
                }
            }
        }
        private int _AbnormalityIndex;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ImpressionId
        {
            get
            {
                return this._ImpressionId;
            }
            set
            {
                if (this._ImpressionId != value)
                {
                    // Same guarded pattern as AbnormalityIndex, because ImpressionId is the other
                    // half of the composite key and both must match for two instances to be the
                    // same entity.
                    this.ReportPropertyChanging("ImpressionId");
                    this._ImpressionId = StructuralObject.SetValidValue(value, "ImpressionId");
                    this.ReportPropertyChanged("ImpressionId");
                }
            }
        }
        private global::System.Guid _ImpressionId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Abnormality1
        {
            get
            {
                return this._Abnormality1;
            }
            set
            {
                // Non-key setters have no equality guard, so assigning Abnormality1 its current
                // value still raises both notifications. Changing is reported before the write so
                // listeners still see the old value, and Changed after it so they see the new one.
                this.ReportPropertyChanging("Abnormality1");
                this._Abnormality1 = StructuralObject.SetValidValue(value, "Abnormality1");
                this.ReportPropertyChanged("Abnormality1");
            }
        }
        private int _Abnormality1;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Prevalence
        {
            get
            {
                return this._Prevalence;
            }
            set
            {
                this.ReportPropertyChanging("Prevalence");
                this._Prevalence = StructuralObject.SetValidValue(value, "Prevalence");
                this.ReportPropertyChanged("Prevalence");
            }
        }
        private int _Prevalence;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Wakefulness
        {
            get
            {
                return this._Wakefulness;
            }
            set
            {
                this.ReportPropertyChanging("Wakefulness");
                this._Wakefulness = StructuralObject.SetValidValue(value, "Wakefulness");
                this.ReportPropertyChanged("Wakefulness");
            }
        }
        private int _Wakefulness;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Location
        {
            get
            {
                return this._Location;
            }
            set
            {
                this.ReportPropertyChanging("Location");
                this._Location = StructuralObject.SetValidValue(value, "Location");
                this.ReportPropertyChanged("Location");
            }
        }
        private int _Location;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                // The true argument declares Description nullable, so SetValidValue accepts null
                // here, unlike the string properties of other entities that pass false.
                this._Description = StructuralObject.SetValidValue(value, true, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        private string _Description;

        #endregion
    
    
    }
}
