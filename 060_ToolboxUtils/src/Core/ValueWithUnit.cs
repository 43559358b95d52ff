using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Toolbox.Utils
{
    /// <summary>
    /// A setting value (sensitivity, filter, timebase, ...) in its base unit. It is shown as
    /// DisplayedValue = Value * Multiplier in Unit (e.g. 7 µV/mm shown as 70 µV/cm), with Decimals
    /// places. NaN stands for "no value".
    /// </summary>
    public class ValueWithUnit : ICloneable
    {
        public ValueWithUnit(double value, string unit, double multiplier = 1)
        {
            Value = value;
            Unit = unit;
            Multiplier = multiplier;
        }

        public double Value { get; set; }
        public string Unit { get; set; }
        public int Decimals { get; set; }
        public double Multiplier { get; set; } = 1;

        public double DisplayedValue
        {
            get { return Value * Multiplier; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Text shown instead of the value (e.g. "Automatic"); null shows the value.
        /// </summary>
        public string Name { get; private set; }

        public void SetName(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            if (Name != null)
                return Name;
            return DisplayedValue.ToString("F" + Decimals, CultureInfo.CurrentCulture) + " " + Unit;
        }
    }

    /// <summary>
    /// The choices of one setting with the selected one, for a combo box or up/down buttons.
    /// PropertyChanged is raised under the owner's property names given to the constructor, so
    /// the owner can pass it on unchanged.
    /// </summary>
    public class ValuesWithUnit : NotifyPropertyChanged
    {
        private readonly string _itemsPropertyName;
        private readonly string _selectedPropertyName;
        private List<ValueWithUnit> _items;
        private ValueWithUnit _selectedValue;

        public ValuesWithUnit(IEnumerable<double> values, string unit, string itemsPropertyName, string selectedPropertyName)
            : this(values, unit, 0, itemsPropertyName, selectedPropertyName)
        {
        }

        public ValuesWithUnit(IEnumerable<double> values, string unit, int decimals, string itemsPropertyName, string selectedPropertyName)
        {
            _items = values.Select(v => new ValueWithUnit(v, unit) { Decimals = decimals }).ToList();
            _itemsPropertyName = itemsPropertyName;
            _selectedPropertyName = selectedPropertyName;
        }

        public ValueWithUnit[] Items
        {
            get { return _items.ToArray(); }
        }

        public ValueWithUnit SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                _selectedValue = value;
                _SendPropertyChanged(_selectedPropertyName);
            }
        }

        /// <summary>
        /// Selects the item with this base value (NaN selects the NaN item); no such item selects
        /// nothing.
        /// </summary>
        public void Select(double value)
        {
            SelectedValue = _items.FirstOrDefault(i => i.Value == value || (double.IsNaN(i.Value) && double.IsNaN(value)));
        }

        public void SelectNone()
        {
            SelectedValue = null;
        }

        /// <summary>
        /// Drops the items below zero; a dropped selection moves to the first item left. True when
        /// any item was dropped.
        /// </summary>
        public bool RemoveNegativeValues()
        {
            if (_items.RemoveAll(i => i.Value < 0) == 0)
                return false;
            if (_selectedValue != null && !_items.Contains(_selectedValue))
                SelectedValue = _items.FirstOrDefault();
            _SendPropertyChanged(_itemsPropertyName);
            return true;
        }

        public bool HasNext
        {
            get { return Next != null; }
        }

        public bool HasPrevious
        {
            get { return Previous != null; }
        }

        /// <summary>
        /// Item after the selected one; null at the end or without a selection.
        /// </summary>
        public ValueWithUnit Next
        {
            get
            {
                int index = _items.IndexOf(_selectedValue);
                return index >= 0 && index + 1 < _items.Count ? _items[index + 1] : null;
            }
        }

        public ValueWithUnit Previous
        {
            get
            {
                int index = _items.IndexOf(_selectedValue);
                return index > 0 ? _items[index - 1] : null;
            }
        }

        /// <summary>
        /// Shows every item in another unit, e.g. per cm (multiplier 10) instead of per mm.
        /// </summary>
        public void UpdateUnit(string unit, double multiplier)
        {
            foreach (var item in _items)
            {
                item.Unit = unit;
                item.Multiplier = multiplier;
            }
            _SendPropertyChanged(_itemsPropertyName);
            _SendPropertyChanged(_selectedPropertyName);
        }

        /// <summary>
        /// Adds the value in order of size when no item has it yet, so it can be selected.
        /// </summary>
        public void EnsureValueIsAvailableToSelect(double value)
        {
            if (_items.Any(i => i.Value == value))
                return;
            var template = _items.FirstOrDefault();
            var item = new ValueWithUnit(value, template?.Unit, template?.Multiplier ?? 1) { Decimals = template?.Decimals ?? 0 };
            int index = _items.FindIndex(i => i.Value > value);
            _items.Insert(index < 0 ? _items.Count : index, item);
            _SendPropertyChanged(_itemsPropertyName);
        }
    }
}
