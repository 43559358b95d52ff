using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Signum.ViewModels.Settings.Montages;
using Xunit;

namespace ralvaTra.Signum.ViewModels.Tests
{
    /// <summary>A configuration host that holds the given settings; every other call is answered with its default.</summary>
    internal class ConfigHostStandIn : RealProxy
    {
        private readonly ISettingsInfo[] _infos;

        public ConfigHostStandIn(params ISettingsInfo[] infos) : base(typeof(IConfigCache)) { _infos = infos; }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object result = null;
            if (call.MethodName == nameof(IConfigCache.GetConfigInfos22))
                result = _infos.GroupBy(i => i.InfoType).Select(g => Tuple.Create(g.Key, g.ToArray()));
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    public class AmplifierSetupEditTests
    {
        // Needs WPF at run time (Mono has no PresentationFramework): ConfigCacheProxy.Initialize names
        // System.Windows.Application, EditPhoticProgramsViewModel holds a ConfigCollectionViewSource
        // and 026's AmplifierSetupViewModel a CollectionViewSource field, so none of them loads here.
        [Fact(Skip = "needs PresentationFramework, which Mono lacks")]
        public void SelectingASetupOfTheConfigGivesTheAmplifiersSetupViewModelHoldingIt()
        {
            var amplifier = new AmplifierDescription { AmplifierDescriptionId = AmplifierConstants.T4_32AmplifierId, Name = "T4", AmplifierInputs = new AmplifierInput[0] };
            var setup = new AmplifierSetup { Name = "T4 setup", AmplifierSetupId = Guid.NewGuid(), AmplifierId = amplifier.AmplifierDescriptionId, Channels = new ChannelDescriptions() };
            var cache = new ConfigCacheProxy(() => Enumerable.Empty<ralvaTra.Patient.Data.UserGroup>(), (a, b, c) => false);
            cache.Initialize((IConfigCache)new ConfigHostStandIn(amplifier, setup).GetTransparentProxy());
            var state = new ReaderStateManager { ConfigCache = cache };
            var edit = new AcquisitionGroupViewModel(state).AmplifierSetupEditViewModel;

            edit.SelectedAmplifierSetup = edit.AmplifierSetups.Single();

            // ralvaTra.Signum.Amplifiers is loaded by name from the test's folder
            Assert.Equal(AmplifierConstants.T4AmplifierSetupViewModelType, edit.SelectedAmplifierSetupViewModel.GetType().FullName);
            Assert.Equal(setup.AmplifierSetupId, edit.SelectedAmplifierSetupViewModel.Setup.AmplifierSetupId);
        }
    }
}
