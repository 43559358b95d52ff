/*
 * WCF contracts that add saving the stream to a file, splitting into a new file and stopping to
 * IVideoService; the second contract also adds subscribe and unsubscribe.
 */
using System;
using System.ServiceModel;

namespace Toolbox.VideoService
{
    [ServiceContract()]
    public interface IVideoRecorderService : IVideoService
    {
        [OperationContract()]
        void SaveToVideoFile(String fileName);

        [OperationContract()]
        void SplitFile(String newFile);

        [OperationContract()]
        void StopVideoSave();

        [OperationContract()]
        bool IsVideoSave(out bool pending); 
    }

    /// <summary>
    /// Setting CallbackContract makes this a duplex contract, so it needs a binding that carries
    /// callbacks, such as the TCP or named-pipe bindings built in VideoServiceHost.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IVideoServiceCallback))]
    public interface IVideoRecorderServiceCB : IVideoRecorderService, IVideoService
    {
        [OperationContract()]
        void Subscribe();

        [OperationContract()]
        void Unsubscribe();

    }
}
