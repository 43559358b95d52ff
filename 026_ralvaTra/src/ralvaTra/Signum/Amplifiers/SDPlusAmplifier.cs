/*
 * Specialises the catch-up Stratus amplifier only in how channel resolution is computed; all other
 * behaviour is inherited.
 */
using System;
using SelraLor;
using SelraLor.Tools;
using SelraLor.Packets;
using log4net;
using log4net.Repository.Hierarchy;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Filters;
using SybeTix;


namespace ralvaTra.Signum.Amplifiers
{
    class SDPlusAmplifier : CatchupStratusInterfaceAmplifier
    {
        #region Implementation
        public SDPlusAmplifier() : base()
        {
        }
        protected override double _GetResolution(ChannelDescription desc)
        {
            // The resolution is looked up under the SDPlus constant from the channel's input type
            // id and hardware channel, with zero as the last argument.
            return AmplifierBase.GetResolution(AmplifierConstants.SDPlus, desc.AmplifierInput.Type.AmplifierInputTypeId, desc.HardwareChannel, 0);
        }
        #endregion
    }  // End class SDPlusAmplifier
}
