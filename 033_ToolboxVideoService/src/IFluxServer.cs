/*
 * Contract for a source that keeps a set of IFluxClient receivers and reports frame sizes, audio
 * format and codec bytes.
 */
namespace Toolbox.VideoService
{
    public interface IFluxServer
    {
        void RegisterClient(IFluxClient client);
        void RemoveClient(IFluxClient client);
        int Width();
        int Height();
        int RenderWidth();
        int RenderHeight();
        bool IsAudio();
        /// <summary>
        /// Results come back through the three ref arguments, so callers pass already-initialized
        /// variables.
        /// </summary>
        void GetAudioFormat(ref int rate, ref int bits, ref int channels);
        byte[] GetCodec();
    }
}
