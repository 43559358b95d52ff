/*
 * Defines a named, serializable photic program made of ordered items, each holding a frequency,
 * duration and intensity. AddPhoticProgramItem validates and numbers new items. SubscribeToChange
 * wires item and collection events so that any item edit or list change raises a change
 * notification on the program. Identity comes from the UniqueId string, which PhoticProgramId and
 * the ISyncable id parse as a Guid; equality also compares name, timestamp and items in sequence
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    class PhoticBase 
    {
    }
    
    [DataContract]
    public class PhoticProgram : SignumDataBase, ISettingsInfo, INamedInfo, ISyncable
    {
        
        public override string ToString()
        {
            return "PhoticProgram: " + Name; 
        }

        /// <summary>
        /// Parses UniqueId on each read. It throws when UniqueId is null or is not Guid text, as
        /// after the parameterless constructor until UniqueId is set.
        /// </summary>
        public Guid PhoticProgramId
        {
            get { return new Guid(UniqueId);}
        }

        /// <summary>
        /// The private field is the data member, so deserialization fills it directly without
        /// raising the Name change notification.
        /// </summary>
        [DataMember]
        private string _name;
        public string Name
        {
            get { return _name;}
            set
            {
                _name = value;
                _SendPropertyChanged("Name");
            }
        }

        [DataMember]
        private ObservableCollection<PhoticProgramItem> _items = new ObservableCollection<PhoticProgramItem>();
        public ObservableCollection<PhoticProgramItem> Items { get { return _items;}
            set
            {
                _items = value;
                _SendPropertyChanged("Items");
            }
        }

       
        public PhoticProgram() { ;}
        public PhoticProgram(string name) : this()
        {
            Name = name;
            UniqueId = Guid.NewGuid().ToString();
            
        }
        public PhoticProgram(string name, Guid id)
            : this()
        {
            Name = name;
            UniqueId = id.ToString(); ;

        }
        public void AddPhoticProgramItem(int frequency, int duration, int intensity)
        {
            // Frequency 0 marks a pause. Only pauses have a duration cap here; duration and
            // intensity are otherwise unchecked.
            if (frequency < 0 || frequency > 60)
            {
                throw new ArgumentException("Frequency must be in the range 0 - 60 Hz");
            }
            if (frequency == 0 && duration > 60) // pause is longer than 60 seconds not supported
            {
                throw new NotSupportedException("Pauses cannot be longer than 60 seconds");
            }

            PhoticProgramItem lastProgItem = Items.LastOrDefault();
            // The next order is the larger of the item count and the last item's order plus one.
            // With orders 0, 1, 5 the count is 3, but 5 >= 3, so the new item gets 6. Only the
            // last item is consulted.
            int seqNum = Items.Count;
            if (lastProgItem != null && lastProgItem.SequenceOrder >= seqNum)
            {
                seqNum = lastProgItem.SequenceOrder + 1;
            }
            Items.Add(new PhoticProgramItem(frequency,duration,seqNum,intensity));
        }
        
        /// <summary>
        /// Subscriptions attach to the Items collection present at call time; a collection assigned
        /// through the Items setter afterwards is not hooked.
        /// </summary>
        public override void SubscribeToChange()
        {
            foreach (PhoticProgramItem item in Items)
            {
                item.PropertyChanged += _ItemPropertyChanged;
                item.SubscribeToChange();
            }

            Items.CollectionChanged += _ItemsCollectionChanged;
        }
        private void _ItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach(PhoticProgramItem item in e.NewItems)
                {

                    if (item != null)
                        item.PropertyChanged += _ItemPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (PhoticProgramItem item in e.OldItems)
                {
                    if (item != null)
                        item.PropertyChanged -= _ItemPropertyChanged;
                }
            }
            // List changes are reported under the name PhoticProgram, while edits inside an item
            // are reported as Items.
            _SendPropertyChanged("PhoticProgram");
        }

        public void PreApply()
        {

        }

        public Guid InfoType
        {
            get { return InfoTypes.PhoticProgram; }
        }

        [DataMember]
        public string UniqueId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        private DateTime? _lastUpdated;
        public DateTime? LastUpdated
        {
            get { return _lastUpdated; }
            set { _lastUpdated = value; }
        }

        Guid ISyncable.UniqueId
        {
            get { return new Guid(UniqueId);}
            set { throw new NotImplementedException();}
        }

        private void _ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
                _SendPropertyChanged("Items");
            
        }
        public override bool Equals(object obj)
        {
            PhoticProgram other = obj as PhoticProgram;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            if (!PhoticProgramId.Equals(other.PhoticProgramId)
                ||!Tools.IsEqualHelper(_name, other.Name)
                || LastUpdated != other.LastUpdated)
            {
                return false;
            }
            // Items are sorted by SequenceOrder before comparing, so two programs holding the same
            // items in a different collection order are equal.
            List<PhoticProgramItem> lhs = _items?.OrderBy(ppi => ppi.SequenceOrder).ToList();
            List<PhoticProgramItem> rhs = other._items?.OrderBy(ppi => ppi.SequenceOrder).ToList();
            
            if (!Tools.IsEqualHelper(lhs, rhs))
            {
                return false;
            }
            
            return true;
        }

        public override int GetHashCode()
        {
            // Hashes only the id, which equal programs always share, so it stays consistent with
            // Equals.
            return PhoticProgramId.GetHashCode();
        }
    }
}
