/*
 * Code-behind for the record exams view, which takes its StartRecordViewModel from the shared
 * Unity container at run time.
 */
using Unity;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.ExamControls
{
    /// <summary>
    /// Interaction logic for RecordExamsView.xaml
    /// </summary>
    public partial class RecordExamsView
    {
        public RecordExamsView()
        {
            InitializeComponent();
            // Resolution is skipped in the designer, so the XAML can render without the container.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                DataContext = Toolbox.Utils.UnityResolver.UnityContainer.Resolve<StartRecordViewModel>(new Unity.Resolution.ResolverOverride[] { });
        }
    }
}
