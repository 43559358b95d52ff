/*
 * Runs a frequency measurement for one montage trace and time span. The constructor rejects spans
 * under one second; otherwise it builds a FrequencyMeasurementViewModel from the reader state,
 * shows the window centred on its owner and then passes the trace and span to the model. The save
 * handler captures the window as a PNG image at a path chosen through a file dialog service.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils;
using IO = System.IO;
using Toolbox.Utils.Interfaces;
using ralvaTra.Localization;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
    /// <summary>
    /// Interaction logic for FrequencyMeasurementWindow.xaml
    /// </summary>
    /// <see cref="FrequencyMeasurementWindow" />
    public partial class FrequencyMeasurementWindow : Window
    {
        public FrequencyMeasurementWindow(Window owner, ReaderStateManager state, MontageTrace trace, DateTime startTime, TimeSpan duration)
        {
            // A span shorter than one second, e.g. 0.5 s, only raises a warning. The constructor
            // then returns before InitializeComponent, so the window is never initialized, owned
            // or shown.
            if (duration.TotalSeconds < 1)
            {
                ServiceContainer.Current.GetService<IMessageBoxService>().ShowWarningMessage(Strings.InvalidDurationString, Strings.SpectrumDurationError);
                return;
            }
            InitializeComponent();
            Owner = owner;
            var vm = new FrequencyMeasurementViewModel(state);
            DataContext = vm;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The window is shown before the model receives its data, so SetInfo runs on a window
            // that is already visible.
            Show();
            var hs = PresentationSource.FromVisual(this) as HwndSource;
            var cm = hs.CompositionTarget.TransformToDevice;
            double dpiX = cm.M11;
            double dpiY = cm.M22;
            vm.SetInfo(trace, startTime, duration);
        }

        private void _CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes only when the dialog reports acceptance. The suggested file name is in the user's
        /// Pictures folder, and the default extension is .png.
        /// </summary>
        private void _SaveToFile(object sender, RoutedEventArgs e)
        {
            string fileName = ServiceContainer.Current.GetService<IFileDialogService>().ShowSaveFileDialog(filter: string.Empty,
                                                                            defaultExt: ".png",
                                                                            selectedFilename: "frequencymeasurement.png",
                                                                            initialDir: Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                                                                            out bool accepted);
            if (accepted)
            {
                try
                {
                    // The button row is collapsed so it does not appear in the image. The finally
                    // block makes it visible again whether saving succeeds or fails.
                    PART_Buttons.Visibility = Visibility.Collapsed;
                    Transform originalTransform = this.LayoutTransform;
                    // The layout transform is cleared and the window is measured and arranged
                    // again at its actual size, so the bitmap covers ActualWidth by ActualHeight.
                    this.LayoutTransform = null;

                    var size = new Size(this.ActualWidth, this.ActualHeight);
                    this.Measure(size);
                    this.Arrange(new Rect(size));

                    // Rendering at 96 DPI maps one device-independent unit to one pixel, e.g. an
                    // 800 by 600 window gives an 800 by 600 bitmap. The casts drop fractional
                    // sizes.
                    var rt = new RenderTargetBitmap((int)size.Width,
                                                    (int)size.Height,
                                                    96,
                                                    96,
                                                    PixelFormats.Pbgra32
                                                    );
                    rt.Render(this);

                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rt));
                    // FileMode.Create replaces any existing file of the same name.
                    using (var file = new FileStream(fileName, FileMode.Create))
                    {
                        encoder.Save(file);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, from layout to the file write, is reported in a warning box
                    // with the full exception text and is not rethrown.
                    ServiceContainer.Current.GetService<IMessageBoxService>().ShowWarningMessage(Strings.ErrorSavingMeasurementCaptionString, $"{ex.ToString()}");
                }
                finally
                {
                    PART_Buttons.Visibility = Visibility.Visible;
                }
            }

        }
    }
}
