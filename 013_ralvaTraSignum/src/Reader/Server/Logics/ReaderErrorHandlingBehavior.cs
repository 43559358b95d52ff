/*
 * Declares the Reader server's error-handling behavior, taking everything from
 * CustomErrorHandlerBase.
 */
using Toolbox.Utils.Wcf;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace ralvaTra.Signum.Reader.Server.Logics
{
    class ReaderErrorHandlingBehavior : CustomErrorHandlerBase
    {

    }
}
