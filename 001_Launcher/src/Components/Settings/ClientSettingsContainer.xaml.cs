/*
 * A WPF settings panel holds one ClientInstanceSettings entry per client instance, sized from the
 * count stored in the shared CustomLauncherSettings singleton, and makes itself the data context
 * for its own bindings. Event handlers wired from the view keep the entries consistent: resizing
 * trims or appends entries, broadcast events copy a value to every entry, and the master-node
 * handlers keep one master per group of output mode and cave port. Save checks that a master
 * exists, writes the count and entries back to the singleton, saves each entry and sends the
 * settings over TcpConnection. Rename handlers swap a name block and a rename box found by name
 * inside the item template, and edits set the static SettingsDialog.SettingsChanged flag.
 */
using Launcher.Connection;
using Launcher.Dialogs;
using Launcher.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Launcher.Components.Settings
{
    /// <summary>
    /// Interaction logic for ClientSettingsContainer.xaml
    /// </summary>
    public partial class ClientSettingsContainer : UserControl, ISaveable
    {
        /// <summary>
        /// Settings is filled before InitializeComponent so the bindings created while loading the
        /// markup find the collection, and each entry gets its position as its index (0 to
        /// count-1). That index-equals-position rule is relied on by the master handlers. A stored
        /// count of zero leaves the list empty.
        /// </summary>
        public ClientSettingsContainer()
        {
            //initialize container
            NumberOfInstances = CustomLauncherSettings.Singleton.NumberOfInstances;

            //initialize settings
            Settings = new System.Collections.ObjectModel.ObservableCollection<ClientInstanceSettings>();

            for (int i = 0; i < NumberOfInstances; i++)
            {
                Settings.Add(new ClientInstanceSettings(i, "lorvoVel"));
            }

            Utils.Log("Initializing " + GetType().Name + "...", false);
            InitializeComponent();
            Utils.Log(GetType().Name + " initialized!", false);
            DataContext = this;
        }

        /// <summary>
        /// Adding or removing entries raises the collection's own change events, which keeps bound
        /// item lists in step without resetting this property.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ClientInstanceSettings> Settings { get; set; }


        /// <summary>
        /// Index of the selected entry in Settings, backed by a dependency property with default 0
        /// so bindings can read and write it.
        /// </summary>
        public int SelectedSettings
        {
            get { return (int)GetValue(SelectedSettingsProperty); }
            set { SetValue(SelectedSettingsProperty, value); }
        }

        public int NumberOfInstances
        {
            get { return (int)GetValue(NumberOfInstancesProperty); }
            set { SetValue(NumberOfInstancesProperty, value); }
        }

        /// <summary>
        /// Click handler wrapper; the success result of Save is discarded here.
        /// </summary>
        private void Save(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Returns false without saving when some entry is not MONO, no entry is flagged as master,
        /// and some entry is not TWODEVICES; it then flags the first non-MONO entry, so the caller
        /// has to save again. Example: three STEREO entries with no master make entry 0 master and
        /// return false. When every entry is TWODEVICES, saving goes ahead with no master.
        /// </summary>
        public bool Save()
        {
            if (Settings.Where((s) => s.OutputMode != (int)Output_Type.MONO).Count() > 0)
            {
                if (Settings.Where((s) => s.IsMasterNode).Count() < 1)
                {
                    if (Settings.Where((s) => s.OutputMode != (int)Output_Type.TWODEVICES).Count() > 0)
                    {
                        SelectNewMaster();
                        return false;//cancel saving
                    }                    
                }
            }

            CustomLauncherSettings.Singleton.NumberOfInstances = NumberOfInstances;
            // ToList stores a new list that holds the same entry objects, so later edits to an
            // entry are seen through the singleton too.
            CustomLauncherSettings.Singleton.InstanceSettings = Settings.ToList();

            foreach (ClientInstanceSettings settings in Settings)
            {
                settings.Save();
            }

            // Sent only after every entry has run its own Save, so the transmitted settings
            // include those writes.
            TcpConnection.SendSettings();
            return true;
        }

        /// <summary>
        /// The text is pushed to its binding source before it is checked, so validation rules on
        /// the binding have run and Validation.GetHasError reflects the new text. Example with 4
        /// entries: entering 2 gives change 2, a selection of 3 is clamped to 1, and entries 3 then
        /// 2 are removed. Entering 6 instead appends entries with index 4 and 5. Entering 0 empties
        /// the list and sets the selection to -1.
        /// </summary>
        private void UpdateInstanceNumber(object sender, RoutedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            box.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            //invalid input
            if (!Int32.TryParse(box.Text, out int newNumber) || Validation.GetHasError(box))
            {
                return;
            }

            // Read before resizing so appended entries inherit the output mode of the first entry.
            int outputMode = Settings.First().OutputMode;

            int change = Settings.Count - newNumber;
            if (change > 0)
            {
                if (SelectedSettings >= newNumber)
                {
                    SelectedSettings = newNumber - 1;
                }

                // Removing from the end keeps every remaining entry's index equal to its position.
                for (int i = Settings.Count; i > newNumber; i--)
                {
                    Settings.RemoveAt(i - 1);
                }
            }
            else if (change < 0)
            {
                for (int i = Settings.Count; i < newNumber; i++)
                {
                    Settings.Add(new ClientInstanceSettings(i, "lorvoVel") { OutputMode = outputMode });
                }
            }
        }

        /// <summary>
        /// An output mode change on one entry is applied to every entry.
        /// </summary>
        private void OnOutputModeChanged(object sender, OutputModeChangedEventArgs e)
        {
            foreach (ClientInstanceSettings clientInstanceSettings in Settings)
            {
                clientInstanceSettings.OutputMode = e.NewMode;
            }
        }

        /// <summary>
        /// Copies both the clear color and the custom-background flag to every entry.
        /// </summary>
        private void OnClearColorApplyToAllCalled(object sender, ClearColorApplyToAllCalledArgs e)
        {
            if (Settings.Count > 0)
            {
                foreach (ClientInstanceSettings clientInstanceSettings in Settings)
                {
                    clientInstanceSettings.ClearColor = e.ClearColor;
                    clientInstanceSettings.UseCustomBackgroundColor = e.UseCustomBackgroundColor;
                }
            }
        }

        /// <summary>
        /// The range test on the next lines depends on the numeric order of the Output_Type
        /// members.
        /// </summary>
        private void SoftSyncCalledForAllCave(object sender, SoftSyncChangedEventArgs e)
        {
            if (Settings.Count > 0)
            {
                foreach (ClientInstanceSettings clientInstanceSettings in Settings)
                {
                    Output_Type type = (Output_Type)clientInstanceSettings.OutputMode;
                    // Soft sync is only applied to instances whose output mode lies from CAVE_QB to
                    // CAVE_TD_FULL, or is STEREO_QB. All other instances keep their own value.
                    if ((type >= Output_Type.CAVE_QB && type <= Output_Type.CAVE_TD_FULL)
                        || type == Output_Type.STEREO_QB)
                    {
                        clientInstanceSettings.SoftSync = e.SoftSync;
                    }
                }
            }
        }

        /// <summary>
        /// Standalone modes here are TWODEVICES, MONO, CAVETEST and STEREO through RIGHT; entries
        /// in these modes are always flagged master. settings[e.NewMasterIndex] and the later
        /// lookup by Index only agree because Index equals position.
        /// </summary>
        private void OnMasterNodeChanged(object sender, MasterNodeChangedEventArgs e)
        {
            List<ClientInstanceSettings> settings = Settings.ToList();

            if (settings[e.NewMasterIndex].OutputMode == (int)Output_Type.TWODEVICES
                || settings[e.NewMasterIndex].OutputMode == (int)Output_Type.MONO
                || settings[e.NewMasterIndex].OutputMode == (int)Output_Type.CAVETEST
                || (settings[e.NewMasterIndex].OutputMode >= (int)Output_Type.STEREO && settings[e.NewMasterIndex].OutputMode <= (int)Output_Type.RIGHT))
            {
                // The final ToList is what runs the lazy Select with its side effects: each group
                // of equal output mode and cave port with no master gets its first entry flagged
                // and the rest cleared.
                IEnumerable<ClientInstanceSettings> groupedSettings = settings
                    .GroupBy((s) => new { s.OutputMode, s.CavePort })
                    .Select((group) =>
                    {
                        bool found = false;
                        foreach (ClientInstanceSettings setting in group)
                        {
                            if (setting.IsMasterNode)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found && group.Any())
                        {
                            group.First().IsMasterNode = true;

                            foreach (ClientInstanceSettings others in group.Skip(1))
                            {
                                others.IsMasterNode = false;
                            }
                        }

                        return group;
                    })
                    .SelectMany((group) => group)
                    .ToList();

                foreach (ClientInstanceSettings setting in Settings.Where((s) => (s.OutputMode == (int)Output_Type.TWODEVICES
                || s.OutputMode == (int)Output_Type.MONO
                || s.OutputMode == (int)Output_Type.CAVETEST
                || (s.OutputMode >= (int)Output_Type.STEREO && s.OutputMode <= (int)Output_Type.RIGHT))).ToList())
                {
                    setting.IsMasterNode = true;
                }

                return;
            }


            // For a grouped mode, all standalone entries are flagged, then the new master's
            // non-standalone peers in the same group are cleared, so a flagged new master is the
            // only flagged member of its group.
            List<ClientInstanceSettings> availableSettings = Settings.Where((s) => (s.OutputMode == (int)Output_Type.TWODEVICES
                || s.OutputMode == (int)Output_Type.MONO
                || s.OutputMode == (int)Output_Type.CAVETEST
                || (s.OutputMode >= (int)Output_Type.STEREO && s.OutputMode <= (int)Output_Type.RIGHT))).ToList();

            foreach(ClientInstanceSettings setting in availableSettings)
            {
                setting.IsMasterNode = true;
            }

            ClientInstanceSettings newMaster = settings.Where((s) => s.Index == e.NewMasterIndex).First();
            foreach(ClientInstanceSettings setting in Settings.Where((s) => (s.Index != e.NewMasterIndex && s.CavePort == newMaster.CavePort && s.OutputMode == newMaster.OutputMode)).ToList().Except(availableSettings).ToList())
            {
                setting.IsMasterNode = false;
            }

            // Each non-standalone group keeps its first flagged entry, or its first entry if none
            // is flagged, and every other non-standalone entry is cleared. Example: entries 0, 1,
            // 2 in CAVE_QB on port 1 with new master 2 leave only 2 flagged; an unflagged pair 3,
            // 4 on port 2 makes 3 master.
            List<ClientInstanceSettings> checkedSettings = Settings
                .GroupBy((s) => new { s.OutputMode, s.CavePort })
                .Select((g) => g.FirstOrDefault((s) => s.IsMasterNode) ?? g.First())
                .Except(availableSettings)
                .Select((s) =>
                {
                    s.IsMasterNode = true;

                    return s;
                })
                .ToList();

            foreach(ClientInstanceSettings setting in Settings.Except(checkedSettings).Except(availableSettings))
            {
                setting.IsMasterNode = false;
            }
        }

        /// <summary>
        /// When every entry is MONO no master is needed. Otherwise the first non-MONO entry is
        /// flagged again, which can be the entry just unchecked if it comes first.
        /// </summary>
        private void OnMasterNodeUnchecked(object sender, UncheckedMasterNodeEventArgs e)
        {
            IEnumerable<ClientInstanceSettings> usedSettings = Settings.Where((s) => s.OutputMode != (int)Output_Type.MONO);

            if(usedSettings.Count() < 1)
            {
                return;
            }

            if(usedSettings.Where((s) => s.IsMasterNode).Count() < 1)
            {
                SelectNewMaster();
            }
        }

        /// <summary>
        /// Marks the dialog as having unsaved changes.
        /// </summary>
        private void ClientSettingsChanged(object sender)
        {
            SettingsDialog.SettingsChanged = true;
        }

        /// <summary>
        /// The menu item's CommandParameter is expected to be the template element whose namescope
        /// holds NameBlock and RenameBox; any other parameter is ignored.
        /// </summary>
        private void OnRename(object sender, RoutedEventArgs e)
        {
            object cmdParam = (sender as MenuItem).CommandParameter;

            if (cmdParam is FrameworkElement element)
            {
                //hide name block and show rename box
                TextBlock nameBlock = (TextBlock)element.FindName("NameBlock");
                TextBox textBox = (TextBox)element.FindName("RenameBox");

                nameBlock.Visibility = Visibility.Collapsed;
                textBox.Visibility = Visibility.Visible;

                //focus textbox
                textBox.Focus();
                // Selecting all text makes typing replace the old name.
                textBox.SelectAll();
            }
        }

        /// <summary>
        /// Uses the rename box's parent as the namescope for the lookup and ignores the event args,
        /// since the Enter key handler passes null.
        /// </summary>
        private void SaveRename(object sender, RoutedEventArgs e)
        {
            if (((TextBox)sender).Parent is FrameworkElement element)
            {
                //show name block and hide rename box
                TextBlock nameBlock = (TextBlock)element.FindName("NameBlock");
                TextBox textBox = (TextBox)element.FindName("RenameBox");

                nameBlock.Visibility = Visibility.Visible;
                textBox.Visibility = Visibility.Collapsed;

                //update settings
                textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Because the binding source was not updated, the box is reset from the entry's stored
        /// InstanceName, dropping what was typed.
        /// </summary>
        private void CancelRename(object sender)
        {
            if (((TextBox)sender).Parent is FrameworkElement element)
            {
                //show name block and hide rename box
                TextBlock nameBlock = (TextBlock)element.FindName("NameBlock");
                TextBox textBox = (TextBox)element.FindName("RenameBox");

                nameBlock.Visibility = Visibility.Visible;
                textBox.Visibility = Visibility.Collapsed;

                //reset text
                textBox.Text = ((ClientInstanceSettings)element.DataContext).InstanceName;

            }
        }

        /// <summary>
        /// Return commits and Escape reverts; both are marked handled so the key does not reach
        /// other handlers, while any other key passes on.
        /// </summary>
        private void CheckForEnter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SaveRename(sender, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CancelRename(sender);
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Return applies the typed instance count; other keys are left unhandled.
        /// </summary>
        private void CheckForSavingInstanceNumber(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UpdateInstanceNumber(sender, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Raised when a binding transfers data, so any bound edit marks the dialog as changed.
        /// </summary>
        private void SettingsChanged(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            SettingsDialog.SettingsChanged = true;
        }

        /// <summary>
        /// Runs the same steps as the grouped branch of OnMasterNodeChanged, keyed by the changed
        /// entry: standalone entries are flagged, the changed entry's new group peers are cleared,
        /// then each group keeps a single master.
        /// </summary>
        private void OnMasterOutputModeChanged(object sender, MasterOutputModeChangedEventArgs e)
        {
            List<ClientInstanceSettings> settings = Settings.ToList();
            List<ClientInstanceSettings> masteredSettings = Settings.Where((s) => s.OutputMode == (int)Output_Type.TWODEVICES || s.OutputMode == (int)Output_Type.MONO || s.OutputMode == (int)Output_Type.CAVETEST || (s.OutputMode >= (int)Output_Type.STEREO && s.OutputMode <= (int)Output_Type.RIGHT)).ToList();

            foreach (ClientInstanceSettings setting in masteredSettings)
            {
                setting.IsMasterNode = true;
            }

            ClientInstanceSettings changedSettings = settings.Where((s) => s.Index == e.Index).First();
            foreach (ClientInstanceSettings setting in Settings.Where((s) => (s.Index != e.Index && s.CavePort == changedSettings.CavePort && s.OutputMode == changedSettings.OutputMode)).ToList().Except(masteredSettings).ToList())
            {
                setting.IsMasterNode = false;
            }

            List<ClientInstanceSettings> checkedSettings = Settings
                .GroupBy((s) => new { s.OutputMode, s.CavePort })
                .Select((g) => g.FirstOrDefault((s) => s.IsMasterNode) ?? g.First())
                .Except(masteredSettings)
                .Select((s) =>
                {
                    s.IsMasterNode = true;

                    return s;
                })
                .ToList();

            foreach (ClientInstanceSettings setting in Settings.Except(checkedSettings).Except(masteredSettings))
            {
                setting.IsMasterNode = false;
            }
        }

        /// <summary>
        /// First throws when every entry is MONO; both callers check first that a non-MONO entry
        /// exists.
        /// </summary>
        private void SelectNewMaster()
        {
            Settings.Where((s) => s.OutputMode != (int)Output_Type.MONO).First().IsMasterNode = true;
        }

        /// <summary>
        /// Waits 50 ms, so the revert is applied after the current change handling has returned,
        /// then sets the value through Dispatcher.Invoke on the control's thread.
        /// </summary>
        private async void ResetOutputMode(ClientInstanceSettings settings, int oldValue)
        {
            await System.Threading.Tasks.Task.Delay(50);
            Dispatcher.Invoke(() =>
            {
                return settings.OutputMode = oldValue;
            });
        }

        /// <summary>
        /// The ToList forces the side-effecting Select to run on every entry; the dirty flag is set
        /// even when there are no entries.
        /// </summary>
        private void UpdateFrameLockToAllInstances(object sender, FrameLockChangedEventArgs e)
        {
            List<ClientInstanceSettings> settings = Settings.ToList();

            if (settings.Count > 0)
            {
                _ = settings.Select((setting) =>
                {
                    setting.FrameLock = e.FrameLock;
                    return setting;
                }).ToList();
            }

            SettingsDialog.SettingsChanged = true;
        }

        /// <summary>
        /// Default of 1 is replaced by the stored count in the constructor.
        /// </summary>
        public static readonly DependencyProperty NumberOfInstancesProperty =
                        DependencyProperty.Register("NumberOfInstances", typeof(int),
                        typeof(ClientSettingsContainer), new PropertyMetadata(1));
        public static readonly DependencyProperty SelectedSettingsProperty =
                        DependencyProperty.Register("SelectedSettings", typeof(int),
                        typeof(ClientSettingsContainer), new PropertyMetadata(0));
    }
}
