/*
 * Schedule view whose DataContext, outside the designer, is a ScheduleExamsViewModel resolved from
 * the Unity container. In the designer it stays unset.
 */
namespace ralvaTra.Patient.Controls.PatientViewControls {
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using ralvaTra.Patient.ViewModels;
    using Toolbox.Utils;
    using Toolbox.Utils.Interfaces;
    using Unity;

    /// <summary>
    /// Interaction logic for ScheduleView.xaml
    /// </summary>
    public partial class ScheduleView: UserControl {
        public ScheduleView () {
            InitializeComponent();

            if(!DesignerProperties.GetIsInDesignMode(this)){
                DataContext = UnityResolver.UnityContainer.Resolve<ScheduleExamsViewModel>();
            }
        }
    }
}
