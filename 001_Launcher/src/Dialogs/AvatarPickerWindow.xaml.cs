/*
 * Shows the fixed avatar list in a picker and reports the chosen avatar Id through SelectedIndex.
 * The constructor loads the avatars, makes their image paths absolute, binds them to AvatarList
 * and preselects the entry whose Id equals the passed index. After the window loads, its height is
 * fitted to a four-column grid of square cells. Confirm, or a double-click on a selected entry,
 * stores that Id with DialogResult true. Cancel restores the starting index with DialogResult
 * false, and closing any other way leaves SelectedIndex at -1.
 */
using Launcher.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System;

namespace Launcher.Dialogs 
{
    public partial class AvatarPickerWindow : Window
    {
        List<AvatarOption> _avatars;
        /// <summary>
        /// The selected avatar index.
        /// </summary>
        public int SelectedIndex { get; private set; } = -1;
        private int _initialIndex;
    
        public AvatarPickerWindow(int currentIndex)
        {
            InitializeComponent();
            _initialIndex = currentIndex;
            _avatars = AvatarData.GetAvatars();
            foreach (var avatar in _avatars)
            {
                // Image paths are joined to the application base directory, so they resolve the
                // same way whatever the process working directory is.
                avatar.ImagePath = GetFullPath(avatar.ImagePath);
            }
            AvatarList.ItemsSource = _avatars;

            // If no avatar has this Id, nothing is preselected, and Confirm does nothing until the
            // user picks an entry.
            var selected = _avatars.FirstOrDefault(a => a.Id == currentIndex);
            if (selected != null)
                AvatarList.SelectedItem = selected;

            // The resize waits for Loaded because the list width it needs is only known after
            // layout.
            this.Loaded += (s, e) => ResizeWindowToFitItems();
        }

        private string GetFullPath(string relativePath)
        {
            return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, relativePath);
        }
        
        private void ResizeWindowToFitItems()
        {
            if (_avatars == null || _avatars.Count == 0)
                return;

            int columns = 4; // still using a 4-column layout for uniform rows
            // Rounds up so a partial last row still gets space: 12 avatars give 3 rows, and 13
            // would give 4.
            int rows = (int)Math.Ceiling(_avatars.Count / (double)columns);

            this.Dispatcher.InvokeAsync(() =>
            {
                // Get the actual width from the ListBox
                double actualWidth = AvatarList.ActualWidth;

                // A zero width means layout has not produced a size yet, so the height set in XAML
                // is kept.
                if (actualWidth <= 0)
                    return;

                // Calculate square cell size
                double cellSize = actualWidth / columns;

                // Compute total content height: square images
                double totalListHeight = cellSize * rows;

                // Account for vertical margins/padding in surrounding controls
                double topBottomMargins = 36 + 70 + 40;

                // Final window height = image rows + margins
                double computedHeight = totalListHeight + topBottomMargins;

                // Cap to screen and reasonable bounds
                double workingHeight = SystemParameters.WorkArea.Height;
                // Example: a list 400 wide gives cells 100 high, and 3 rows give 300. Adding 146
                // for margins makes 446, which is then capped at 90% of the work area height.
                this.Height = Math.Min(computedHeight, workingHeight * 0.9);
            }, DispatcherPriority.Loaded);
        }
        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            if (AvatarList.SelectedItem is AvatarOption selected)
            {
                SelectedIndex = selected.Id;
                DialogResult = true;
                Close();
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            SelectedIndex = _initialIndex;
            DialogResult = false;
            Close();
        }
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            }
            else
            {
                DragMove();
            }
        }

        private void AvatarList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (AvatarList.SelectedItem is AvatarOption selected)
            {
                SelectedIndex = selected.Id;
                DialogResult = true;
                Close();
            }
        }
    }
}
