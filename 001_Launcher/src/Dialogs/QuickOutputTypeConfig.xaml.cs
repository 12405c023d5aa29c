/*
 * Edits the settings of one collaboration client: output type, avatar, display name and controller
 * render model. The constructor loads these from the collabo ini file under the settings path and
 * copies them into bindable properties. Save writes them back and records whether this dialog
 * should appear again. The list of output options is static, so every window shares the same
 * option objects. OutputMode reports its changes through INotifyPropertyChanged, while the other
 * bound values are dependency properties.
 */
using Launcher.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Launcher.Dialogs
{
    /// <summary>
    /// Interaktionslogik für QuickOutputTypeConfig.xaml
    /// </summary>
    public partial class QuickOutputTypeConfig : Window, INotifyPropertyChanged
    {
        public List<AvatarOption> AvailableAvatars { get; set; }
        /// <summary>
        /// Built once per process in the static constructor, so changes to an option's IsAvailable
        /// are seen by every window.
        /// </summary>
        private static List<OutputOption> outputOptions;
        public static readonly DependencyProperty AvailableOutputOptionsProperty = DependencyProperty.Register("AvailableOutputOptions", typeof(List<OutputOption>), typeof(QuickOutputTypeConfig));

        public static readonly DependencyProperty SaveSelectionProperty = DependencyProperty.Register("SaveSelection", typeof(bool), typeof(QuickOutputTypeConfig));

        public static readonly DependencyProperty CollaboNameProperty = DependencyProperty.Register("CollaboName", typeof(string), typeof(QuickOutputTypeConfig));

        /// <summary>
        /// Defaults to avatar 0 until the constructor copies in the stored avatar.
        /// </summary>
        public static readonly DependencyProperty CollaboAvatarProperty = DependencyProperty.Register("CollaboAvatar", typeof(int), typeof(QuickOutputTypeConfig), new PropertyMetadata(0));


        public static readonly DependencyProperty ControllerRenderModelProperty = DependencyProperty.Register("ControllerRenderModel", typeof(string), typeof(QuickOutputTypeConfig));
        public List<OutputOption> AvailableOutputOptions
        {
            get
            {
                return (List<OutputOption>)GetValue(AvailableOutputOptionsProperty);
            }
            set
            {
                SetValue(AvailableOutputOptionsProperty, value);
            }
        }

        public bool SaveSelection
        {
            get
            {
                return (bool)GetValue(SaveSelectionProperty);
            }
            set
            {
                SetValue(SaveSelectionProperty, value);
            }
        }

        public string CollaboName
        {
            get
            {
                return (string)GetValue(CollaboNameProperty);
            }
            set
            {
                SetValue(CollaboNameProperty, value);
            }
        }

        public int CollaboAvatar
        {
            get
            {
                return (int)GetValue(CollaboAvatarProperty);
            }
            set
            {
                SetValue(CollaboAvatarProperty, value);
            }
        }

        public string ControllerRenderModel
        {
            get
            {
                return (string)GetValue(ControllerRenderModelProperty);
            }
            set
            {
                SetValue(ControllerRenderModelProperty, value);
            }
        }


        /// <summary>
        /// Backing field for a plain CLR property; its setter raises PropertyChanged so bindings
        /// still update.
        /// </summary>
        private OutputOption outputMode;
        public OutputOption OutputMode { get => outputMode; set { outputMode = value; OnPropertyChanged(); } }

        private ClientInstanceSettings settings;

        public event PropertyChangedEventHandler PropertyChanged;

        static QuickOutputTypeConfig()
        {
            // Marks the first three options available, so the created list needs at least three
            // entries. With fewer, the indexer throws inside the type initializer and the window
            // class cannot be used.
            outputOptions = OutputOption.CreateQuickOutputTypeConfigOptions();
            outputOptions[0].IsAvailable = true;
            outputOptions[1].IsAvailable = true;
            outputOptions[2].IsAvailable = true;
        }

        public QuickOutputTypeConfig()
        {
            InitializeComponent();
            AvailableAvatars = AvatarData.GetAvatars();
            AvailableOutputOptions = outputOptions;
            settings = new ClientInstanceSettings(Utils.GetSettingsPath("lorvoVel_collabo.ini"));
            settings.Save();
            CollaboAvatar = settings.Avatar;
            CollaboName = settings.CollabName;
            // A null or empty stored model falls back to "Quest2", one of the entries in
            // OpenXRControllerRenderModels. Saving then writes that fallback to the file.
            ControllerRenderModel = string.IsNullOrEmpty(settings.ControllerRenderModel) ? "Quest2" : settings.ControllerRenderModel;
            // Picks the option whose Index equals the stored output mode. If no option matches,
            // First throws InvalidOperationException and the window is not built.
            OutputMode = outputOptions.First(o => Equals(o.Index, settings.OutputMode));
            DataContext = this;
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            // OutputMode was set in the constructor, so it is non-null here unless a binding has
            // cleared it.
            settings.OutputMode = OutputMode.Index;
            settings.Avatar = CollaboAvatar;
            settings.CollabName = CollaboName;
            settings.ControllerRenderModel = ControllerRenderModel;
            settings.Save();
            // Inverted flag: ticking SaveSelection turns off ShowOutputDialog, so this dialog no
            // longer appears.
            CustomLauncherSettings.Singleton.ShowOutputDialog = !SaveSelection;
            Close();
        }

        private void OpenAvatarPicker(object sender, RoutedEventArgs e)
        {
            // The picker opens on the current avatar. The avatar only changes when the picker
            // returns true; cancelling or closing it keeps the old value.
            AvatarPickerWindow avatarPicker = new AvatarPickerWindow(CollaboAvatar);
            if(avatarPicker.ShowDialog() == true)
            {
                CollaboAvatar = avatarPicker.SelectedIndex;
            }
        }

        public string[] OpenXRControllerRenderModels { get; set; } = new string[] {
            "Mixed Reality", "None", "Quest2", "Quest3"
        };

        /// <summary>
        /// CallerMemberName fills in the caller's name, so the OutputMode setter raises a change
        /// for "OutputMode".
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
