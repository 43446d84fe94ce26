using System.Windows;
using System.Windows.Controls;

namespace ClearDirtyRevFlag.View.ClearFlag
{
    /// <summary>
    /// Interaction logic for verify.xaml
    /// </summary>
    public partial class Verify : UserControl
    {
        public Verify()
        {
            // Empty control; its constructor only loads the XAML.
            InitializeComponent();
        }
    }
}
