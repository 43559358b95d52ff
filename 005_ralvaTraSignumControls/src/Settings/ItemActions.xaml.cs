/*
 * Supplies a row of item action buttons with three pieces of behavior. Six Visibility dependency
 * properties, all defaulting to Visible, can be set by callers. An AddButtonClicked event is
 * raised when the add button is clicked. A Loaded handler stamps UI automation IDs on the buttons,
 * using the last dot-separated segment of the DataContext's ToString text, so the IDs differ per
 * item and are assigned only if a DataContext exists at load time.
 */
using ralvaTra.Patient.CommonUI;
using log4net;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.Settings
{
    public partial class ItemActions : UserControl
    {
        /// <summary>
        /// One logger is shared by all instances and is used only to record failures while
        /// assigning automation IDs.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(ItemActions));

        /// <summary>
        /// The class stores these six values but never reads them in its own code.
        /// </summary>
        public static readonly DependencyProperty AddVisibilityProperty = DependencyProperty.Register("AddVisibility", typeof(Visibility), typeof(ItemActions), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty DeleteVisibilityProperty = DependencyProperty.Register("DeleteVisibility", typeof(Visibility), typeof(ItemActions), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty DuplicateVisibilityProperty = DependencyProperty.Register("DuplicateVisibility", typeof(Visibility), typeof(ItemActions), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty RenameVisibilityProperty = DependencyProperty.Register("RenameVisibility", typeof(Visibility), typeof(ItemActions), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty UpVisibilityProperty = DependencyProperty.Register("UpVisibility", typeof(Visibility), typeof(ItemActions), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty DownVisibilityProperty = DependencyProperty.Register("DownVisibility", typeof(Visibility), typeof(ItemActions), new UIPropertyMetadata(Visibility.Visible));

        public Visibility AddVisibility
        {
            get { return (Visibility)GetValue(AddVisibilityProperty); }
            set { SetValue(AddVisibilityProperty, value); }
        }

        public Visibility DeleteVisibility
        {
            get { return (Visibility)GetValue(DeleteVisibilityProperty); }
            set { SetValue(DeleteVisibilityProperty, value); }
        }
        public Visibility DuplicateVisibility
        {
            get { return (Visibility)GetValue(DuplicateVisibilityProperty); }
            set { SetValue(DuplicateVisibilityProperty, value); }
        }

        public Visibility RenameVisibility
        {
            get { return (Visibility)GetValue(RenameVisibilityProperty); }
            set { SetValue(RenameVisibilityProperty, value); }
        }

        public Visibility UpVisibility
        {
            get { return (Visibility)GetValue(UpVisibilityProperty); }
            set { SetValue(UpVisibilityProperty, value); }
        }

        public Visibility DownVisibility
        {
            get { return (Visibility)GetValue(DownVisibilityProperty); }
            set { SetValue(DownVisibilityProperty, value); }
        }

        /// <summary>
        /// This is a parameterless notification; when nothing is subscribed, a click does nothing.
        /// </summary>
        public event Action AddButtonClicked;

        public ItemActions()
        {
            InitializeComponent();
            // Subscribed right after InitializeComponent, because the button field is only set
            // once the XAML has loaded.
            PART_AddButton.Click += (sender, args) =>
            {
                if (AddButtonClicked != null) {
                    AddButtonClicked();
                }
            };
        }

        private void _Loaded(object sender, RoutedEventArgs e)
        {
            // With no DataContext at load time, no IDs are assigned and the buttons keep whatever
            // IDs they already had.
            if (DataContext != null)
            {
                try
                {
                    string itemName = DataContext.ToString();
                    // Keeps the text after the last dot, so "App.Items.Order" gives index 9 and
                    // itemName "Order", and the add button gets "Aid_Order_AddButton". A name with
                    // no dot (index -1), or whose last dot is at position 0, is used whole.
                    int index = itemName.LastIndexOf(".");
                    if (index > 0) {
                        itemName = itemName.Substring(index + 1);
                    }
                    PART_AddButton.SetValue(AutomationProperties.AutomationIdProperty, "Aid_" + itemName + "_AddButton");
                    PART_DeleteButton.SetValue(AutomationProperties.AutomationIdProperty, "Aid_" + itemName + "_DeleteButton");
                    PART_DownButton.SetValue(AutomationProperties.AutomationIdProperty, "Aid_" + itemName + "_DownButton");
                    PART_DuplicateButton.SetValue(AutomationProperties.AutomationIdProperty, "Aid_" + itemName + "_DuplicateButton");
                    PART_RenameButton.SetValue(AutomationProperties.AutomationIdProperty, "Aid_" + itemName + "_RenameButton");
                }
                catch (Exception ex) { _logger.Error(ex); }
            }
        }
    }
}
