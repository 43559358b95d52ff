/*
 * Event insertion modes: None at 0, then single, multiple, interactive, and left or right modify.
 */
namespace ralvaTra.Signum.Data
{
    public enum EventInsertMode
    {
        None,
        Single,
        Multiple,
        Interact,
        ModifyLeft,
        ModifyRight
    }
}
