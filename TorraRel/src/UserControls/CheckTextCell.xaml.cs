/*
 * WPF user control holding a check state and a text, each exposed as a dependency property so both
 * can be bound or styled from XAML. IsChecked defaults to false; TextContent is registered without
 * metadata, so it starts null.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorraRel.UserControls
{
    /// <summary>
    /// Interaction logic for CheckTextCell.xaml
    /// </summary>
    public partial class CheckTextCell : UserControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckTextCell), new PropertyMetadata(false));

        public static readonly DependencyProperty TextContentProperty =
            DependencyProperty.Register("TextContent", typeof(string), typeof(CheckTextCell));

        /// <summary>
        /// Text content
        /// </summary>
        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            // XAML bindings set the dependency property directly and bypass this wrapper, so logic
            // added to the setter would not run for bound values.
            set { SetValue(TextContentProperty, value); }
        }

        /// <summary>
        /// Checked status
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CheckTextCell()
        {
            // Loads the control's XAML markup; it must run before any named element from that
            // markup is used.
            InitializeComponent();
        }



    }
}
