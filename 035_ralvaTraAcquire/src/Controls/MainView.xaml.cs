/*
 * Hosts the main view and exposes IsWarningClosed, a bindable flag that starts false and is
 * switched to true by _CloseWarning.
 */
using System.Windows;
using System.Windows.Controls;

using log4net;

using ralvaTra.Acquire.ViewModels;

namespace ralvaTra.Acquire.Controls
{
    /// <summary>
    /// Interaction logic for mainview.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// WarningClosed(警告メッセージの削除)処理をするかどうかのフラグ
        /// DisplayViewModelからコピー
        /// </summary>
        public bool IsWarningClosed
        {
            get { return (bool)GetValue(IsWarningClosedProperty); }
            set { SetValue(IsWarningClosedProperty, value); }
        }

        public static readonly DependencyProperty IsWarningClosedProperty =
            DependencyProperty.Register("IsWarningClosed", typeof(bool), typeof(MainView), new UIPropertyMetadata(false));

        /// <summary>
        /// MainViewのデフォルトコンストラクタ
        /// </summary>
        public MainView()
        {
            InitializeComponent();
            // Sets a local value of false after construction, matching the registered default.
            IsWarningClosed = false;
        }

        /// <summary>
        /// 警告メッセージのクローズ処理
        /// </summary>
        private void _CloseWarning()
        {
            // Within this class the flag only moves from false to true; the constructor is the
            // only place it is set to false.
            IsWarningClosed = true;
        }
    }
}
