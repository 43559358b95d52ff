/*
 * View-model rows for settings lists: a labelled checkbox tied to an integer item id, an
 * observable collection of those rows, and a row describing one amplifier file with a selectable
 * flag. Only IsChecked and IsSelected raise PropertyChanged, and each does so only when its value
 * actually changes. Bound views therefore refresh on toggles but not on edits to the other
 * properties.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SelraLor.Packets;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class CheckboxSetting : INotifyPropertyChanged
    {
        public string Label { get; set; }

        private bool _checked;

        public bool IsChecked
        {
            get { return _checked; }
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    _OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public int ItemId { get; set; }

        public CheckboxSetting(string label, int itemId)
        {
            Label = label;
            ItemId = itemId;
        }

        /// <summary>
        /// IsChecked is set through the property, but no handler can be attached during
        /// construction, so no listener sees this change; passing false keeps the default and
        /// raises nothing.
        /// </summary>
        public CheckboxSetting(string label, int itemId, bool isChecked)
        {
            Label = label;
            ItemId = itemId;
            IsChecked = isChecked;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null and the call does nothing; CallerMemberName
        /// supplies the caller's name when no name is passed.
        /// </summary>
        protected void _OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String name = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class CheckboxSettingItems : ObservableCollection<CheckboxSetting>
    {
        public CheckboxSettingItems() : base() { }
    }

    public class AmpUI_FileInfo : INotifyPropertyChanged
    {
        public FileType FileType { get; set; }
        public string Filename { get; set; }
        public UInt32 Serial { get; set; }
        public UInt32 FileSize { get; set; }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    _OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void _OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String name = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
