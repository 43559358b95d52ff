namespace Toolbox.Utils.Interfaces
{
    /// <summary>
    /// LocalizedMessage is meant to be the resource text named by MessageResourceKey, formatted
    /// with MessageParams. CopyFrom must copy the values and not share the other instance's array.
    /// </summary>
    public interface ILocalizable
    {
        #region public properties
        /// <summary>
        /// Localized message.
        /// </summary>
        string LocalizedMessage { get; }
        /// <summary>
        /// Localization resource key used to refer to the message string in a parent resource file.
        /// </summary>
        string MessageResourceKey { get; }
        /// <summary>
        /// The parameters used when creating the formatted (localizable) message.
        /// </summary>
        string[] MessageParams { get; }
        #endregion

        #region public methods
        /// <summary>
        /// Creates a copy of a localizable class i.e. No reference is passed.
        /// </summary>
        void CopyFrom(ILocalizable other);
        #endregion
    }
}
