/*
 * WCF contracts shared by the video services: start and stop streaming, read sizes, pull packets
 * and control audio, plus a one-way callback carrying a VideoEventType.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Toolbox.VideoService
{
    [ServiceContract()]
    public interface IVideoService
    {
        [OperationContract()]
        Boolean StartStreamingVideo();
        [OperationContract()]
        void StopStreamingVideo();

        [OperationContract()]
        int Width();

        [OperationContract()]
        int Height(); 

        [OperationContract()]
        int RenderWidth();

        [OperationContract()]
        int RenderHeight();

        [OperationContract()]
        byte[] ReadVideoPacket();

        /// <summary>
        /// Returns the packet bytes and reports an id for it through the out argument.
        /// </summary>
        [OperationContract()]
        byte[] ReadVideoPacket2(out uint packetId);

        [OperationContract()]
        void EnableAudio(Boolean enable);

        [OperationContract()]
        Boolean IsAudio();

        [OperationContract()]
        Boolean GetAudioFormat(ref int rate, ref int bits, ref int channels );

        /// <summary>
        /// VideoServiceHost's instance provider calls this when WCF releases a service instance.
        /// </summary>
        [OperationContract()]
        void Cleanup();
    }

    [ServiceContract()]
    public interface IVideoServiceCallback
    {
        /// <summary>
        /// One-way, so the service sends the event without waiting for any reply from the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void VideoServiceEvent(VideoEventType broadcastEvent);
    }

    [DataContractAttribute()]
    public enum VideoEventType
    {
        /// <summary>
        /// EnumMember marks each value for serialization, and only these two values are declared.
        /// </summary>
        [EnumMember()]
        VideoState = 0,
        [EnumMember()]
        FileOpened = 1,
    }

}
