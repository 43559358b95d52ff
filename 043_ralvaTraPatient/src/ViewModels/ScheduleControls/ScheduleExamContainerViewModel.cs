/*
 * Exposes the base container's schedule items typed as Exam, building a new array on each read; an
 * item that is not an Exam makes Cast throw InvalidCastException.
 */
using System.Linq;
using ralvaTra.Patient.Data;
using Toolbox.Utils.ScheduleControl;

namespace ralvaTra.Patient.ViewModels.ScheduleControls
{
    public class ScheduleExamContainerViewModel : ScheduleItemsContainerViewModel
    {

        public new Exam[] ScheduleItems
        {
            get
            {
                return base.ScheduleItems.Cast<Exam>().ToArray();
            }
            
        }
    }
}
