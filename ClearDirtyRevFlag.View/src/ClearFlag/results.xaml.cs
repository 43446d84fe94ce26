/*
 * Shows the cleared children and cleared ancestors in two grids whose columns are set up once.
 * When each grid loads, its first two generated columns are swapped for 25-pixel icon columns
 * built from the dtState and dtTField resources. All columns are then made read-only, header
 * underscores are doubled, and the handler detaches itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ClearDirtyRevFlag.View.ClearFlag
{
    /// <summary>
    /// Interaction logic for results.xaml
    /// </summary>
    public partial class Results : UserControl
    {
        public Results()
        {
            InitializeComponent();           
        }

        /// <summary>
        /// Runs when the grid loads and replaces the first two generated columns with 25-pixel icon
        /// columns, once. If no columns are generated yet, it does nothing.
        /// </summary>
        private void ChildrenLoaded(object sender, RoutedEventArgs e)
        {
            // When no columns exist yet, the handler stays subscribed and tries again on the next
            // Loaded.
            if(gridChildrenCleared.Columns.Count > 0)
            {                
                // Replacing by index drops the first two generated columns. For example, [s, t,
                // name, …] becomes [state icon, tfield icon, name, …].
                this.gridChildrenCleared.Columns[0] = new DataGridTemplateColumn()
                {
                    Header = "",                    
                    CellTemplate = (DataTemplate)this.Resources["dtState"],
                    Width = 25d,                                  
                };

                this.gridChildrenCleared.Columns[1] = new DataGridTemplateColumn()
                {
                    Header = "",
                    CellTemplate = (DataTemplate)this.Resources["dtTField"],
                    Width = 25d,                    
                };
                

                foreach (DataGridColumn c in this.gridChildrenCleared.Columns)
                {
                    c.IsReadOnly = true;
                    if (c.Header != null)
                    {
                        // Doubling stops WPF from reading a single underscore as an access-key
                        // marker, so names such as PART_NO show in full.
                        c.Header = c.Header.ToString().Replace("_", "__");
                    }
                }
                // Done once: a second Loaded would double the underscores again.
                gridChildrenCleared.Loaded -= ChildrenLoaded;
            }
        }   
        
        /// <summary>
        /// Does the same setup for the ancestors grid as ChildrenLoaded does for the children grid;
        /// the integer 25 converts to a DataGridLength.
        /// </summary>
        private void Ancestors_Loaded(object sender, RoutedEventArgs e)
        {
            if (gridAncestorsCleared.Columns.Count > 0)
            {
                this.gridAncestorsCleared.Columns[0] = new DataGridTemplateColumn()
                {
                    Header = "",
                    CellTemplate = (DataTemplate)this.Resources["dtState"],
                    Width = 25,
                };

                this.gridAncestorsCleared.Columns[1] = new DataGridTemplateColumn()
                {
                    Header = "",
                    CellTemplate = (DataTemplate)this.Resources["dtTField"],
                    Width = 25,                    
                };

                foreach (DataGridColumn c in this.gridAncestorsCleared.Columns)
                {
                    c.IsReadOnly = true;

                    if (c.Header != null)
                    {
                        c.Header = c.Header.ToString().Replace("_", "__");
                    }
                }
                // Detached only after a pass that found columns, for the same reason as the
                // children grid: running again would double the underscores twice.
                gridAncestorsCleared.Loaded -= Ancestors_Loaded;
            }
        }
    }
}
