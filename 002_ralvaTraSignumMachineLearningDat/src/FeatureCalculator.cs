/*
 * Maps a feature calculator for Entity Framework: a Guid key plus required name, assembly, type,
 * description and parameters strings and an integer version. Beyond the mapped properties it
 * offers a fixed relative folder name and a method that builds a file name from the assembly name
 * and the key. Mapped setters run the Changing hook, ReportPropertyChanging, the store through
 * SetValidValue, ReportPropertyChanged and the Changed hook in that order, so the object context
 * sees every edit. Only the key setter skips work when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.MachineLearning.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "SVMModel", Name = "FeatureCalculator")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public partial class FeatureCalculator : EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new FeatureCalculator object.
        /// </summary>
        /// <param name="featureCalculatorId">Initial value of the FeatureCalculatorId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="featureCalculatorAssembly">Initial value of the FeatureCalculatorAssembly property.</param>
        /// <param name="featureCalculatorType">Initial value of the FeatureCalculatorType property.</param>
        /// <param name="description">Initial value of the Description property.</param>
        /// <param name="parameters">Initial value of the Parameters property.</param>
        /// <param name="version">Initial value of the Version property.</param>
        public static FeatureCalculator CreateFeatureCalculator(global::System.Guid featureCalculatorId, global::System.String name, global::System.String featureCalculatorAssembly, global::System.String featureCalculatorType, global::System.String description, global::System.String parameters, global::System.Int32 version)
        {
            // Every string argument passes through a setter that rejects null, so all five strings
            // must be non-null for the factory to return; version is a plain int.
            FeatureCalculator featureCalculator = new FeatureCalculator();
            featureCalculator.FeatureCalculatorId = featureCalculatorId;
            featureCalculator.Name = name;
            featureCalculator.FeatureCalculatorAssembly = featureCalculatorAssembly;
            featureCalculator.FeatureCalculatorType = featureCalculatorType;
            featureCalculator.Description = description;
            featureCalculator.Parameters = parameters;
            featureCalculator.Version = version;
            return featureCalculator;
        }

        #endregion

        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid FeatureCalculatorId
        {
            get
            {
                return _FeatureCalculatorId;
            }
            set
            {
                // Key guard: assigning the same Guid does nothing, so no notifications or hooks
                // run.
                if (_FeatureCalculatorId != value)
                {
                    OnFeatureCalculatorIdChanging(value);
                    ReportPropertyChanging("FeatureCalculatorId");
                    _FeatureCalculatorId = StructuralObject.SetValidValue(value, "FeatureCalculatorId");
                    ReportPropertyChanged("FeatureCalculatorId");
                    OnFeatureCalculatorIdChanged();
                }
            }
        }
        /// <summary>
        /// The key also feeds GetFeatureCalculatorAssemblyFileName, so changing it changes the file
        /// name that method returns.
        /// </summary>
        private global::System.Guid _FeatureCalculatorId;
        /// <summary>
        /// Partial hooks; an implementation elsewhere in this partial class can react to key
        /// changes, and without one the calls do nothing.
        /// </summary>
        partial void OnFeatureCalculatorIdChanging(global::System.Guid value);
        partial void OnFeatureCalculatorIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // The false argument makes Name non-nullable; SetValidValue throws on null rather
                // than storing it.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        /// <summary>
        /// String backing fields start null until set, so an instance created with new rather than
        /// the factory has null strings.
        /// </summary>
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String FeatureCalculatorAssembly
        {
            get
            {
                return _FeatureCalculatorAssembly;
            }
            set
            {
                // The Changing hook runs before anything is stored, so it sees the new value while
                // the old one is still held.
                OnFeatureCalculatorAssemblyChanging(value);
                ReportPropertyChanging("FeatureCalculatorAssembly");
                // Same non-null rule as Name; this value forms the leading part of the file name
                // built below.
                _FeatureCalculatorAssembly = StructuralObject.SetValidValue(value, false, "FeatureCalculatorAssembly");
                ReportPropertyChanged("FeatureCalculatorAssembly");
                OnFeatureCalculatorAssemblyChanged();
            }
        }
        private global::System.String _FeatureCalculatorAssembly;
        partial void OnFeatureCalculatorAssemblyChanging(global::System.String value);
        partial void OnFeatureCalculatorAssemblyChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String FeatureCalculatorType
        {
            get
            {
                return _FeatureCalculatorType;
            }
            set
            {
                OnFeatureCalculatorTypeChanging(value);
                ReportPropertyChanging("FeatureCalculatorType");
                // The type name is held as a required string; this class neither loads nor checks
                // it.
                _FeatureCalculatorType = StructuralObject.SetValidValue(value, false, "FeatureCalculatorType");
                ReportPropertyChanged("FeatureCalculatorType");
                OnFeatureCalculatorTypeChanged();
            }
        }
        private global::System.String _FeatureCalculatorType;
        partial void OnFeatureCalculatorTypeChanging(global::System.String value);
        partial void OnFeatureCalculatorTypeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                OnDescriptionChanging(value);
                ReportPropertyChanging("Description");
                // Description follows the same non-null rule as the other strings.
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
                OnDescriptionChanged();
            }
        }
        private global::System.String _Description;
        partial void OnDescriptionChanging(global::System.String value);
        partial void OnDescriptionChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.String Parameters
        {
            get
            {
                return _Parameters;
            }
            set
            {
                OnParametersChanging(value);
                ReportPropertyChanging("Parameters");
                // Parameters is one required string that this class stores without parsing.
                _Parameters = StructuralObject.SetValidValue(value, false, "Parameters");
                ReportPropertyChanged("Parameters");
                OnParametersChanged();
            }
        }
        private global::System.String _Parameters;
        partial void OnParametersChanging(global::System.String value);
        partial void OnParametersChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Int32 Version
        {
            get
            {
                return _Version;
            }
            set
            {
                OnVersionChanging(value);
                ReportPropertyChanging("Version");
                // Version has no equality guard, so each assignment reports a change; nothing in
                // this class increments it.
                _Version = StructuralObject.SetValidValue(value, "Version");
                ReportPropertyChanged("Version");
                OnVersionChanged();
            }
        }
        /// <summary>
        /// Version backing field; it is 0 until assigned.
        /// </summary>
        private global::System.Int32 _Version;
        partial void OnVersionChanging(global::System.Int32 value);
        partial void OnVersionChanged();

        #endregion

        public static string FeatureCalculatorPath
        {
            // Returns the same relative folder name on every call; this class never joins it to
            // the file name, so callers must combine the two themselves.
            get { return @"FeatureCalculators"; }
        }

        public string GetFeatureCalculatorAssemblyFileName()
        {
            // Joins the assembly name, an underscore, the Guid in its default lowercase hyphenated
            // form, and .dll. For example, assembly Calc with key
            // D4A1F2E7-C2FD-4702-A23B-FCEF4CFCD6A5 gives
            // Calc_d4a1f2e7-c2fd-4702-a23b-fcef4cfcd6a5.dll. Including the key keeps apart the
            // files of calculators that share an assembly name.
            return FeatureCalculatorAssembly + "_" + FeatureCalculatorId + ".dll";
        }
    }
}
