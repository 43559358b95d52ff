/*
 * Opens a window centred on its owner that binds a `TimeMeasurementViewModel` for one trace, start
 * time and duration. The user can save the `PART_TimeMeasurementTool` element as a PNG image. The
 * window is shown before `SetInfo` is called, so the view model gets its data once the window is
 * already visible.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using ralvaTra.Localization;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
  /// <summary>
  /// Interaction logic for TimeMeasurementWindow.xaml
  /// </summary>
  public partial class TimeMeasurementWindow : Window
  {
    public TimeMeasurementWindow(Window owner, ReaderStateManager state,
      Data.MontageTrace trace, DateTime startTime, TimeSpan duration)
    {
      InitializeComponent();

      Owner = owner;
            TimeMeasurementViewModel viewModel = new TimeMeasurementViewModel(state);

            DataContext = viewModel;

      WindowStartupLocation = WindowStartupLocation.CenterOwner;

      Show();

      viewModel.SetInfo(trace, startTime, duration);
    }

    private void _ResetPlot(object sender, RoutedEventArgs e)
    {
    }

    private void _SaveToFile(object sender, RoutedEventArgs e)
    {
      bool res;
            // The default name is `timemeasurement.png` in the user's Pictures folder. `res` is
            // false when the dialog is cancelled, and nothing is saved then.
            string fileName = ServiceContainer.Current.GetService<IFileDialogService>().ShowSaveFileDialog(
        string.Empty, ".png", "timemeasurement.png",
        Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
        out res);

      if (res)
      {
        try
        {
          var layoutTransform = PART_TimeMeasurementTool.LayoutTransform;
          // The layout transform is removed so the bitmap captures the element at its
          // untransformed size. It is put back after the file is written.
          PART_TimeMeasurementTool.LayoutTransform = null;

          Size size = new Size(PART_TimeMeasurementTool.ActualWidth, PART_TimeMeasurementTool.ActualHeight);
          // Measure and Arrange at the current actual size re-lay out the element without the
          // transform before it is rendered.
          PART_TimeMeasurementTool.Measure(size);
          PART_TimeMeasurementTool.Arrange(new Rect(size));

          // At 96 DPI one device-independent unit becomes one pixel. `RenderTargetBitmap` accepts
          // Pbgra32 as its pixel format.
          var renderBitmap =
            new RenderTargetBitmap
            (
            (int)size.Width,
            (int)size.Height,
            96d,
            96d,
            System.Windows.Media.PixelFormats.Pbgra32
            );

          renderBitmap.Render(PART_TimeMeasurementTool);

          PngBitmapEncoder encoder = new PngBitmapEncoder();
          encoder.Frames.Add(BitmapFrame.Create(renderBitmap));

          // FileMode.Create overwrites any existing file of that name.
          using (FileStream file = new FileStream(fileName, FileMode.Create))
          {
            encoder.Save(file);
          }

          PART_TimeMeasurementTool.LayoutTransform = layoutTransform;
        }
        catch (Exception exc)
        {
                    // Any failure, from rendering to writing the file, is shown as a warning
                    // containing the full exception text.
                    ServiceContainer.Current.GetService<IMessageBoxService>().ShowWarningMessage(Strings.ErrorSavingMeasurementCaptionString, exc.ToString());
        }
      }
    }
  }
}
