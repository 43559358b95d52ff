// Stand-in for the WCF "custom token" sample code (namespace Microsoft.ServiceModel.Samples.CustomToken)
// that the ONVIF client used to send a WS-Security UsernameToken with a password digest and a
// camera-clock-corrected timestamp; that code is not in the repository. This stand-in gives the
// credentials to WCF's own UserName token (password sent as text) and ignores the clock offset,
// and HookServiceBehavior adds nothing to the endpoint.
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security.Tokens;

namespace Microsoft.ServiceModel.Samples.CustomToken
{
    public class UsernameInfo
    {
        public string Username { get; private set; }
        public string Password { get; private set; }
        public TimeSpan DeviceTimeDifference { get; private set; }

        public UsernameInfo(string username, string password, TimeSpan deviceTimeDifference)
        {
            Username = username;
            Password = password;
            DeviceTimeDifference = deviceTimeDifference;
        }
    }

    public class UsernameClientCredentials : System.ServiceModel.Description.ClientCredentials
    {
        private readonly UsernameInfo _info;

        public UsernameClientCredentials(UsernameInfo info)
        {
            _info = info;
            UserName.UserName = info.Username;
            UserName.Password = info.Password;
        }

        protected override System.ServiceModel.Description.ClientCredentials CloneCore()
        {
            return new UsernameClientCredentials(_info);
        }
    }

    public class UsernameTokenParameters : UserNameSecurityTokenParameters
    {
    }

    public class HookServiceBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
