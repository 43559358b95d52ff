/*
 * Wraps a Bed with an ExamSpaceStatus that starts as Offline and raises a Status change
 * notification only when the value differs.
 */
namespace ralvaTra.Patient.Data;

public class BedView : Bed
{
    private ExamSpaceStatus _status;

    public BedView()
    {
        Status = ExamSpaceStatus.Offline;
    }

    public ExamSpaceStatus Status
    {
        get { return _status; }
        set
        {
            if(_status != value)
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }
    }
}
