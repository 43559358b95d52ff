namespace ralvaTra.Signum.ViewModels.Logics
{
    /// <summary>
    /// Instructions queued for the read thread of SignumStateManager.
    /// </summary>
    public enum AsyncReadCommands
    {
        None,
        Abort,
        Read,
        AutoPage,
        Stop
    }
}
