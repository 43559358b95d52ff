/*
 * Reads and stores the mains notch frequency in the configuration database and manages two inbound
 * Windows Firewall rules. _LoadValues reads the stored frequency and scans the existing firewall
 * rules by name. The bound properties then let the user pick a frequency and choose which rules to
 * add. On Next, the chosen frequency is stored, and each selected rule that wasn't found is added
 * through the HNetCfg COM firewall API. Firewall errors are logged and never stop navigation.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Server.Config.Wizard.ViewModels;
using ralvaTra.Signum.Server;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using System;
using NetFwTypeLib;
using System.Linq;

namespace ralvaTra.Acquire.Config.Wizard.ViewModels
{
    /// <summary>
    /// Wizard step that stores the mains notch frequency and optionally adds firewall rules for the
    /// Stratus and TELLERA amplifiers.
    /// </summary>
    public class SelectNotchFrequencyStepViewModel : ServerConfigWizardViewModelBase
    {
        /// <summary>
        /// Held as a double for binding, but only whole values equal to a NotchFrequency member's
        /// integer value are accepted or stored.
        /// </summary>
        private double _selectedNotchFilterFrequency;
        private ralvaTra.Patient.Data.IPatientData _patientData;        

        public override System.Uri ViewPath
        {
            get
            {
                return new System.Uri(@"pack://application:,,,/ralvaTra.Acquire.Controls;component/Config/Wizard/Pages/SelectNotchFrequencyStepPage.xaml");
            }
        }

        public double SelectedNotchFilterFrequency
        {
            get { return _selectedNotchFilterFrequency; }
            set 
            { 
                _selectedNotchFilterFrequency = value;
                _SendPropertyChanged("SelectedNotchFilterFrequency");
            }
        }
        
        public SelectNotchFrequencyStepViewModel(ServerConfigWizardStateManager state) : base(state)
        {
        }

        /// <summary>
        /// The double is turned into text and parsed as the enum. A whole value set from
        /// (int)NotchFrequency.Hz50 formats without decimals and parses back to Hz50, so Next is
        /// allowed. A fractional value fails to parse, and Unknown is rejected explicitly.
        /// </summary>
        protected override bool _CanNavigateNext()
        {
            if (!base._CanNavigateNext())
            {
                return false;
            }
            NotchFrequency hz;

            return Enum.TryParse(SelectedNotchFilterFrequency.ToString(), out hz)  && hz != NotchFrequency.Unknown;
        }
        /// <summary>
        /// Stores the frequency first, then applies the firewall choices, both under a wait cursor,
        /// and only then lets base navigation continue.
        /// </summary>
        protected override void _OnExecuteNavigateNext()
        {

            using (new WaitCursor(wait: false))
            {
                NotchFrequency freq = NotchFrequency.Unknown;
               
                // A value that matches neither member stays Unknown and is stored as Unknown.
                if (SelectedNotchFilterFrequency == (int)NotchFrequency.Hz50)
                {
                    freq = NotchFrequency.Hz50;
                }
                else if (SelectedNotchFilterFrequency == (int)NotchFrequency.Hz60)
                {
                    freq = NotchFrequency.Hz60;
                }

                using (var sc = new ralvaTra.Signum.Server.ConfigDomain(ralvaTra.Signum.Server.Data.ConnectionStringHelper.ConfigConnectionString))
                {
                    sc.SetNotchFrequency(freq);
                }

                _ApplyFirewallRulesSelection();
            }

            base._OnExecuteNavigateNext();
        }

        /// <summary>
        /// Reads the stored frequency. Unknown and any value not listed fall back to the Hz50
        /// member, so the page always opens on a valid choice.
        /// </summary>
        protected override void _LoadValues()
        {
            using (new WaitCursor(wait: false))
            {                
                NotchFrequency freq = NotchFrequency.Unknown;

                using (var sc = new ralvaTra.Signum.Server.ConfigDomain(ralvaTra.Signum.Server.Data.ConnectionStringHelper.ConfigConnectionString))
                {
                    freq = sc.GetNotchFrequency();
                }

                switch (freq)
                {
                    case NotchFrequency.Unknown:
                        SelectedNotchFilterFrequency = (int)NotchFrequency.Hz50;
                        break;
                    case NotchFrequency.Hz50:
                        SelectedNotchFilterFrequency = (int)NotchFrequency.Hz50;
                        break;
                    case NotchFrequency.Hz60:
                        SelectedNotchFilterFrequency = (int)NotchFrequency.Hz60;
                        break;
                    default:
                        SelectedNotchFilterFrequency = (int)NotchFrequency.Hz50;
                        break;
                }

                _LoadFirewallRulesValues();
            }
        }

        protected override void _LoadDefaults()
        {
            // Defaults come from DefaultUserSetting and not from the database.
            SelectedNotchFilterFrequency = DefaultUserSetting.NotchFrequency;   
        }


        /// <summary>
        /// Defaults to true, so a rule that wasn't found is added on Next unless the user clears
        /// the option.
        /// </summary>
        protected bool _AddStratusAmplifierFirewallRule = true;
        public bool AddStratusAmplifierFirewallRule
        {
            get { return _AddStratusAmplifierFirewallRule; }
            set
            {
                _SendPropertyChanged("AddStratusAmplifierFirewallRule");
                _AddStratusAmplifierFirewallRule = value;
            }
        }

        protected bool _IsFirewallEnabled;
        protected bool _StratusRuleExists;
        /// <summary>
        /// The checkbox is usable only when the firewall is on in at least one profile and no rule
        /// with the Stratus name was found.
        /// </summary>
        public bool IsEnabled_AddStratusAmplifierFirewallRule
        {
            get
            { return (_IsFirewallEnabled && !_StratusRuleExists); }
        }

        protected bool _AddTELLERAAmplifierFirewallRule = true;
        public bool AddTELLERAAmplifierFirewallRule
        {
            get { return _AddTELLERAAmplifierFirewallRule; }
            set
            {
                _SendPropertyChanged("AddTELLERAAmplifierFirewallRule");
                _AddTELLERAAmplifierFirewallRule = value;
            }
        }        

        protected bool _TELLERARuleExists;
        public bool IsEnabled_AddTELLERAAmplifierFirewallRule
        {
            get
            { return (_IsFirewallEnabled && !_TELLERARuleExists); }
        }

        protected string _StratusRuleName = "Stratus Amplifier";
        protected string _TELLERARuleName = "TELLERA Amplifier";

        /// <summary>
        /// Firewall state and rule existence are read once here. The rule list is scanned only when
        /// some profile has the firewall on, so with it off both exists flags stay false.
        /// </summary>
        protected void _LoadFirewallRulesValues()
        {
            try
            {
                _IsFirewallEnabled = _CheckIsFirewallEnabled();
                if (_IsFirewallEnabled)
                {
                    foreach (INetFwRule rule in _Policy.Rules)
                    {
                        // Matching is by exact rule name. The exists flags are only ever set to
                        // true in this class.
                        if (rule.Name == _StratusRuleName)
                        { _StratusRuleExists = true; }
                        if (rule.Name == _TELLERARuleName)
                        { _TELLERARuleExists = true; }
                    }
                }
                // Raised after the scan so that bound controls re-read the computed IsEnabled
                // properties, which have no setters of their own.
                _SendPropertyChanged("IsEnabled_AddStratusAmplifierFirewallRule");
                _SendPropertyChanged("IsEnabled_AddTELLERAAmplifierFirewallRule");
            }
            catch (Exception e)
            {
                _Logger.Error("_LoadFirewallRulesValues failed. Error: ", e);
            }
        }

        protected void _ApplyFirewallRulesSelection()
        {
            try
            {
                // A rule is added only when it wasn't found and its option is still checked. If
                // the firewall was off at load, the exists flags are false, so a checked option
                // still adds its rule.
                if (!_StratusRuleExists && _AddStratusAmplifierFirewallRule)
                { _AddRule(_StratusRuleName, "Allow Stratus Amplifier to reconnect to Acquire", "4448"); }
                if (!_TELLERARuleExists && _AddTELLERAAmplifierFirewallRule)
                { _AddRule(_TELLERARuleName, "Allow connections from TELLERA Amplifier", "4000-4007"); }
            }
            catch (Exception e)
            {
                _Logger.Error("_ApplyFirewallRulesSelection failed. Error: ", e);
            }
        }

        /// <summary>
        /// Builds an enabled inbound-allow TCP rule on all interface types and adds it to the
        /// current policy. Failures are logged per rule, so one failed rule doesn't block the
        /// other.
        /// </summary>
        protected void _AddRule(string ruleName, string ruleDescription, string ports)
        {
            try
            {
                var rule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                rule.Description = ruleDescription;
                rule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                // Takes the port text as given: a single port such as "4448" or a range such as
                // "4000-4007".
                rule.LocalPorts = ports;
                rule.InterfaceTypes = "All";
                rule.Enabled = true;
                rule.Name = ruleName;
                _Policy.Rules.Add(rule);
            }
            catch (Exception e)
            {
                _Logger.Error("_AddRule failed for " + ruleName + ". Error: ", e);
            }
        }

        protected bool _CheckIsFirewallEnabled()
        {
            try
            {
                // The || stops at the first profile found enabled. Any COM exception is logged and
                // counts as a disabled firewall.
                return (_PublicFirewallEnabled() || _PrivateFirewallEnabled() || _DomainFirewallEnabled());
            }
            catch (Exception e)
            {
                _Logger.Error("_CheckIsFirewallEnabled. Error: ", e);
            }
            return false;
        }

        /// <summary>
        /// Each access creates a new firewall policy COM object, so every profile check and every
        /// rule operation works on its own instance.
        /// </summary>
        protected INetFwPolicy2 _Policy => (INetFwPolicy2)Activator.CreateInstance((Type.GetTypeFromProgID("HNetCfg.FwPolicy2")));
        protected bool _PublicFirewallEnabled()
        { return _Policy.get_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC); }
        protected bool _PrivateFirewallEnabled()
        { return _Policy.get_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE); }
        protected bool _DomainFirewallEnabled()
        { return _Policy.get_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN); }

    }
}
