/*
 * Shows an amplitude map for an AmplitudeMapViewModel inside a dockable panel. When the
 * DataContext becomes a view model that supports the map, the panel subscribes to its coordinate,
 * amplitude, scale and contour events. The native map is created lazily on the first size change,
 * and until then the coordinate and amplitude handlers return early. Each model event handler
 * pushes the model's current data into the shared IntensityWrapper and then calls Redraw. The
 * panel also filters typed text in its combo boxes, saves the map as a PNG file and forwards event
 * insertion to the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Toolbox.Utils.UITools;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System.Text.RegularExpressions;
using System.Windows.Input;
using VTKGUIWrapper;
using ralvaTra.Signum.Controls.TraceControls.Panels;

using ralvaTra.Signum.ViewModels;
using ralvaTra.Localization;
using log4net;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
    /// <summary>
    /// Interaction logic for AmplitudeMapPanel.xaml
    /// </summary>
    public partial class AmplitudeMapPanel : PanelItemBase
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AmplitudeMapPanel));
        /// <summary>
        /// Owned by the hosted AmplitudeMapControl and null until _InitializeAmplitudeWindow2
        /// creates that control; once set, later size changes skip initialization.
        /// </summary>
        private IntensityWrapper _intense;
        /// <summary>
        /// Matches any run of characters other than digits, '.' and '-': typing "5" passes, while
        /// typing "a" or "," is rejected by ComboBox_PreviewTextInput.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text        
        private AmplitudeMapViewModel _model;

        /// <summary>
        /// Upper bound of a symmetric colour range chosen by the user; NaN means autoscale to the
        /// current amplitudes' minimum and maximum.
        /// </summary>
        private float _maxValue = float.NaN;

        public AmplitudeMapPanel()
        {
            InitializeComponent();
            this.SizeChanged += AmplitudeMapPanel_SizeChanged;
        }

        void AmplitudeMapPanel_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if(_model != null && !_model.IsAmplitudeMapSupported)
            {
                //If no amplitude map is available, we don't need to do anything!
                return;
            }

            //Lazily call this to resolve binding issues for the graphics card
            if (_intense == null)
            {
                // After a successful run, or after a NotSupportedException that happened once the
                // wrapper was created, _intense is non-null and this is not called again.
                _InitializeAmplitudeWindow2();
            }
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                base.OnPropertyChanged(e);

                if (e.Property == DataContextProperty)
                {
                    // The as cast leaves _model null for any other DataContext type, and then no
                    // events are hooked.
                    _model = this.DataContext as AmplitudeMapViewModel;
                    // Models without map support are never subscribed, so none of the map handlers
                    // run for them.
                    if (_model != null && _model.IsAmplitudeMapSupported)
                    {
                        _model.CoordinatesChanged += _model_CoordinatesChanged;
                        _model.AmplitudesChanged += _model_AmplitudesChanged;
                        _model.ScaleChanged += _model_ScaleChanged;
                        _model.ContourScaleChanged += _model_ContourScaleChanged;
                    }
                }

                if (e.Property == VisibilityProperty)
                {
                    // Visibility is mirrored into the model only once the map exists; before that,
                    // initialization sets IsVisible itself.
                    if (_model != null && _model.IsAmplitudeMapSupported && _intense != null && e.NewValue != null)
                        _model.IsVisible = ((Visibility)e.NewValue) == Visibility.Visible;
                }
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void _model_ContourScaleChanged(object sender, EventArgs e)
        {
            try
            {
                // A NaN interval turns contour lines off; any other value shows them with that
                // spacing.
                if (double.IsNaN(_model.SelectedContourInterval.Value))
                {
                    _intense.SetContourVisible(false);
                }
                else
                {
                    _intense.SetContourVisible(true);
                    _intense.SetContourInterval(_model.SelectedContourInterval.Value);
                }

                _intense.Redraw();
            }
            catch (Exception ex)
            {
               _logger.Error(ex);
            }
        }

        private void _model_ScaleChanged(object sender, EventArgs e)
        {
            try
            {
                // Stored so that later amplitude updates keep this range instead of rescaling.
                _maxValue = (float)_model.SelectedScale.Value;

                if (!float.IsNaN(_maxValue))
                {
                    // Symmetric around zero: a scale of 50 gives the range -50 to 50.
                    _intense.SetRange(-_maxValue, _maxValue);
                }
                else
                {
                    // Autoscale; Min and Max throw on an empty amplitude array, and the catch
                    // below only logs that.
                    _intense.SetRange(_model.Amplitudes.Min(), _model.Amplitudes.Max());
                }

                _intense.Redraw();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void _model_AmplitudesChanged(object sender, EventArgs e)
        {
            try
            {
                // Amplitudes that arrive before the map exists are not lost, because
                // initialization reads _model.Amplitudes itself.
                if (_intense == null || _model.Amplitudes == null)
                    return;

                // One amplitude per azimuth entry is required; a mismatch is reported to the user
                // through the catch below.
                if (_model.Amplitudes.Length != _model.Azimuth.Length)
                {
                    throw new Exception("Amplitudes not of correct length");
                }

                // Autoscale only when no fixed scale was chosen, and skip an empty array because
                // Min and Max would throw on it.
                if (float.IsNaN(_maxValue) && _model.Amplitudes.Length != 0)
                {
                    _intense.SetRange(_model.Amplitudes.Min(), _model.Amplitudes.Max());
                }

                _intense.SetValues(_model.Amplitudes);
                _intense.Redraw();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // Besides being logged, amplitude errors are shown in an error box with the full
                // exception text, if a message box service is registered.
                IMessageBoxService service = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (service != null)
                {
                    service.ShowErrorMessage("Amplitude Map", ex.ToString(), null);
                }
            }
        }

        /// <summary>
        /// Try to initialize the window for the model. If the graphics doesn't support
        /// it, it disables it and updates the label about the incompatibility
        /// </summary>
        private void _InitializeAmplitudeWindow2()
        {
            AmplitudeMapControl winformsIntensePanel = null;
            try
            {
                if (_model.IsAmplitudeMapSupported == false)
                {
                    return;
                }

                using (new WaitCursor("AmplitudeMap", false))
                {
                    _model.IsVisible = true;
                    string file = ".\\model_head_centralized.stl";
                    // Hands the model's azimuth and longitude arrays and a relative STL path to
                    // the wrapper constructor.
                    winformsIntensePanel = new AmplitudeMapControl(_model.Azimuth, _model.Longitude, file);
                    _intense = winformsIntensePanel.IntensityMap;
                    // Adding the host to the grid lets WPF call BuildWindowCore to create the
                    // native window; a NotSupportedException from that path is handled below.
                    PART_AGrid.Children.Add(winformsIntensePanel);

                    if (_model.Amplitudes != null)
                    {
                        // Amplitudes already present at creation follow the same autoscale rule as
                        // _model_AmplitudesChanged, but a length mismatch is skipped here without
                        // a message.
                        if (_model.Amplitudes != null && _model.Amplitudes.Length == _model.Azimuth.Length)
                        {
                            if (float.IsNaN(_maxValue) && _model.Amplitudes.Length != 0)
                            {
                                _intense.SetRange(_model.Amplitudes.Min(), _model.Amplitudes.Max());
                            }

                            _intense.SetValues(_model.Amplitudes);
                        }
                    }
                }
            }
            catch (NotSupportedException ex)
            {
                // Cleanup errors are logged as well, so none escape into the size-changed handler.
                try
                {
                    _logger.Error(ex);
                    _model.IsVisible = false;
                    if (_intense != null)
                    {
                        _intense.DeleteWindow();
                    }
                    PART_INCOMPATIBLELABEL.Text = "Display Card does'nt support OpenGL2";
                    if (winformsIntensePanel != null)
                    {
                        PART_AGrid.Children.Remove(winformsIntensePanel);
                    }
                }   
                catch(Exception ex2)
                {
                    _logger.Error(ex2);
                }
            }
            catch (Exception ex)
            {
                // Any other failure is only logged; if it happened before _intense was set, the
                // next size change tries again.
                _logger.Error(ex);
                
            }
        }

        private void _model_CoordinatesChanged(object s, EventArgs e)
        {
            try
            {
                if (_intense == null)
                    return;
                // Replaces the scalp point positions on the existing map.
                _intense.SetScalpPoints(_model.Azimuth, _model.Longitude);
                _intense.Redraw();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public override string Header
        {
            get { return Strings.AmplitudeMapString; }
        }

        public override double DesiredHeightInPanel
        {
            get
            {
                return 225.0;
            }
        }

        public override double DesiredWidthPoppedOut
        {
            get
            {
                return 400.0;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
   
        }

        public override int DesiredIndexInPanel
        {
            // Position in the panel order; ArtifactPanel uses 3.
            get { return 2; }
        }

        private void ComboBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            bool typedignore = _regex.IsMatch(e.Text);
            // Marking the event handled keeps text with a disallowed character out of the combo
            // box.
            e.Handled = typedignore;
        }

        private void ComboBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void SaveFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_model.IsAmplitudeMapSupported)
                    return;

                bool success;
                // Suggests AmplitudeMap.png in the user's Pictures folder; nothing is written when
                // success is false.
                string filename = ServiceContainer.Current.GetService<IFileDialogService>().ShowSaveFileDialog(String.Empty, ".png", "AmplitudeMap.png", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), out success);

                if (success)
                {
                    //Bugfix in case of slow rendering, happening when people pay so much attention to the amplitudemap, that the slider to the back is updated (which is the update that is sent to VTK)
                    using (new WaitCursor("AmplitudeMapSave", false))
                    {
                        _intense.SaveToFile(filename);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void InsertEvent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Event creation lives in the view model; failures here are only logged.
                _model.InsertAmplitudeMapEvent();
            }
            catch(Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
