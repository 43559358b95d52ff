namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Extensions for the interface ISyncable
    /// </summary>
    public static class ISyncableExtensions
    {
        /// <summary>
        /// Is this item new then other.
        /// </summary>
        /// <param name="item">The object</param>
        /// <param name="other">The other object</param>
        /// <returns>Returns if it's true.</returns>
        public static bool IsNewerThan(this ISyncable item, ISyncable other)
        {
            // A null LastUpdated counts as DateTime.MinValue, so an item with a date is newer than
            // one without, and two nulls are not newer than each other.
            return item.LastUpdated.GetValueOrDefault().Ticks > other.LastUpdated.GetValueOrDefault().Ticks;
        }
    }
}
