using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

#if NoNameSpaces
#else
namespace ralvaTra.Signum.Data
{
#endif
    /// <summary>
    /// Collection of Labels that use as key the name of the label
    /// </summary>
    [DataContract]
    public class LabelCollection : IEnumerable<Label>, ISettingsInfo
    {
        private Dictionary<string, Label> _labels = new Dictionary<string, Label>();

        public LabelCollection(IEnumerable<Label> labels)
        {
            _labels = new Dictionary<string, Label>();
            foreach (Label l in labels)
            {
                _labels.Add(l.Name.ToLower(), l);
            }
        }

        public LabelCollection()
        {
            _labels = new Dictionary<string, Label>();
        }

        public Label[] GetLabels()
        {
            return _labels.Values.ToArray();
        }

        /// <summary>
        /// Indicates if the instance has a label with a request name
        /// </summary>
        /// <param name="name">Name of the Label</param>
        /// <param name="element">If the instance has a label with a request name, the reference to that instance.</param>
        /// <returns>The reference to the Label with the specified name.</returns>
        public bool HasLabel(string name, out Label element)
        {
            element = null;
            string low = name.ToLower();

            if (_labels.ContainsKey(low))
            {
                element = _labels[low];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the reference to the Label with the specified name. Returns null if
        /// no label has the given name.
        /// </summary>
        /// <param name="name">Label Name</param>
        /// <returns>The Reference to the label or null</returns>
        public Label GetLabel(string name)
        {
            if (HasLabel(name, out Label l))
            {
                return l;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the reference to the Label with the specified name. Returns null if
        /// no label has the given name.
        /// </summary>
        /// <param name="name">Label Name</param>
        /// <returns>The Reference to the label or null</returns>
        public Label FindLabel(string name)
        {
            HasLabel(name, out Label l);
            return l;
        }

        /// <summary>
        /// Adds or replaces the given label in the instance
        /// </summary>
        /// <param name="label">Label to add or replace.</param>
        public void AddOrReplace(Label label)
        {
            _labels[label.Name.ToLower()] = label;
            _SendLabelsChanged();
        }

        /// <summary>
        /// <remarks>
        /// Private because only this instance sends the change
        /// </remarks>
        /// </summary>
        public event EventHandler<EventArgs> LabelsChanged;
        private void _SendLabelsChanged()
        {
            LabelsChanged?.Invoke(this, new EventArgs());
        }

        public IEnumerator GetEnumerator()
        {
            return _labels.Values.GetEnumerator();
        }

        #region ISettingsInfo

        public Guid InfoType => InfoTypes.LabelInfo;

        public string UniqueId => "LabelCollection";

        public string Name => null;

        public void SubscribeToChange() { }

        public void PreApply() { }

        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public object Clone()
        {
            LabelCollection ret = new LabelCollection();
            lock(_labels)
            {
                foreach (KeyValuePair<string, Label> kvp in _labels)
                {
                    ret.Add(kvp.Value.Clone() as Label);
                }
            }
            ret.SampleSize = this.SampleSize;
            return ret;
        }

        #endregion ISettingsInfo

        public void Add(Label label)
        {
            lock(_labels) _labels.Add(label.Name.ToLower(), label);
        }

        public override bool Equals(object obj)
        {
            LabelCollection other = obj as LabelCollection;

            if (other is null)
                return false;

            return this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region IEnumerable
        IEnumerator<Label> IEnumerable<Label>.GetEnumerator()
        {
            return this._labels.Values.GetEnumerator();
        }

        #endregion IEnumerable

        #region IList
        public virtual void Clear()
        {
            lock(_labels) this._labels.Clear();
            _CollectionChanged();
        }

        public virtual int Count => this._labels.Count;

        protected virtual void _CollectionChanged()
        {
        }

        [DataMember]
        protected List<Label> _elements
        {
            get => this._labels.Values.ToList();
            set
            {
                this._labels = new Dictionary<string, Label>();
                foreach (Label label in value) this._labels.Add(label.Name.ToLower(), label);
            }
        }

        #endregion IList

        public void Remove(Label label)
        {
            lock(_labels) _labels.Remove(label.Name.ToLower());
        }

        public DateTime? LastUpdated { get; set; }

        [DataMember]
        public int SampleSize { get;set; }
    } // End class LabelCollection
#if NoNameSpaces
#else
} 
#endif
