/*
 * Selectable entry in the delete-video dialog whose label shows a one-based number, so Index 0
 * displays as 1 after the localized prefix.
 */
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
    public class DeleteVideoItem : ViewModelBase
    {
        private bool _isSelected;
        public ushort Index { get; set; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                _SendPropertyChanged("IsSelected");
            }
        }

        public string Content => $"{_LoadString("DeleteExamVideoString")} {Index + 1}";
    }
}
