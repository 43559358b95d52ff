using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Toolbox.Utils;

#if NoNameSpaces
using DateTime = System.DateTime;
using Void = System.Void;
#else
namespace ralvaTra.Signum.Data
{
#endif

    [DataContract]
    public class LabelCombination : SignumDataBase, ISettingsInfo
    {
        private string _combinationLabelName;

        [DataMember]
        private ObservableCollection<LabelCombinationItem> _items;

        public override string ToString()
        {
            return "LabelCombination: " + this.CombinationLabelName;
        }

        [DataMember]
        public string CombinationLabelName
        {
            get => _combinationLabelName;
            set
            {
                if (_combinationLabelName != value)
                {
                    _combinationLabelName = value;
                    _SendPropertyChanged(nameof(CombinationLabelName));
                    if (this.Items != null)
                    {
                        foreach (LabelCombinationItem l in this.Items)
                        {
                            l.CombinationLabelName = value;
                        }
                    }
                }
            }
        }

        public LabelCombination(string combinationLabelName, IEnumerable<LabelCombinationItem> items)
        {
            this.CombinationLabelName = combinationLabelName;
            if (items is null)
            {
                _items = new ObservableCollection<LabelCombinationItem>();
            }
            else
            {
                _items = new ObservableCollection<LabelCombinationItem>(items);
            }
        }

        public LabelCombination(string combinationLabelName)
        {
            _combinationLabelName = combinationLabelName;
            _items = new ObservableCollection<LabelCombinationItem>();
        }

        public ObservableCollection<LabelCombinationItem> Items => _items;

        public void AddOrUpdate(LabelCombinationItem item)
        {
            item.CombinationLabelName = CombinationLabelName;

            LabelCombinationItem i = _items.FirstOrDefault(x => x.Equals(item));

            if (i != null)
            {
                i.Weight = item.Weight;
            }
            else
            {
                _items.Add(item);

            }
        }

        public void SetAllWeights(double value)
        {
            foreach (LabelCombinationItem l in _items)
            {
                l.Weight = value;
            }
        }

        #region ISettingsInfo

        public Guid InfoType => InfoTypes.LabelCombinationInfo;

        public string UniqueId => string.Join("_", Items.Select((LabelCombinationItem l) => l.LabelName));

        public string Name => CombinationLabelName;

        public override void SubscribeToChange()
        {
            return;
        }

        public void PreApply() { }

        #endregion ISettingsInfo

        public override object Duplicate()
        {
            LabelCombination ret = base.Duplicate() as LabelCombination;
            ret.Items.Clear();
            foreach (LabelCombinationItem li in this.Items)
            {
                ret.Items.Add(li.Duplicate() as LabelCombinationItem);
            }
            return ret;
        }
        public override bool Equals(object obj)
        {
            LabelCombination other = obj as LabelCombination;

            if (other is null)
                return false;

            if (object.ReferenceEquals(this, other))
                return true;

            if (this.GetType() != other.GetType())
                return false;

            if (!Tools.IsEqualHelper(this._combinationLabelName, other._combinationLabelName))
                return false;

            if (!Tools.IsEqualHelper(this.Items?.OrderBy(lci => lci.CombinationLabelName).ThenBy(lci => lci.Name).ToList(),
                                     other.Items?.OrderBy(lci => lci.CombinationLabelName).ThenBy(lci => lci.Name).ToList()))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public DateTime? LastUpdated { get; set; }
    } // End class LabelCombination
#if NoNameSpaces
#else
} 
#endif
