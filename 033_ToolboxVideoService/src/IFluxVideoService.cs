/*
 * WCF contract through which a producer asks whether any clients exist, pushes byte-array packets,
 * and sets frame dimensions and audio format.
 */
using System.ServiceModel;

namespace Toolbox.VideoService
{
    [ServiceContract()]
    public interface IFluxVideoService
    {
        [OperationContract()]
        bool AreClients();
        [OperationContract()]
        bool PushPacket(byte[] packet);
        [OperationContract()]
        void SetDimensions(int width, int height, int renderWidth, int renderHeight);
        [OperationContract()]
        void SetAudioFormat(int rate, int bits, int channels);
    }

}
