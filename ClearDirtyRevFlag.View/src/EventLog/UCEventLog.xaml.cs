using System.Windows;
using System.Windows.Controls;

namespace ClearDirtyRevFlag.View.EventLog
{
    /// <summary>
    /// Interaction logic for UCEventLog.xaml
    /// </summary>
    public partial class UCEventLog : UserControl
    {
        /// <summary>
        /// Empty control; its constructor only loads the XAML.
        /// </summary>
        public UCEventLog()
        {
            InitializeComponent();
        }
    }
}
