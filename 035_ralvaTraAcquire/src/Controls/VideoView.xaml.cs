/*
 * Shows a filtered list of video players and drives their display mode from a space-separated list
 * of layout indices. The parsed indices both filter PART_VideoList's ListCollectionView and choose
 * which ShowVideoCommand mode runs. Changing VideosToShow refreshes the filter and, while visible,
 * re-picks the mode, as does setting ShowVideoCommand. With EnableAutoOnOff on, hiding the control
 * runs HideAllVideosCommand and showing it re-picks the mode. Exceptions in the event handlers are
 * reported through a message box service instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using ralvaTra.Acquire.ViewModels;
using ralvaTra.Localization;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Acquire.Controls
{
    /// <summary>
    /// Interaction logic for videoview.xaml
    /// </summary>
    public partial class VideoView : UserControl
    {
        public VideoView()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty OrientationProperty =
          DependencyProperty.Register("Orientation",
                                      typeof(System.Windows.Controls.Orientation),
                                      typeof(VideoView),
                                      new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /*
         * VideosToShow is String separated by spaces. Each component should be an int value corresponding
         * to a layout index (see the XAML). For ex "4 3 1"
         */
        public static readonly DependencyProperty VideosToShowProperty =
          DependencyProperty.Register("VideosToShow",
                                      typeof(string),
                                      typeof(VideoView));

        /// <summary>
        /// When true, visibility changes hide or re-show the videos through the IsVisibleChanged
        /// handler attached in OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty EnableAutoOnOffProperty =
          DependencyProperty.Register("EnableAutoOnOff",
                                      typeof(bool),
                                      typeof(VideoView),
                                      new PropertyMetadata(false));

        /// <summary>
        /// When true, _RefreshVisibleVideos leaves VideosToShow as it is instead of narrowing it to
        /// "0" or clearing it.
        /// </summary>
        public static readonly DependencyProperty ForceVideosToShowProperty =
          DependencyProperty.Register("ForceVideosToShow",
                                      typeof(bool),
                                      typeof(VideoView),
                                      new PropertyMetadata(false));

        public static readonly DependencyProperty HideAllVideosCommandProperty =
          DependencyProperty.Register("HideAllVideosCommand",
                                      typeof(ICommand),
                                      typeof(VideoView));

        /// <summary>
        /// Receives a VideoDisplayMode as its parameter; while it is null, _RefreshVisibleVideos
        /// does nothing.
        /// </summary>
        public static readonly DependencyProperty ShowVideoCommandProperty =
          DependencyProperty.Register("ShowVideoCommand",
                                    typeof(ICommand),
                                    typeof(VideoView));

        /*
        * StackItems is a boolean stating whether to stack or float fullscreen and fullscreen-lock views
        */
        public static readonly DependencyProperty StackItemsProperty =
          DependencyProperty.Register("StackItems",
                                      typeof(bool),
                                      typeof(VideoView),
                                      new PropertyMetadata(false));

        public string VideosToShow
        {
            get
            {
                return (string)GetValue(VideosToShowProperty);
            }
            set { SetValue(VideosToShowProperty, value); }
        }

        public bool EnableAutoOnOff
        {
            get
            {
                return (bool)GetValue(EnableAutoOnOffProperty);
            }
            set { SetValue(EnableAutoOnOffProperty, value); }
        }

        public bool ForceVideosToShow
        {
            get
            {
                return (bool)GetValue(ForceVideosToShowProperty);
            }
            set { SetValue(ForceVideosToShowProperty, value); }
        }

        public ICommand HideAllVideosCommand
        {
            get
            {
                return (ICommand)GetValue(HideAllVideosCommandProperty);
            }
            set { SetValue(HideAllVideosCommandProperty, value); }
        }

        public ICommand ShowVideoCommand
        {
            get
            {
                return (ICommand)GetValue(ShowVideoCommandProperty);
            }
            set { SetValue(ShowVideoCommandProperty, value); }
        }

        public bool StackItems
        {
            get
            {
                return (bool)GetValue(StackItemsProperty);
            }
            set { SetValue(StackItemsProperty, value); }
        }

        /// <summary>
        /// Parses VideosToShow afresh on every read, so each Contains call below re-splits the
        /// string.
        /// </summary>
        private IEnumerable<int> _VideosToShow
        {
            get
            {
                // Default is show them all
                if (VideosToShow == null)
                {
                    // Null means no restriction: indices 0 through 9 all pass the filter.
                    return Enumerable.Range(0, 10);
                }

                // Empty tokens from repeated spaces are dropped, so "4  3 1" yields 4, 3, 1; an
                // empty string yields no indices and hides every item, and a non-numeric token
                // makes int.Parse throw a FormatException when the sequence is enumerated.
                return VideosToShow.Split(new string[] { " " },
                                          StringSplitOptions.RemoveEmptyEntries)
                                   .Select(s => int.Parse(s));
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The ItemsSource check skips the refresh until the list is bound; Refresh re-runs
            // _Filter against the new indices.
            if (e.Property == VideosToShowProperty && PART_VideoList.ItemsSource != null)
            {
                (PART_VideoList.ItemsSource as ListCollectionView).Refresh();

                if (IsVisible)
                {
                    _RefreshVisibleVideos();
                }
            }
            else if (e.Property == EnableAutoOnOffProperty)
            {
                // Unsubscribing first keeps the handler attached at most once however often the
                // flag is set to true, and detaches it when the flag is false.
                this.IsVisibleChanged -= _IsVisibleChanged;

                if (EnableAutoOnOff)
                {
                    this.IsVisibleChanged += _IsVisibleChanged;
                }
            }
            else if (e.Property == ShowVideoCommandProperty)
            {
                // A command bound after the control is already visible still gets the current
                // display mode applied.
                if (IsVisible)
                {
                    _RefreshVisibleVideos();
                }
            }

            base.OnPropertyChanged(e);
        }

        private void _IsVisibleChanged(object sender,
                                       DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if ((bool)e.NewValue == false)
                {
                    if (HideAllVideosCommand != null && HideAllVideosCommand.CanExecute(null))
                    {
                        HideAllVideosCommand.Execute(null);
                    }
                }
                else
                {
                    _RefreshVisibleVideos();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the commands, is shown to the user as the full
                // exception text instead of leaving the event handler.
                _ShowErrorMessage(ex.ToString());
            }
        }

        /// <summary>
        /// Picks one display mode from the indices: 0 with 1 gives FullscreenFloat, 0 alone gives
        /// Fullscreen, 1 without 0 gives FullscreenLock, and only a mode whose CanExecute is true
        /// runs. For example "0 1" with FullscreenFloat disabled falls to Fullscreen, while "0"
        /// with neither enabled does nothing, because the last branch is reached only when 0 is
        /// absent.
        /// </summary>
        private void _RefreshVisibleVideos()
        {
            if (ShowVideoCommand == null) { return; }

            if (_VideosToShow.Contains(0))
            {
                if (_VideosToShow.Contains(1) &&
                    ShowVideoCommand.CanExecute(VideoDisplayMode.FullscreenFloat))
                {
                    ShowVideoCommand.Execute(VideoDisplayMode.FullscreenFloat);
                    return;
                }

                if (ShowVideoCommand.CanExecute(VideoDisplayMode.Fullscreen))
                {
                    // The video(s) won't show if we don't explicitly set them to be visible
                    if (!ForceVideosToShow)
                    {
                        // This avoids that VideoView overwrites the list of videos to be shown till the point in time
                        // when the video is done loading and can be shown.
                        // Does not work when going from single video display to several video display
                        VideosToShow = "0";
                    }

                    // If the value changed, the assignment above has already re-entered
                    // OnPropertyChanged, refreshing the filter and, while visible, running this
                    // method again before this Execute.
                    ShowVideoCommand.Execute(VideoDisplayMode.Fullscreen);
                    return;
                }
            }
            else if (_VideosToShow.Contains(1))
            {
                if (ShowVideoCommand.CanExecute(VideoDisplayMode.FullscreenLock))
                {
                    ShowVideoCommand.Execute(VideoDisplayMode.FullscreenLock);
                    return;
                }
            }
            else
            {
                // Neither index 0 nor 1 is present, so unless forced the list is cleared and the
                // filter hides every item.
                if (!ForceVideosToShow)
                {
                    VideosToShow = "";
                }
            }
        }


        /// <summary>
        /// Watch for PART_VideoList data updates so we can re-apply filters on the fly  (basically if user goes back
        /// and re-picks a patient)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoListTargetUpdated(object sender,
                                            DataTransferEventArgs e)
        {
            try
            {
                var view = PART_VideoList.ItemsSource as ListCollectionView;
                if (view != null)
                {
                    // Setting Filter makes the view re-evaluate every item at once, so a newly
                    // bound list is filtered by the current VideosToShow straight away.
                    view.Filter = new Predicate<object>(_Filter);
                }
            }
            catch (Exception ex)
            {
                _ShowErrorMessage(ex.ToString());
            }
        }

        private bool _Filter(object item)
        {
            var vm = item as VideoPlayerViewModel;

            // Items that are not VideoPlayerViewModel are always hidden; a player shows only if
            // its Index is among the parsed indices.
            return (vm != null && _VideosToShow.Contains(vm.Index));
        }

        private void _ShowErrorMessage(string message)
        {
            // The service is looked up on every call, and the caption is the localized error
            // caption string.
            ServiceContainer.Current.GetService<IMessageBoxService>()
                            .ShowErrorMessage(Strings.MessageBoxErrorCaptionString,
                                              message,
                                              null);
        }
    }
}
