/*
 * Converts between points in time and pairs of a whole step index and a column within that step,
 * measured from the block's StartTime. A step lasts BaseDenominator / baseDatabaseDenominator
 * seconds and is split into BaseNumerator equal columns. DataIdFromDateTime and GetDateTime are
 * near inverses, but the column is truncated. The class is an Entity Framework entity, so each
 * property setter reports changes to the EntityObject change tracking.
 */
namespace ralvaTra.Signum.Server.Data {
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using Toolbox.Utils;

    
    [EdmEntityTypeAttribute(NamespaceName="SignumFENVEZADataModel", Name="Datablock")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Datablock : EntityObject {
        
        private System.Guid _DatablockId;

        private System.DateTime _StartTime;

        private int _BaseDenominator;

        private int _BaseNumerator;


        /// <summary>
        /// Example with BaseDenominator 2, baseDatabaseDenominator 1 and BaseNumerator 4: a step is
        /// 2 s and a column is 0.5 s. A time 5.3 s after StartTime gives step 2 (5.3 / 2,
        /// truncated). The remainder is 1.3 s, so the column is 2 (1.3 / 0.5 = 2.6, truncated).
        /// Times before StartTime give negative results, because the casts truncate toward zero.
        /// </summary>
        public int DataIdFromDateTime(DateTime time, int baseDatabaseDenominator, out short sampleColumn)
        {
            double factor = (double)BaseDenominator / baseDatabaseDenominator;
            double timeDiff = (time - StartTime).TotalSeconds;

            // The index is computed in decimal from ticks, so the product stays exact and a time
            // exactly on a step boundary lands in that step instead of one below. A
            // BaseDenominator of zero throws here.
            int DataIdNetSample = (int)((decimal)(time - StartTime).Ticks * baseDatabaseDenominator
                / ((decimal)BaseDenominator * TimeSpan.TicksPerSecond));

            // This is the length of one column in seconds: the step length divided by
            // BaseNumerator.
            var decimalFactor = factor / (double)BaseNumerator;

            double rem = timeDiff - (DataIdNetSample * factor);

            sampleColumn = (short)(rem / decimalFactor);

            return DataIdNetSample;
        }

        /// <summary>
        /// Same step index as the overload above, with the column discarded.
        /// </summary>
        public int DataIdFromDateTime(DateTime time, int baseDatabaseDenominator)
        {
            short _;
            return DataIdFromDateTime(time, baseDatabaseDenominator, out _);
        }

        /// <summary>
        /// Steps per second, rounded half up. Example: BaseDenominator 1 and
        /// baseDatabaseDenominator 256 give 256, and a value of 0.5 becomes 1.
        /// </summary>
        public int DataIdPerSecond(int baseDatabaseDenominator)
        {
            double factor = (double)BaseDenominator / baseDatabaseDenominator;
            double dataIdsPerSecond = 1 / factor;
            return (int)(dataIdsPerSecond + 0.5);
        }

        /// <summary>
        /// This is the inverse of DataIdFromDateTime: the start of step dataId plus sampleColumn
        /// column lengths, in seconds, added to StartTime. With the numbers above, (2, 2) gives 4 +
        /// 2 × 0.5 = 5.0 s, the start of the column that held 5.3 s.
        /// </summary>
        public DateTime GetDateTime(int dataId, short sampleColumn, int baseDatabaseDenominator)
        {
            double factor = (double)BaseDenominator / baseDatabaseDenominator;
            double sampleTimeBase = dataId * factor;
            double sampleRest = factor / BaseNumerator;
            double reminder = sampleColumn * sampleRest;

            return StartTime.Add((sampleTimeBase + reminder).FromSeconds());
        }

        /// <summary>
        /// Create a new Datablock object.
        /// </summary>
        public static Datablock CreateDatablock(global::System.Guid datablockId, global::System.DateTime startTime, int baseDenominator, int baseNumerator) {
            // Sets the key and all three timing values that the conversion methods read.
            return new Datablock() {
                DatablockId = datablockId,
                StartTime = startTime,
                BaseDenominator = baseDenominator,
                BaseNumerator = baseNumerator
            };
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public global::System.Guid DatablockId {
            get {
                return this._DatablockId;
            }
            set {
                // Change notifications for the key fire only when the value actually differs. The
                // other setters report on every assignment.
                if ((this._DatablockId != value)) {
                    this.ReportPropertyChanging("DatablockId");
                    this._DatablockId = StructuralObject.SetValidValue(value, "DatablockId");
                    this.ReportPropertyChanged("DatablockId");
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime StartTime {
            get {
                return this._StartTime;
            }
            set {
                this.ReportPropertyChanging("StartTime");
                this._StartTime = StructuralObject.SetValidValue(value, "StartTime");
                this.ReportPropertyChanged("StartTime");
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int BaseDenominator {
            get {
                return this._BaseDenominator;
            }
            set {
                this.ReportPropertyChanging("BaseDenominator");
                this._BaseDenominator = StructuralObject.SetValidValue(value, "BaseDenominator");
                this.ReportPropertyChanged("BaseDenominator");
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int BaseNumerator {
            get {
                return this._BaseNumerator;
            }
            set {
                this.ReportPropertyChanging("BaseNumerator");
                this._BaseNumerator = StructuralObject.SetValidValue(value, "BaseNumerator");
                this.ReportPropertyChanged("BaseNumerator");
            }
        }
    }
}
