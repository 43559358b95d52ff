using System.Windows.Input;

namespace ralvaTra.Signum.ViewModels.Settings
{
    /// <summary>
    /// A settings screen that can ask to save, apply or discard its pending changes before it is
    /// left (InterceptLeaveTabControl of ralvaTra.Signum.Controls asks it).
    /// </summary>
    public interface ISaveApplyDiscardViewModel
    {
        bool IsChanged { get; }
        bool IsCatchupInProgress { get; }
        bool IsAcquireSystem { get; }
        bool ShouldBeRecordingToAmp { get; }
        bool IsAmplifierConnected { get; }
        ICommand SaveCommand { get; }
        ICommand ApplyCommand { get; }
        ICommand DiscardCommand { get; }
    }
}
