/*
 * Holds a new exam being entered and the exam types it can take, raising a change notification
 * whenever either property is replaced.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
  public class AddExamViewModel : ViewModelBase
  {
    private Exam _exam;
    public Exam Exam
    {
      get { return _exam; }
      set { _exam = value; _SendPropertyChanged("Exam"); }
    }

    private ExamType[] _examTypes;
    public ExamType[] ExamTypes
    {
      get { return _examTypes; }
      set { _examTypes = value; _SendPropertyChanged("ExamTypes"); }
    }

    public AddExamViewModel(ExamType[] examTypes, ExamType defaultExamType)
    {
      ExamTypes = examTypes;
      // The exam starts preset to the given default type.
      Exam = new Exam() { ExamType = defaultExamType };
    }
  }
}
