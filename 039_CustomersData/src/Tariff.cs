/*
 * Holds a list of TariffItem rows and prices an operation from them. GetOperationCost keeps the
 * rows of one type id that cover the channel count, costs each row for the given hours and video
 * flag, and returns the cheapest. The list is exposed as a mutable ICollection, and the
 * TariffItems array is its only serialized member.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Customers.Data
{
    [DataContract]
    public class Tariff : global::System.Collections.Generic.ICollection<TariffItem>
    {
        /// <summary>
        /// The TariffItems setter replaces this list wholesale. DataContractSerializer skips field
        /// initializers, so on deserialization that setter is what fills the list. The getter
        /// returns a copy, so editing that array leaves the tariff unchanged.
        /// </summary>
        private global::System.Collections.Generic.List<TariffItem> _items = new global::System.Collections.Generic.List<TariffItem>();

        public Tariff()
        {
        }

        public Tariff(global::System.Collections.Generic.IEnumerable<TariffItem> tariffItems)
        {
            this.TariffItems = tariffItems.ToArray();
        }

        [DataMember]
        public TariffItem[] TariffItems
        {
            get { return this._items.ToArray(); }
            set { this._items = value.ToList(); }
        }

        /// <summary>
        /// Example: BasePrice 100, BaseDuration 2, ExtraTime 1, ExtraTimePrice 30 and video
        /// premiums 20 and 10, with hours 3.5 and video, give 100 + 20 + ceil(1.5 / 1) * (30 + 10)
        /// = 200. At 2 hours or less the cost is 120.
        /// </summary>
        public int GetOperationCost(int operationTypeId, double hours, int channels, bool video)
        {
            // Throws when no row of this type reaches the channel count and none is unlimited
            // (MaxChannels 0). After this check the Min below always has a row. If no row has the
            // type at all, Max throws InvalidOperationException on the empty sequence.
            if (channels > this.Where(t => t.TariffItemTypeId == operationTypeId).Max(t => t.MaxChannels) &&
                this.Count(t => t.TariffItemTypeId == operationTypeId && t.MaxChannels == 0) == 0)
            {
                throw new global::System.InvalidOperationException("SeizureDetectionNotSupportedForLargeExamsString");
            }
            
            return this.Where(t => t.TariffItemTypeId == operationTypeId && (t.MaxChannels >= channels || t.MaxChannels == 0))
                       .Select(t => t.BasePrice + (video ? t.VideoBasePremium : 0) + (int)global::System.Math.Ceiling(global::System.Math.Max(hours - t.BaseDuration, 0) / t.ExtraTime) * (t.ExtraTimePrice + (video ? t.VideoExtraTimePremium : 0)))
                       .Min();
        }

        public void Add(TariffItem item)
        {
            this._items.Add(item);
        }

        public void Clear()
        {
            this._items.RemoveAll(i => true);
        }

        public bool Contains(TariffItem item)
        {
            // Uses == on TariffItem, which defines no operator, so only the same instance counts
            // and an equal-valued copy does not.
            return this._items.Count(i => i == item) > 0;
        }

        public void CopyTo(TariffItem[] array, int arrayIndex)
        {
            this._items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return this._items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(TariffItem item)
        {
            return this._items.Remove(item);
        }

        public global::System.Collections.Generic.IEnumerator<TariffItem> GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
        {
            return this._items.GetEnumerator();
        }
    }
}
