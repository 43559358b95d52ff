using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Signum.Controls.Settings.MontageGroup;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
    /// <summary>
    /// Reason for extracting this dependency interface was mainly influenced by usage of 3rd
    /// part controls for the inner working of the ExpandingItemsPanel; specifically ObservableCollection,
    /// which could not be sorted
    /// 
    /// This enables us to inform the panel on how to draw itself correctly
    /// </summary>
    internal interface IPanelItem
    {
        /// <summary>
        /// The name is a paragraph which must be summarizing the visuals inside
        /// and so it is also the one responsible for expanding the visuals
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Expanded height of the visual
        /// </summary>
        double DesiredHeightInPanel { get; }

        /// <summary>
        /// Height of visual when popped out
        /// </summary>
        double DesiredHeightPoppedOut { get; }

        /// <summary>
        /// Width of visual when popped out
        /// </summary>
        double DesiredWidthPoppedOut { get; }

        /// <summary>
        /// Special for when wanting to sort items inside this panel, need 
        /// to sort it in VM so that it persists on reorganization
        /// </summary>
        int DesiredIndexInPanel { get; }

        /// <summary>
        /// ExpandingItemsPanel needs to know the expanded Property, which is found inside
        /// this interface for the collection/dependency item
        /// </summary>
        Boolean Expanded { get; }
    }
}
