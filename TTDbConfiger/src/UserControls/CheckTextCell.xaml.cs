/*
 * A user control that exposes a check state and a text as dependency properties so XAML can bind
 * and style them.
 */
using System.Windows;
using System.Windows.Controls;

namespace TTDbConfiger.UserControls
{
    /// <summary>
    /// interaction logic for checktextcell.xaml
    /// </summary>
    public partial class CheckTextCell : UserControl
    {
        /// <summary>
        /// Defaults to false. TextContent registers no metadata, so it starts as null.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckTextCell), new PropertyMetadata(false));
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register("TextContent", typeof(string), typeof(CheckTextCell));

        /// <summary>
        /// Bindings and styles call GetValue and SetValue directly, so logic added to these
        /// wrappers would be skipped.
        /// </summary>
        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public CheckTextCell() : base()
        {
            InitializeComponent();
        }
    }
}
