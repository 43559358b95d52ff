/*
 * WCF contract that adds to IVideoService the operations to open a source by URL, read its
 * duration, seek in seconds and ping.
 */
using System;
using System.ServiceModel;

namespace Toolbox.VideoService
{
    [ServiceContract()]
    public interface IVideoPlayService : IVideoService
    {
        [OperationContract()]
        bool OpenSource(String url);

        [OperationContract()]
        Double Duration();

        [OperationContract()]
        void Seek(Double seconds);

        [OperationContract()]
        void Ping();
    }

}
