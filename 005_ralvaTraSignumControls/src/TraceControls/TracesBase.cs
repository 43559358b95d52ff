using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Windows.Media.Effects;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Server;
using ralvaTra.Localization;
using ralvaTra.Signum.Data;
using VTKGUIWrapper;
using System.Diagnostics.Contracts;
using Toolbox.PellaNix;
using ralvaTra.Signum.Controls.TraceControls.Panels;
using log4net;

namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// Generic base class for name controls.
    /// </summary>
    public class TracesBase : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TracesBase()
            : base()
        { }

        #region TraceInteraction
        /// <summary>
        /// Helper property used in the BarView and the InterpOverlay.
        /// It tells the overlay what kind of interactions are currently 
        /// being performed: PAN, COPY, ZOOM, SETMARKER.
        /// </summary>
        public TraceInteraction TraceInteraction
        {
            // The value is stored through the dependency property system, so bindings and styles
            // can drive the overlay's interaction mode.
            get { return (TraceInteraction)GetValue(TraceInteractionProperty); }
            set { SetValue(TraceInteractionProperty, value); }
        }
        /// <summary>
        /// Dependency property to enable TraceInteraction to be bindable.
        /// </summary>
        public static readonly DependencyProperty TraceInteractionProperty =
            DependencyProperty.Register("TraceInteraction", typeof(TraceInteraction), typeof(TracesBase));
        #endregion TraceInteraction
    
        #region BarWidth
        /// <summary>
        /// Width of a bar in device-independent units; registered with no metadata, so it starts at
        /// 0 until a binding or caller sets it.
        /// </summary>
        public double BarWidth
        {
            get { return (double)GetValue(BarWidthProperty); }
            set { SetValue(BarWidthProperty, value); }
        }
        /// <summary>
        /// Registered on TracesBase, so every derived trace control shares this property and a
        /// binding here reaches all of them.
        /// </summary>
        public static readonly DependencyProperty BarWidthProperty =
            DependencyProperty.Register("BarWidth", typeof(double), typeof(TracesBase));
        #endregion BarWidth
       
    }
}
