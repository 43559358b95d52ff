/*
 * Code-behind for the TransformationNumerical view, which records the overview id it was created
 * for; the id is set before InitializeComponent loads the markup.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    ///     Interaction logic for TransformationNumerical.xaml
    /// </summary>
    public partial class TransformationNumerical : UserControl
    {
        #region Creators

        public TransformationNumerical(Guid overviewId)
        {
            OverViewId = overviewId;
            InitializeComponent();
        }

        #endregion

        #region Members

        #endregion

        #region Overrides

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        #endregion

        #region Collections

        #endregion

        #region Properties

        /// <summary>
        /// Set once by the constructor and read-only to other code.
        /// </summary>
        public Guid OverViewId { get; private set; }

        #endregion
    }
}
