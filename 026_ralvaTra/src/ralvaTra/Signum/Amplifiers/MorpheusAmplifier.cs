/*
 * Declares an amplifier that adds nothing of its own; construction and all behaviour come from
 * CatchupStratusInterfaceAmplifier through its parameterless constructor.
 */
using ralvaTra.Signum.Data;
using SelraLor.Packets;
using log4net;
using log4net.Repository.Hierarchy;
using SelraLor;
using SybeTix;

namespace ralvaTra.Signum.Amplifiers
{
    class MorpheusAmplifier : CatchupStratusInterfaceAmplifier
    {
        public MorpheusAmplifier() : base()
        {
        }
    } // End class MorpheusAmplifier
} // Namespace
