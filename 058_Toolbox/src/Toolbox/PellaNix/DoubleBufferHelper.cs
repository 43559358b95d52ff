namespace Toolbox.PellaNix
{
    /// <summary>
    /// Lets go of sample buffers kept for reuse. The managed build allocates its buffers per call and
    /// keeps none, so there is nothing to release.
    /// </summary>
    public static class DoubleBufferHelper
    {
        public static void CleanAvailableBuffers()
        {
        }
    }
}
