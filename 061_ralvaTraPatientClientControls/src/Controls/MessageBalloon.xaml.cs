using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Hardcodet.Wpf.TaskbarNotification;
using Hardcodet.Wpf.TaskbarNotification.Interop;

namespace ralvaTra.Patient.Client.Controls.Controls

{
    /// <summary>
    /// A special themed balloon tooltip that contains a title bar
    /// and a close button.
    /// </summary>
    public partial class MessageBalloon 
    {
        //----------------------------------------------------------
        #region Private Fields
        private bool _isClosing;
        #endregion

        //----------------------------------------------------------

        #region Ctor
        public MessageBalloon()
        {
            InitializeComponent();
            //---------------------------------------------
            // Subscribe close event...
            //---------------------------------------------
            TaskbarIcon.AddBalloonClosingHandler(this, _OnBalloonClosing);
        }

        //----------------------------------------------------------
        private void _OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            // Cancelling the close keeps the balloon visible while the FadeOut storyboard, started
            // by the BalloonClosing trigger, runs for 0.3 s. OnFadeOutCompleted then hides it.
            e.Handled = true; //cancel closing              

            //set "closing" flag to suppress popup animations when
            //hovering the tray icon
            _isClosing = true;
        }


        #endregion

        #region Animation
        /// <summary>
        /// Expects Parent to be the Popup that hosts the balloon. The cast throws if the balloon is
        /// placed anywhere else.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            var popup = (Popup) (Parent);
            popup.IsOpen = false;
        }
        #endregion

        #region Event handling


        /// <summary>
        /// Resolves the <see cref="TaskbarIcon"/> that	displayed
        /// the balloon and requests a close action.
        /// </summary>
        private void _CloseButtonClick(object sender,  RoutedEventArgs e)
        {
       
            // GetParentTaskbarIcon returns the icon that showed this balloon. A balloon shown
            // outside a TaskbarIcon would give null here.
            var taskIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            taskIcon.CloseBalloon();
        }

        /// <summary>
        /// If the user is hovering over the balloon, we don't close it.
        /// </summary>
        private void _PARTBorderMouseEnter(object sender, MouseEventArgs e)
        {

            //if we're in the process of closing an animating, don't
            //accept any mouseover activity
            if (_isClosing) return;

           var taskIcon = TaskbarIcon.GetParentTaskbarIcon(this);

            // -1 disables the close timer, so the balloon stays open while the pointer is over it.
            taskIcon.ResetBalloonCloseTimer(-1); // this will prevent autoclosing of the balloon
          
        }

        /// <summary>
        /// The moment the user leaves the balloon, we reset the timer
        /// and make sure the balloon will eventually disappear.
        /// </summary>
        private void _PARTBorderMouseLeave(object sender, MouseEventArgs e)
        {

            //if we're in the process of closing an animating, don't
            //accept any mouseover activity
            if (_isClosing) return;

           var taskIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            // Restarts the timer, so the balloon fades out 4000 ms after the pointer leaves.
            taskIcon.ResetBalloonCloseTimer( 4000); //milliseconds          
        }

       
        private void _PARTBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var taskIcon = TaskbarIcon.GetParentTaskbarIcon(this);

            // A default Point is passed, so the tray popup is placed by the icon's default logic,
            // not at the click position.
            taskIcon.ShowTrayPopup(default(Hardcodet.Wpf.TaskbarNotification.Interop.Point));

        }
        #endregion
    }
}
