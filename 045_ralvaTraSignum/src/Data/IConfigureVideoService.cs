using System.ServiceModel;

namespace ralvaTra.Signum.Data;

using Signum.Data;


/// <summary>
/// This is the ACQ side of the child connection service.
/// </summary>
[ServiceContract]
public interface IConfigureVideoService
{
    /// <summary>
    /// Sets the number of video streams and number of endpoints per stream.
    /// </summary>
    /// <param name="streamCount">The stream count.</param>
    /// <param name="endpointCount">The endpoint count.</param>
    /// <returns>Whether the configuration was set</returns>
    [OperationContract]
    bool SetVideoEndpointCount(int streamCount, int endpointCount);

    /// <summary>
    /// Gets the video stream endpoints.
    /// </summary>
    /// <param name="sourceIndex">The source index, 0 is master, 1+ is child.</param>
    /// <returns>A list of endpoint Uris</returns>
    [OperationContract]
    ExtendedUri[] GetVideoStreamEndpoints(int sourceIndex);

    /// <summary>
    /// Opens the video stream endpoints i.e. invite connections.
    /// </summary>
    [OperationContract]
    void OpenVideoEndpoints();

    /// <summary>
    /// Closes the video connection and cleans up temporary video files.
    /// </summary>
    [OperationContract]
    void CloseAndCleanupVideo();

    /// <summary>
    /// Pings the server to keep the connection open.
    /// </summary>
    /// <returns>Whether the server is still listening</returns>
    [OperationContract]
    bool Ping();
}
