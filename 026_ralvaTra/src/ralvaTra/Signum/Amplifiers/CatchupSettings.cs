/*
 * Reads catch-up options from the application's appSettings into fields and exposes them through
 * read-only properties. Until LoadSettings runs, CatchupEnabled is true and every other value is
 * false or zero; afterwards any key that is missing or fails to parse falls back to its own
 * default.
 */
using System.Configuration;

namespace ralvaTra.Signum.Amplifiers
{
    public class CatchupSettings
    {
        /// <summary>
        /// Initialised to true so the flag reads as enabled even if LoadSettings is never called.
        /// </summary>
        protected bool _catchupEnabled = true;
        protected bool _createCatchupEvent;
        protected int _catchupChunkSizeMillisec;
        protected int _maxTimeLengthCatchupBuffer;
        protected int _maxSizeCatchupBuffer;

        public void LoadSettings()
        {
            // TryParse writes false into the out field when it fails, so the fallback below has to
            // restore true explicitly.
            if (!bool.TryParse(ConfigurationManager.AppSettings["CatchupEnabled"], out _catchupEnabled))
            {
                _catchupEnabled = true;
            }
            if (!int.TryParse(ConfigurationManager.AppSettings["CatchupChunkSize"], out _catchupChunkSizeMillisec))
            {
                _catchupChunkSizeMillisec = 10000;
            }
            if (!int.TryParse(ConfigurationManager.AppSettings["MaxTimeLengthCatchupBuffer"], out _maxTimeLengthCatchupBuffer))
            {
                _maxTimeLengthCatchupBuffer = 3600;
            }
            // The setting is given in megabytes and stored in bytes, e.g. 200 becomes 200 * 1024 *
            // 1024 = 209,715,200.
            if (int.TryParse(ConfigurationManager.AppSettings["MaxSizeCatchupBuffer"], out int maxSizeMBytes))
            {
                _maxSizeCatchupBuffer = maxSizeMBytes * 1024 * 1024;
            }
            else// default max is 500 MB
            {
                _maxSizeCatchupBuffer = 524288000;
            }

            if (!bool.TryParse(ConfigurationManager.AppSettings["CreateCatchupEvent"], out _createCatchupEvent))
            {
                _createCatchupEvent = false;
            }
        }

        public bool CatchupEnabled
        {
            get { return _catchupEnabled; }
        }

        public bool CreateCatchupEvent
        {
            get { return _createCatchupEvent; }
        }

        public int ChunkSizeMillisec
        {
            get { return _catchupChunkSizeMillisec; }
        }

        public int MaxTimeLengthCatchupBuffer
        {
            get { return _maxTimeLengthCatchupBuffer; }
        }

        public int MaxSizeCatchupBuffer
        {
            get { return _maxSizeCatchupBuffer; }
        }
    }
}
