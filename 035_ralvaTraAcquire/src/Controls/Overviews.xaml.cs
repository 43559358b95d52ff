/*
 * Turns labels dragged onto this control into a new overview montage and hands it to the view
 * model's transformations. The drop handler reads the labels from the drag data, copies their
 * traces and builds the montage from them. The montage also gets a cloned copy of the view model's
 * all-channel settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ralvaTra.Acquire.ViewModels;
using ralvaTra.Signum.Data;
using static ralvaTra.Signum.Data.ContextTypes;
using ralvaTra.Signum.Controls.TraceControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Acquire.Controls
{
    public partial class Overviews : UserControl
    {
        public Overviews()
        {
            InitializeComponent();
        }

        #region Methods
        /// <summary>
        /// Returns early, adding nothing, if the drag has no "DragDropLabelItem" payload or the
        /// payload holds no labels.
        /// </summary>
        private void _Drop(object sender, DragEventArgs e) {
            try {
                if (!e.Data.GetDataPresent("DragDropLabelItem")) {
                    return;
                }
                DragDropLabelItem data = e.Data.GetData("DragDropLabelItem") as DragDropLabelItem;
                if (data.Labels.Count < 1) {
                    return;
                }
                OverviewViewModel overviewviewmodel = base.DataContext as OverviewViewModel;
                ralvaTra.Signum.Data.AllChannelControl accTemplate = overviewviewmodel.GetAllChannelControl();
                List<MontageTrace> traces = new List<MontageTrace>();
                // Each label's trace is cloned, given a new TraceId and has Special cleared, so
                // the montage's traces are separate copies of the originals. Three dropped labels
                // yield three traces, in label order.
                foreach (Tuple<int, UILabel> tuple in data.Labels) {
                    MontageTrace traceForDrop = tuple.Item2.Trace.Clone() as MontageTrace;
                    traceForDrop.TraceId = Guid.NewGuid();
                    traceForDrop.Special = false;
                    traces.Add(traceForDrop);
                }
                // A panel with zero rendered height is given 200 so the added overview has space.
                if (PART_Transformations.ActualHeight  == 0.0) {
                    PART_Transformations.Height = 200.0;
                }
                Montage montage = new Montage("PSD", Guid.NewGuid(), MontageTypeId.OverviewMontage, traces.ToArray(), 0, null);
                montage.AllChannelControl= accTemplate.Clone() as ralvaTra.Signum.Data.AllChannelControl;
                Overview newOverview;
                // The montage is registered under a fixed GUID; the returned overview is not used
                // here.
                overviewviewmodel.TransformationsViewModel.AddTransformation(Guid.Parse("F1055708-D257-4EA9-B3FD-A30DBB869E74"), montage, out newOverview);
            }
            catch (Exception) {

            }
        }

        private void _PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        }

        private void _PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
        }

        private void _MouseLeave(object sender, MouseEventArgs e) {
        }

        private void _PreviewMouseMove(object sender, MouseEventArgs e) {
        }
        #endregion

    }
}
