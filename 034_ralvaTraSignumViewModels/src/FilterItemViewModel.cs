/*
 * Wraps one named info item for a filter list, tracking whether it is selected and offering the
 * item cast to T.
 */
namespace ralvaTra.Signum.ViewModels
{
  using ralvaTra.Signum.Data;
  using Toolbox.Utils;

  public class FilterItemViewModel<T> : ViewModelBase where T : class, INamedInfo
  {
    private bool _isSelected;
    private INamedInfo _item;

    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        _SendPropertyChanged("IsSelected");
      }
    }

    public INamedInfo Item
    {
      get { return _item; }
      set
      {
        _item = value;
        _SendPropertyChanged("Item");
      }
    }


    public T TypedItem
    {
      get
      {
        // Uses a cast that yields null when Item is not a T, which is why callers filter out null
        // TypedItem values.
        return _item as T;
      }
    }


    public FilterItemViewModel(INamedInfo item)
    {
      Item = item;
    }
  }
}
