/*
 * User control holding the search box and children grid; it passes user actions to the
 * VMClearDirtyRevFlag in its DataContext. Every key release in the search box raises the view
 * model's search, which MainWindow answers by resetting the grid's columns. Each selection change
 * copies the grid's selected rows into SelectedChildren.
 */
using ClearDirtyRevFlag.ViewModel.ClearDirtyRevFlag;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ClearDirtyRevFlag.View.ClearFlag
{
    /// <summary>
    /// Interaction logic for childrenMakingParentsDirty.xaml
    /// </summary>
    public partial class ChildrenMakingParentsDirty : UserControl
    {
        public ChildrenMakingParentsDirty()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fires on every key release, navigation keys included, and does nothing if the
        /// DataContext isn't the expected view model.
        /// </summary>
        private void TxtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.DataContext is VMClearDirtyRevFlag vm)
            {
                vm.OnSearchClicked();
            }
        }

        /// <summary>
        /// SelectedChildren is rebuilt from scratch each time, so it always matches the grid's
        /// current selection. Each selected item is cast to DataRowView.
        /// </summary>
        private void gridChildren_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as VMClearDirtyRevFlag;
            vm.SelectedChildren.Clear();
            foreach (System.Data.DataRowView drv in gridChildren.SelectedItems)
            {
                vm.SelectedChildren.Add(drv);
            }

        }
    }
}
