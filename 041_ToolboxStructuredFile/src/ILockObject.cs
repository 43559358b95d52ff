/*
 * Contract for objects that can be locked, unlocked and queried for lock state.
 */
namespace Toolbox.StructuredFile
{
    public interface ILockObject
    {
        /// <summary>
        /// The lock kind is chosen from FileAccessor.lockType.
        /// </summary>
        void LockObject(FileAccessor.lockType locktype);
        void UnlockObject();
        bool IsLocked { get; }

    }
}
