/*
 * One priced tariff row, serializable both as a DataContract through its properties and by field
 * through Serializable. GetOperationCost in Tariff selects rows by TariffItemTypeId and
 * MaxChannels. It charges BasePrice for the first BaseDuration, then ExtraTimePrice for each
 * started ExtraTime block beyond that, and adds the video premiums when video is set.
 * CreateTariffItem is the one-call way to build a fully filled row.
 */
using System.Runtime.Serialization;

namespace Customers.Data
{
    [global::System.Serializable]
    [DataContract]
    public class TariffItem
    {
        /// <summary>
        /// The type object and TariffItemTypeId are stored separately. CreateTariffItem sets them
        /// consistently, but the setters do not keep them in step, and GetOperationCost matches on
        /// the id alone.
        /// </summary>
        private TariffItemType _TariffItemType;
        private int _TariffItemTypeId;
        private string _TariffItemName;
        private int _MaxChannels;
        private int _BaseDuration;
        private int _ExtraTime;
        private int _BasePrice;
        private int _ExtraTimePrice;
        private int _VideoBasePremium;
        private int _VideoExtraTimePremium;

        /// <summary>
        /// Reads the id from tariffItemType, so a null tariffItemType throws
        /// NullReferenceException.
        /// </summary>
        public static TariffItem CreateTariffItem(TariffItemType tariffItemType, global::System.String tariffItemName, global::System.Int32 maxChannels, global::System.Int32 baseDuration, global::System.Int32 extraTime, global::System.Int32 basePrice, global::System.Int32 extraTimePrice, global::System.Int32 videoBasePremium, global::System.Int32 videoExtraTimePremium)
        {
            return new TariffItem
                {
                    TariffItemTypeId = tariffItemType.TariffItemTypeId,
                    TariffItemType = tariffItemType,
                    TariffItemName = tariffItemName,
                    MaxChannels = maxChannels,
                    BaseDuration = baseDuration,
                    ExtraTime = extraTime,
                    BasePrice = basePrice,
                    ExtraTimePrice = extraTimePrice,
                    VideoBasePremium = videoBasePremium,
                    VideoExtraTimePremium = videoExtraTimePremium
                };
        }

        [DataMember]
        public TariffItemType TariffItemType
        {
            get { return this._TariffItemType; }
            set { this._TariffItemType = value; }
        }

        [DataMember]
        public global::System.Int32 TariffItemTypeId
        {
            get { return this._TariffItemTypeId; }
            // The inequality check only skips a same-value write and has no other effect; the
            // other setters follow the same pattern.
            set
            {
                if (this._TariffItemTypeId != value)
                {
                    this._TariffItemTypeId = value;
                }
            }
        }

        [DataMember]
        public global::System.String TariffItemName
        {
            get { return this._TariffItemName; }
            set
            {
                if (this._TariffItemName != value)
                {
                    this._TariffItemName = value;
                }
            }
        }

        /// <summary>
        /// 0 means no channel limit in GetOperationCost; any other value covers channel counts up
        /// to and including it.
        /// </summary>
        [DataMember]
        public global::System.Int32 MaxChannels
        {
            get { return this._MaxChannels; }
            set
            {
                if (this._MaxChannels != value)
                {
                    this._MaxChannels = value;
                }
            }
        }

        /// <summary>
        /// Length covered by BasePrice, in the same unit as the hours passed to GetOperationCost.
        /// It is an int, while hours is a double.
        /// </summary>
        [DataMember]
        public global::System.Int32 BaseDuration
        {
            get { return this._BaseDuration; }
            set
            {
                if (this._BaseDuration != value)
                {
                    this._BaseDuration = value;
                }
            }
        }

        /// <summary>
        /// Length of one extra block. The time beyond BaseDuration is rounded up to whole blocks,
        /// so 1.5 over with ExtraTime 1 gives 2 blocks and with ExtraTime 2 gives 1.
        /// </summary>
        [DataMember]
        public global::System.Int32 ExtraTime
        {
            get { return this._ExtraTime; }
            set
            {
                if (this._ExtraTime != value)
                {
                    this._ExtraTime = value;
                }
            }
        }

        [DataMember]
        public global::System.Int32 BasePrice
        {
            get { return this._BasePrice; }
            set
            {
                if (this._BasePrice != value)
                {
                    this._BasePrice = value;
                }
            }
        }

        /// <summary>
        /// Charged once per started extra block.
        /// </summary>
        [DataMember]
        public global::System.Int32 ExtraTimePrice
        {
            get { return this._ExtraTimePrice; }
            set
            {
                if (this._ExtraTimePrice != value)
                {
                    this._ExtraTimePrice = value;
                }
            }
        }

        /// <summary>
        /// Added once to BasePrice, only when video is true.
        /// </summary>
        [DataMember]
        public global::System.Int32 VideoBasePremium
        {
            get { return this._VideoBasePremium; }
            set
            {
                if (this._VideoBasePremium != value)
                {
                    this._VideoBasePremium = value;
                }
            }
        }

        /// <summary>
        /// Added to each extra block's price, only when video is true, so it grows with the block
        /// count.
        /// </summary>
        [DataMember]
        public global::System.Int32 VideoExtraTimePremium
        {
            get { return this._VideoExtraTimePremium; }
            set
            {
                if (this._VideoExtraTimePremium != value)
                {
                    this._VideoExtraTimePremium = value;
                }
            }
        }
    }
}
