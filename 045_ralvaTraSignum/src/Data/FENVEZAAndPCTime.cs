using System;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// This object is used so that the time can be updated
    /// directly while maintaing the reference for the PCTime
    /// </summary>
    public class FENVEZAAndPcTime : IEEGAndPCTime
    {
        #region Member Variables

        //Time inside FENVEZA
        private DateTime _fenvezaTime;

        //Time on the PC
        private DateTime _pcTime;

        #endregion

        #region Overrides

        /// <summary>
        /// A method used to check if the two instances are
        /// conceptually the same.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // `as` gives null for null or for another type, so those compare unequal without
            // throwing.
            FENVEZAAndPcTime target = (obj as FENVEZAAndPcTime);

            //Before proceeding to compare, first validate.
            //if the specified object is null, return false.
            if (target == null)
                return false;


            //if the specified container has 
            //the same reference with the current instance
            //return true.
            if (this == target)
                return true;

            //Second validation: Compare if both objects
            //are the same types and return false no matches
            if (this.GetType() != target.GetType())
                return false;

            //Now for final solution, compare their
            //properties/field values one by one.
            //If all values match then return true.
            if (this._fenvezaTime != target._fenvezaTime
                || this._pcTime != target._pcTime)
                return false;

            // Reached only when both the device time and the PC time match. DateTime equality
            // compares ticks and ignores Kind, so a Local and a Utc value with the same ticks
            // count as equal.
            return true;
        }

        /// <summary>
        /// Gets the hash code for this object
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();

        }

        #endregion

        #region IEEGAndPCTime Members

        /// <summary>
        /// Gets time inside fenveza
        /// </summary>
        public DateTime FENVEZATime
        {
            get { return _fenvezaTime; }
        }

        /// <summary>
        /// Gets time on the PC
        /// </summary>
        public DateTime PCTime
        {
            get { return _pcTime; }
        }

        #endregion

        #region Construction
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fenvezaTime">fenveza time</param>
        /// <param name="pcTime">PC Time</param>
        public FENVEZAAndPcTime(DateTime fenvezaTime, DateTime pcTime)
        {
            _fenvezaTime = fenvezaTime;
            _pcTime = pcTime;
        }

        /// <summary>
        /// copies the values to the current instance
        /// </summary>
        /// <param name="source"></param>
        public FENVEZAAndPcTime(FENVEZAAndPcTime source)
        {
            // The source must not be null, or this throws NullReferenceException.
            this._fenvezaTime = source._fenvezaTime;
            this._pcTime = source._pcTime;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copy from the another instance
        /// </summary>
        /// <param name="source"></param>
        public void UpdateFrom(FENVEZAAndPcTime source)
        {
            // Changes this instance in place, so every holder of this reference sees the new pair.
            // Both times are replaced together so the pair stays matched. A null source throws.
            _fenvezaTime = source._fenvezaTime;
            _pcTime = source._pcTime;
        }
        #endregion
    }
}
