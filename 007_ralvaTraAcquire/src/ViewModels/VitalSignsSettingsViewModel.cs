/*
 * Builds and coordinates the settings panels for the recorder's vital-signs devices. The parent
 * view model asks the recorder for status and settings of every slot. When a license configuration
 * event arrives, it creates one panel per licensed slot in a bindable collection. Each panel
 * subscribes to the same recorder event, keeps only events for its own slot, and exposes device
 * choice, serial port, connection status and port error; changing device or port sends a Connect
 * command once the recorder has status for all devices. With both licenses, the parent edits the
 * two parameter panels' device lists so one device can't be chosen in both.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Localization;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Helpers;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Toolbox.Utils;
using VitalSignsCommon;
using ListBox = System.Windows.Controls.ListBox;
using Unity;

namespace ralvaTra.Acquire.ViewModels
{
  /// <summary>
  /// Owns the panel collection and the license flags; the handler below changes both only on the UI
  /// dispatcher thread.
  /// </summary>
  public class VitalSignsSettingsViewModel : RecorderViewModelBase
  {
    /// <summary>
    /// License state the panels were built for; both flags start false, so a license event
    /// reporting neither license fails the difference check and builds nothing.
    /// </summary>
    protected bool _isVitalSignsLicensed;
    protected bool _isNirsLicensed;
    
    public VitalSignsSettingsViewModel(MainViewModel main, RecorderProxy recorder)
      : base(main, recorder)
    {
      // Subscribes on the base class's RecorderProxy property; Dispose removes this handler again.
      RecorderProxy.VS_ConnStateChangedEvent += Recorder_VS_ConnStateChangedEvent;

      // Requests status and then settings for every slot (VS_ALL, unknown device type, empty
      // argument) as soon as the view model exists.
      VitalSignsCommand cmd = new VitalSignsCommand(VitalSignsDeviceSlot.VS_ALL, VitalSignsDeviceType.VS_UNKNOWN_DEVICE, VitalSignsCmd.GetStatus, "");
      recorder.SetInfo(cmd);
      VitalSignsCommand cmd1 = new VitalSignsCommand(VitalSignsDeviceSlot.VS_ALL, VitalSignsDeviceType.VS_UNKNOWN_DEVICE, VitalSignsCmd.GetSettings, "");
      recorder.SetInfo(cmd1);

      // Panels are added later on the dispatcher; the ObservableCollection behind the
      // CollectionViewSource lets the bound view pick them up as they arrive.
      VS_Devices_SettingsPanelViewModels = new ObservableCollection<VS_SettingsPanelViewModel>();
      VS_Devices_SettingsViewSource = new CollectionViewSource();
      VS_Devices_SettingsViewSource.Source = VS_Devices_SettingsPanelViewModels;

    }

    /// <summary>
    /// Detaches this class from each panel before disposing it, and the panel's own Dispose removes
    /// its recorder subscription; only then is the parent's recorder handler removed.
    /// </summary>
    public override void Dispose()
    {
      foreach (VS_SettingsPanelViewModel panelViewModel in VS_Devices_SettingsPanelViewModels)
      {
        NotifyPropertyChanged pVModel = panelViewModel;
        pVModel.PropertyChanged -= _VS_SettingsPanel_PropertyChanged;
        pVModel.Dispose();
      }
      RecorderProxy.VS_ConnStateChangedEvent -= Recorder_VS_ConnStateChangedEvent;
      base.Dispose();
    }

    public CollectionViewSource VS_Devices_SettingsViewSource { get; private set; }
    public ObservableCollection<VS_SettingsPanelViewModel> VS_Devices_SettingsPanelViewModels { get; private set; }

    /// <summary>
    /// The work goes through Dispatcher.BeginInvoke because it adds to the bound panel collection,
    /// which WPF expects to be changed on the UI thread; any exception inside is logged and not
    /// rethrown.
    /// </summary>
    private void Recorder_VS_ConnStateChangedEvent(object sender, VS_ConnStateChangedEventArgs e)
    {
      Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {

          // on license config received create panels
          if (e.ChangeType == VS_ConnStateChangeType.VS_LICENSE_CONFIG)
          {
            // setup panels only if license states are different
            if (e.IsVitalSignsLicensed != _isVitalSignsLicensed || e.IsNirsLicensed != _isNirsLicensed)
            {
              // create panels only once, when panels collection is empty
              if (VS_Devices_SettingsPanelViewModels.Count == 0)
              {
                // The flags change only here, inside the empty-collection branch, so after the
                // first build a later license event with other values passes the check above but
                // neither rebuilds panels nor updates the flags.
                _isVitalSignsLicensed = e.IsVitalSignsLicensed;
                _isNirsLicensed = e.IsNirsLicensed;

                // Panels per license: vital signs only gives Slot 1; NIRS only gives Slot 1 and
                // the NIRS slot; both licenses give Slot 1, Slot 2 and the NIRS slot, three
                // panels.
                if (_isVitalSignsLicensed || _isNirsLicensed) // for Slot 1
                {
                  VS_SettingsPanelViewModel panelViewModel = new VS_SettingsPanelViewModel(RecorderProxy,
                    _LoadString("VS_Slot1SettingsGuiTitle"), VitalSignsDeviceSlot.VS_SLOT_1);
                  panelViewModel.PropertyChanged += _VS_SettingsPanel_PropertyChanged;
                  VS_Devices_SettingsPanelViewModels.Add(panelViewModel);
                }

                if (_isVitalSignsLicensed && _isNirsLicensed) // for Slot 2
                {
                  VS_SettingsPanelViewModel panelViewModel = new VS_SettingsPanelViewModel(RecorderProxy,
                    _LoadString("VS_Slot2SettingsGuiTitle"), VitalSignsDeviceSlot.VS_SLOT_2);
                  panelViewModel.PropertyChanged += _VS_SettingsPanel_PropertyChanged;
                  VS_Devices_SettingsPanelViewModels.Add(panelViewModel);
                }

                if (_isNirsLicensed) // for NIRS slot
                {
                  if (VS_Devices_SettingsPanelViewModels.FirstOrDefault(v => v.ThisPanelDeviceSlot == VitalSignsDeviceSlot.VS_NIRS_SLOT) == null)
                  {
                    VS_SettingsPanelViewModel panelViewModel = new VS_SettingsPanelViewModel(RecorderProxy,
                      _LoadString("VS_NirsSlotSettingsGuiTitle"), VitalSignsDeviceSlot.VS_NIRS_SLOT);
                    panelViewModel.PropertyChanged += _VS_SettingsPanel_PropertyChanged;
                    VS_Devices_SettingsPanelViewModels.Add(panelViewModel);
                  }
                }

                // Status and settings are asked for again now that panels exist, so their own
                // handlers can receive the connection state and configuration.
                VitalSignsCommand cmd1 = new VitalSignsCommand(VitalSignsDeviceSlot.VS_ALL, VitalSignsDeviceType.VS_UNKNOWN_DEVICE, VitalSignsCmd.GetStatus, "");
                RecorderProxy.SetInfo(cmd1);
                VitalSignsCommand cmd2 = new VitalSignsCommand(VitalSignsDeviceSlot.VS_ALL, VitalSignsDeviceType.VS_UNKNOWN_DEVICE, VitalSignsCmd.GetSettings, "");
                RecorderProxy.SetInfo(cmd2);
              }
            }
          }

        }
        catch (Exception ex)
        {
          _Logger.Error(ex);
        }
      }));
    }

    /// <summary>
    /// Keeps one device from being active on Slot 1 and Slot 2 at once. It acts only on
    /// Selected_VS_Device changes and only when both licenses are held, the one case where both
    /// parameter panels were created, so the lookup of the other panel finds it.
    /// </summary>
    private void _VS_SettingsPanel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        // for NIRS slot skip
        VS_SettingsPanelViewModel vs_SettingsPanelViewModel = sender as VS_SettingsPanelViewModel;
        if (vs_SettingsPanelViewModel != null
            && e.PropertyName == nameof(vs_SettingsPanelViewModel.Selected_VS_Device)
            && _isVitalSignsLicensed && _isNirsLicensed)
        {
          // The NIRS panel lists only NIRS devices, so its selection never affects the parameter
          // slots.
          if (vs_SettingsPanelViewModel.ThisPanelDeviceSlot != VitalSignsDeviceSlot.VS_NIRS_SLOT)
          {
            // check that same device does not get activated on both parameters slots.
            VitalSignsDeviceSlot otherPanelSlot = vs_SettingsPanelViewModel.ThisPanelDeviceSlot == VitalSignsDeviceSlot.VS_SLOT_1 ?
              VitalSignsDeviceSlot.VS_SLOT_2 : VitalSignsDeviceSlot.VS_SLOT_1;
            VS_SettingsPanelViewModel otherPanelViewModel = VS_Devices_SettingsPanelViewModels.FirstOrDefault(v => v.ThisPanelDeviceSlot == otherPanelSlot);
            VitalSignsDeviceType selectedType = vs_SettingsPanelViewModel.Selected_VS_Device;

            // Choosing no device on this panel frees everything: each of the five parameter
            // devices missing from the other list is appended again, so restored entries end up
            // after the ones that were never removed.
            if (selectedType == VitalSignsDeviceType.VS_NO_DEVICE)
            {
              // add items removed earlier
              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_LIFECARE_PATIENTMONITOR) == null)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_LIFECARE_PATIENTMONITOR));

              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_GIRAFFE_INCUBATOR) == null)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_GIRAFFE_INCUBATOR));

              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_CAMINO_ICP_MONITOR) == null)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_CAMINO_ICP_MONITOR));

              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_PATIENTMONITOR) == null)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_PATIENTMONITOR));

              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_ARCTICSUN_PATIENTMONITOR) == null)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_ARCTICSUN_PATIENTMONITOR));
            }
            else
            {
              // remove activated from other panel
              VS_DeviceTypeAndName itemToRemove = otherPanelViewModel.VS_DevicesTN.FirstOrDefault(i => i.DeviceType == selectedType);
              // Example: Slot 1 changes from Giraffe Incubator to Camino ICP; Camino ICP is
              // removed from Slot 2's list here, and Giraffe Incubator, removed earlier, is
              // appended back by the checks below.
              if (itemToRemove != null)
                otherPanelViewModel.VS_DevicesTN.Remove(itemToRemove);

              // add other items if they are not already added, on earlier No device selection
              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_LIFECARE_PATIENTMONITOR) == null &&
                selectedType != VitalSignsDeviceType.VS_LIFECARE_PATIENTMONITOR)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_LIFECARE_PATIENTMONITOR));

              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_GIRAFFE_INCUBATOR) == null &&
                selectedType != VitalSignsDeviceType.VS_GIRAFFE_INCUBATOR)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_GIRAFFE_INCUBATOR));

              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_CAMINO_ICP_MONITOR) == null &&
                selectedType != VitalSignsDeviceType.VS_CAMINO_ICP_MONITOR)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_CAMINO_ICP_MONITOR));

              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_PATIENTMONITOR) == null &&
                selectedType != VitalSignsDeviceType.VS_PATIENTMONITOR)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_PATIENTMONITOR));

              if (otherPanelViewModel.VS_DevicesTN.FirstOrDefault(v => v.DeviceType == VitalSignsDeviceType.VS_ARCTICSUN_PATIENTMONITOR) == null &&
                selectedType != VitalSignsDeviceType.VS_ARCTICSUN_PATIENTMONITOR)
                otherPanelViewModel.VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_ARCTICSUN_PATIENTMONITOR));
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Exceptions are logged and not passed back to the code that raised PropertyChanged.
        _Logger.Error("_VS_SettingsPanel_PropertyChanged handler error.", ex);
      }
    }
  }

  /// <summary>
  /// Pairs a device type with the display name shown in the device lists; the constructor fixes the
  /// name from the type.
  /// </summary>
  public class VS_DeviceTypeAndName
  {
    public VS_DeviceTypeAndName(VitalSignsDeviceType deviceType)
    {
      DeviceType = deviceType;
      // Types not listed here, such as VS_UNKNOWN_DEVICE, leave DeviceName null; VS_NO_DEVICE gets
      // an empty name, so the first list entry shows blank.
      switch (deviceType)
      {
        case VitalSignsDeviceType.VS_NO_DEVICE:
          DeviceName = "";
          break;
        case VitalSignsDeviceType.VS_LIFECARE_PATIENTMONITOR:
          DeviceName = "Philips V series";
          break;
        case VitalSignsDeviceType.VS_GIRAFFE_INCUBATOR:
          DeviceName = "Giraffe Incubator";
          break;
        case VitalSignsDeviceType.VS_INVOS_NIRS:
          DeviceName = "Invos NIRS";
          break;
        case VitalSignsDeviceType.VS_FORESIGHT_NIRS:
          DeviceName = "Fore-Sight";
          break;
        case VitalSignsDeviceType.VS_CAMINO_ICP_MONITOR:
          DeviceName = "Camino ICP";
          break;
        case VitalSignsDeviceType.VS_EGOS600:
          DeviceName = "EGOS-600 NIRS";
          break;
        case VitalSignsDeviceType.VS_PATIENTMONITOR:
          DeviceName = "Philips MP series";
          break;
        case VitalSignsDeviceType.VS_ARCTICSUN_PATIENTMONITOR:
          DeviceName = "Artic Sun";
          break;
      }
    }

    public VitalSignsDeviceType DeviceType { get; set; }
    public string DeviceName { get; set; }
  }

  /// <summary>
  /// One settings panel for a single device slot: its device list depends on the slot, and its
  /// properties mirror and drive the recorder's connection for that slot.
  /// </summary>
  public class VS_SettingsPanelViewModel : ViewModelBase
  {
    protected RecorderProxy _recorderProxy;
    /// <summary>
    /// Starts as no device, matching the entry every panel puts first in its list.
    /// </summary>
    protected VitalSignsDeviceType _selected_VS_Device = VitalSignsDeviceType.VS_NO_DEVICE;
    protected SerialPortsHelper _serialPorts = new SerialPortsHelper();
    /// <summary>
    /// Holds the port name sent to the recorder; the setter maps a chosen port description to its
    /// name.
    /// </summary>
    private string _vs_SerialPort;
    private VS_StatusChanged _vs_ConnectedStatus;
    private string _vs_ConnectedStatusString;
    /// <summary>
    /// Empty means there is no error to show; _GetSerialErrorString returns empty for an OK state.
    /// </summary>
    private string _vs_ComOpenError = "";

    public VS_SettingsPanelViewModel(RecorderProxy recorderProxy, string panelTitle, VitalSignsDeviceSlot deviceSlot)
    {
      _recorderProxy = recorderProxy;
      // Every panel receives every recorder event and filters by slot in the handler; Dispose
      // removes this subscription.
      _recorderProxy.VS_ConnStateChangedEvent += Recorder_VS_ConnStateChangedEvent;

      VS_PanelTitle = panelTitle;
      ThisPanelDeviceSlot = deviceSlot;

      VS_DevicesTN = new ObservableCollection<VS_DeviceTypeAndName>();
      VS_DevicesViewSource = new CollectionViewSource();
      VS_DevicesViewSource.Source = VS_DevicesTN;

      VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_NO_DEVICE));
      // Slots 1 and 2 offer the five parameter devices and the NIRS slot the three NIRS devices;
      // any other slot value gets only the no-device entry.
      if (deviceSlot == VitalSignsDeviceSlot.VS_SLOT_1 || deviceSlot == VitalSignsDeviceSlot.VS_SLOT_2)
      {
        VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_PATIENTMONITOR));
        VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_LIFECARE_PATIENTMONITOR));
        VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_GIRAFFE_INCUBATOR));
        VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_CAMINO_ICP_MONITOR));
        VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_ARCTICSUN_PATIENTMONITOR));
      }
      else if (deviceSlot == VitalSignsDeviceSlot.VS_NIRS_SLOT)
      {
        VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_INVOS_NIRS));
        VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_FORESIGHT_NIRS));
        VS_DevicesTN.Add(new VS_DeviceTypeAndName(VitalSignsDeviceType.VS_EGOS600));
      }
      // The null-conditional lets a missing amplifier setup skip the extra ports here;
      // UpdateAvailableSerialPorts reads AmplifierId the same way.
      if (AmplifierConstants.IsStratusAmplifier(_recorderProxy.AmplifierSetup?.AmplifierId))
      {
        _SetStratusAmpAdditionalPorts();
      }
      // Runs after any Stratus extra ports are set, the same order UpdateAvailableSerialPorts
      // uses; its return value is not used here.
      _serialPorts.UpdateSerialPortsList();
    }

    /// <summary>
    /// Removes the recorder subscription so a disposed panel stops reacting to events for its slot.
    /// </summary>
    public override void Dispose()
    {
      _recorderProxy.VS_ConnStateChangedEvent -= Recorder_VS_ConnStateChangedEvent;
      base.Dispose();
    }

    public String VS_PanelTitle { get; protected set; }
    public VitalSignsDeviceSlot ThisPanelDeviceSlot { get; protected set; }

    private void Recorder_VS_ConnStateChangedEvent(object sender, VS_ConnStateChangedEventArgs e)
    {
      try
      {
        // Only events tagged with this panel's slot get past this check; everything else returns
        // at once.
        if (e.DeviceSlot != ThisPanelDeviceSlot)
          return;

        switch (e.ChangeType)
        {
          case VS_ConnStateChangeType.VS_SETTINGS:
            // Settings from the recorder are written to the backing fields, not the setters, so no
            // Connect command is sent back and no user change is logged; only the notifications
            // are raised, on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
              _selected_VS_Device = e.DeviceType;
              _vs_SerialPort = e.SerialPort;
              _SendPropertyChanged(nameof(Selected_VS_Device));
              _SendPropertyChanged(nameof(VS_SerialPort));
            }));
            break;
          // These two cases use the property setters directly on the thread that raised the event,
          // so their change notifications are raised there as well.
          case VS_ConnStateChangeType.VS_OPEN_COM_PORT_ERROR:
            VS_ComOpenError = _GetSerialErrorString(e.SerialIO_Error, e.SerialErrorMessage);
            break;
          case VS_ConnStateChangeType.VS_CONN_STATE:
            VS_ConnectedStatus = e.StatusChanged;
            break;
        }
      }
      catch (Exception ex)
      {
        _logger.Error("Recorder_VS_ConnStateChangedEvent failed.", ex);
      }
    }

    public ObservableCollection<VS_DeviceTypeAndName> VS_DevicesTN { get; protected set; }

    public CollectionViewSource VS_DevicesViewSource { get; protected set; }

    public VitalSignsDeviceType Selected_VS_Device
    {
      get => _selected_VS_Device;
      // A change is logged and announced, but the recorder is told only after it has reported
      // status for all devices; before that, a selection changes just the local value.
      set
      {
        if (_selected_VS_Device != value)
        {
          _logger.Info($"set {nameof(Selected_VS_Device)} ({ThisPanelDeviceSlot.ToString()}), value='{value.ToString()}'");
          _selected_VS_Device = value;
          _SendPropertyChanged(nameof(Selected_VS_Device));
          if (_recorderProxy.IsStatusForAllVitalSignsDevicesReceived)
          {
            // Choosing no device clears the port, status and error first, so Connect goes out with
            // VS_NO_DEVICE and an empty port.
            if (value == VitalSignsDeviceType.VS_NO_DEVICE)
            {
              _vs_SerialPort = "";
              _SendPropertyChanged(nameof(VS_SerialPort));
              VS_ConnectedStatus = VS_StatusChanged.VS_NOT_CONNECTED;
              VS_ComOpenError = "";
            }
            // For a real device, this Connect carries whatever port was chosen earlier, which may
            // still be empty.
            _recorderProxy.SendVitalSignsCommand(ThisPanelDeviceSlot, _selected_VS_Device, VitalSignsCmd.Connect, _vs_SerialPort);
          }
        }
      }
    }

    public SerialPortsCollection AvailableSerialPorts
    {
      get
      {
        return _serialPorts.AvailableSerialPorts;
      }
    }

    /// <summary>
    /// Re-registers the Stratus ports, then raises a change notification for AvailableSerialPorts
    /// only when UpdateSerialPortsList returns true.
    /// </summary>
    public void UpdateAvailableSerialPorts()
    {
      if (AmplifierConstants.IsStratusAmplifier(_recorderProxy.AmplifierSetup?.AmplifierId))
        _SetStratusAmpAdditionalPorts();
      if (_serialPorts.UpdateSerialPortsList())
        _SendPropertyChanged(nameof(AvailableSerialPorts));
    }

    /// <summary>
    /// Each tuple from StratusVS gives Item1 as the port name and Item2 as its description.
    /// </summary>
    protected void _SetStratusAmpAdditionalPorts()
    {
      var stratusAmpPorts = VitalSignsCommon.StratusVS.GetStratusCM1_SerialPortNames();
      List<SerialPortDescription> _additionalPorts = new List<SerialPortDescription>();
      foreach (var item in stratusAmpPorts)
      {
        _additionalPorts.Add(new SerialPortDescription()
        {
          PortName = item.Item1,
          PortDescription = item.Item2,
        });
      }
      _serialPorts.SetAdditionalPorts(_additionalPorts);
    }

    public string VS_SerialPort
    {
      get => _vs_SerialPort;
      // Accepts either a port description or a name: a value matching a listed description is
      // stored as that port's name, and any other value is stored as is. While no device is
      // selected every value becomes empty, so setting COM3 then stores an empty string. Any
      // accepted change clears the error, marks the slot not connected, and reconnects once all
      // device status has arrived.
      set
      {
        if (_vs_SerialPort != value)
        {
          // The incoming value is logged before the no-device override below.
          _logger.Info($"set {nameof(VS_SerialPort)} ({ThisPanelDeviceSlot.ToString()}, {_selected_VS_Device.ToString()}), value='{value}'");
          if (_selected_VS_Device == VitalSignsDeviceType.VS_NO_DEVICE)
          {
            value = "";
          }
          SerialPortDescription serialPort = AvailableSerialPorts.FirstOrDefault(s => s.PortDescription == value);
          if (serialPort != null)
            _vs_SerialPort = serialPort.PortName;
          else
            _vs_SerialPort = value;
          _SendPropertyChanged(nameof(VS_SerialPort));
          VS_ComOpenError = "";
          VS_ConnectedStatus = VS_StatusChanged.VS_NOT_CONNECTED;
          if (_recorderProxy.IsStatusForAllVitalSignsDevicesReceived)
          {
            _recorderProxy.SendVitalSignsCommand(ThisPanelDeviceSlot, _selected_VS_Device, VitalSignsCmd.Connect, _vs_SerialPort);
          }
        }
      }
    }

    /// <summary>
    /// Setting the status also refreshes Is_VS_Connected and the localized status text, which both
    /// derive from it.
    /// </summary>
    public VS_StatusChanged VS_ConnectedStatus
    {
      get => _vs_ConnectedStatus;
      set
      {
        if (_vs_ConnectedStatus != value)
        {
          _vs_ConnectedStatus = value;
          _SendPropertyChanged(nameof(VS_ConnectedStatus));
          _SendPropertyChanged(nameof(Is_VS_Connected));
          VS_ConnectedStatusString = _GetVitalSignsStatusChangedString(value);
        }
      }
    }

    public string VS_ConnectedStatusString
    {
      get => _vs_ConnectedStatusString;
      set
      {
        if (_vs_ConnectedStatusString != value)
        {
          _vs_ConnectedStatusString = value;
          _SendPropertyChanged(nameof(VS_ConnectedStatusString));
        }
      }
    }

    /// <summary>
    /// True only for VS_CONNECTED; every other state, including the connecting ones, counts as not
    /// connected.
    /// </summary>
    public bool Is_VS_Connected
    {
      get
      {
        return _vs_ConnectedStatus == VS_StatusChanged.VS_CONNECTED;
      }
    }

    public string VS_ComOpenError
    {
      get => _vs_ComOpenError;
      set
      {
        if (_vs_ComOpenError != value)
        {
          _vs_ComOpenError = value;
          _SendPropertyChanged(nameof(VS_ComOpenError));
        }
      }
    }

    /// <summary>
    /// Maps each status to its localized text; a value not listed returns null, which then becomes
    /// the status string.
    /// </summary>
    protected string _GetVitalSignsStatusChangedString(VS_StatusChanged status)
    {
      switch (status)
      {
        case VS_StatusChanged.VS_NOT_CONNECTED:
          return Strings.VS_StatusNotConnectedString;
        case VS_StatusChanged.VS_TRY_CONNECTING:
          return Strings.VS_StatusTryConnectingString;
        case VS_StatusChanged.VS_CONNECTING:
          return Strings.VS_StatusConnectingString;
        case VS_StatusChanged.VS_CONNECTED:
          return Strings.VS_StatusConnectedString;
        case VS_StatusChanged.VS_DISCONNECTING:
          return Strings.VS_StatusDisconnectingString;
        case VS_StatusChanged.VS_DISCONNECTED:
          return Strings.VS_StatusDisconnectedString;
        case VS_StatusChanged.VS_COMMS_LOST:
          return Strings.VS_StatusCOMMS_LostString;
        default:
          return null;
      }
    }

    /// <summary>
    /// OK gives an empty string, which clears any shown error. Any other state gives its localized
    /// text, or the enum name for unlisted states, followed by a colon and the port's error
    /// message. For example, VS_ERROR_UNKNOWN with message m gives the unknown-error text plus ":
    /// m".
    /// </summary>
    private string _GetSerialErrorString(VS_SerialIO_Error errorState, string portError)
    {
      string errorString = "";
      if (errorState != VS_SerialIO_Error.OK)
      {
        switch (errorState)
        {
          case VS_SerialIO_Error.VS_ERROR_COM_PORT_INVALID_PROPERTIES:
            errorString = Strings.VS_SerialIO_ErrorComPortPropertiesInvalidString;
            break;
          case VS_SerialIO_Error.VS_ERROR_COM_PORT_NAME_INVALID:
            errorString = Strings.VS_SerialIO_ErrorComPortNameInvalidString;
            break;
          case VS_SerialIO_Error.VS_ERROR_COM_PORT_ALREADY_OPEN:
            errorString = Strings.VS_SerialIO_ErrorComPortAlreadyOpenString;
            break;
          case VS_SerialIO_Error.VS_ERROR_UNKNOWN:
            errorString = Strings.VS_SerialIO_ErrorUnknownErrorString;
            break;
          default:
            errorString = errorState.ToString();
            break;
        }
        errorString = errorString + ": " + portError;

      }
      return errorString;
    }

    // Logger
    private static readonly ILog _logger = LogManager.GetLogger(typeof(VS_SettingsPanelViewModel));
  }
}
