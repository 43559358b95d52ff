/*
 * Carries a time page, given by its start and length, plus a reload flag, to event handlers; every
 * constructor funnels into Prepare, which can also refill an existing instance.
 */
using System;

namespace ralvaTra.Signum.Data {
    public class PagerEventArgs : EventArgs {
        public PagerEventArgs() :
            this( DateTime.MinValue, TimeSpan.MinValue, false ) {
        }


        public PagerEventArgs( DateTime time, TimeSpan duration ) :
            this( time, duration, false ) {
        }


        public PagerEventArgs( DateTime time, TimeSpan duration, bool reload ) {
            Prepare( time, duration, reload );
        }


        public void Prepare( DateTime time, TimeSpan duration, bool reload ) {
            PageDuration = duration;
            PageStart = time;
            Reload = reload;
        }

        public DateTime PageStart { get; set; }
        public TimeSpan PageDuration { get; set; }
        public bool Reload { get; set; }


        public bool IsOnPage( DateTime date ) {
            // The range is half-open: for a page starting at 10:00 that lasts one hour, 10:00 is
            // on the page but 11:00 is not.
            return date >= PageStart && date < PageStart + PageDuration;
        }
    }
}
