/*
 * Binds the translator settings panel to dependency properties, fills them from the launcher's
 * stored settings and an XML config file, and writes them back. The constructor reads the config
 * path and the composition mode. LoadSettings then reads CollaboAutoStart from the first instance
 * and the Eye and Menu attributes from the file, keeping current values for anything missing or
 * unparsable. Save turns composition off if any instance uses a stereo output mode, updates or
 * creates the Eye and Menu elements, saves the file and pushes CollaboAutoStart to every instance.
 * Edits and preset buttons set static flags on SettingsDialog so it knows something changed.
 */
using Launcher.Dialogs;
using Launcher.Models;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace Launcher.Components.Settings
{
    /// <summary>
    /// Implemented by settings panels that can persist their values; TranslatorSettings returns
    /// true whenever its save runs to the end, and any exception from it propagates to the caller.
    /// </summary>
    public interface ISaveable
    {
        bool Save();
    }

    public partial class TranslatorSettings : UserControl, ISaveable
    {
        /// <summary>
        /// Nonzero means composition is on; the constructor loads it as 1 or 0 from the stored
        /// composition mode, and Save may reset it to 0.
        /// </summary>
        public static readonly DependencyProperty CompositionProperty =
            DependencyProperty.Register("Composition", typeof(int), typeof(TranslatorSettings),
                new PropertyMetadata());
            
        public static readonly DependencyProperty MenuOffsetXProperty =
            DependencyProperty.Register("MenuOffsetX", typeof(float), typeof(TranslatorSettings),
                 new PropertyMetadata(0f));

        public static readonly DependencyProperty MenuOffsetYProperty =
            DependencyProperty.Register("MenuOffsetY", typeof(float), typeof(TranslatorSettings),
                new PropertyMetadata(0f));

        public static readonly DependencyProperty MenuOffsetZProperty =
            DependencyProperty.Register("MenuOffsetZ", typeof(float), typeof(TranslatorSettings),
                new PropertyMetadata(0f));

        public static readonly DependencyProperty MenuScaleProperty =
            DependencyProperty.Register("MenuScale", typeof(float), typeof(TranslatorSettings),
                new PropertyMetadata(1f));

        /// <summary>
        /// The registered defaults 63 and 25 equal the average and normal preset values further
        /// down, so a missing config and those presets give the same numbers.
        /// </summary>
        public static readonly DependencyProperty EyeSeparationProperty =
            DependencyProperty.Register("EyeSeparation", typeof(int), typeof(TranslatorSettings),
                new PropertyMetadata(63));

        public static readonly DependencyProperty FocalDistanceProperty =
            DependencyProperty.Register("FocalDistance", typeof(int), typeof(TranslatorSettings),
                new PropertyMetadata(25));

        /// <summary>
        /// Held as 1 or 0 rather than bool; UpdateCollaboAutoStart maps 1 to true for each instance
        /// and any other value to false.
        /// </summary>
        public static readonly DependencyProperty CollaboAutoStartProperty =
            DependencyProperty.Register("CollaboAutoStart", typeof(int), typeof(TranslatorSettings),
                new PropertyMetadata(1));

        public int Composition
        {
            get { return (int)GetValue(CompositionProperty); }
            set { SetValue(CompositionProperty, value); }
        }

        public float MenuOffsetX
        {
            get { return (float)GetValue(MenuOffsetXProperty); }
            set { SetValue(MenuOffsetXProperty, value); }
        }

        public float MenuOffsetY
        {
            get { return (float)GetValue(MenuOffsetYProperty); }
            set { SetValue(MenuOffsetYProperty, value); }
        }

        public float MenuOffsetZ
        {
            get { return (float)GetValue(MenuOffsetZProperty); }
            set { SetValue(MenuOffsetZProperty, value); }
        }

        public float MenuScale
        {
            get { return (float)GetValue(MenuScaleProperty); }
            set { SetValue(MenuScaleProperty, value); }
        }

        public int EyeSeparation
        {
            get { return (int)GetValue(EyeSeparationProperty); }
            set { SetValue(EyeSeparationProperty, value); }
        }

        public int FocalDistance
        {
            get { return (int)GetValue(FocalDistanceProperty); }
            set { SetValue(FocalDistanceProperty, value); }
        }

        public int CollaboAutoStart
        {
            get { return (int)GetValue(CollaboAutoStartProperty); }
            set { SetValue(CollaboAutoStartProperty, value); }
        }
        /// <summary>
        /// Added before the cast to int in Save; for the non-negative int properties it truncates
        /// back to the same number, e.g. 63 + 0.5 = 63.5 becomes 63.
        /// </summary>
        private const float roundUpper = 0.5f;
        /// <summary>
        /// A new culture built from the invariant LCID is writable, unlike
        /// CultureInfo.InvariantCulture itself, which lets the constructor set its decimal
        /// separator; it is used for both parsing and writing so the file uses a dot, e.g. 0.25
        /// rather than 0,25.
        /// </summary>
        private CultureInfo cultureInfo = new CultureInfo(CultureInfo.InvariantCulture.LCID);
        /// <summary>
        /// Read once in the constructor and used as the path for both loading and saving; Save
        /// writes it back to the stored settings.
        /// </summary>
        private readonly string translatorConfigOutput;

        public TranslatorSettings()
        {
            Utils.Log("Initializing " + GetType().Name + "...");
            this.InitializeComponent();
            Utils.Log(GetType().Name + " initialized!");

            Utils.Log("Settings decimal separator...");
            // Must run before LoadSettings, whose parsers use this culture.
            cultureInfo.NumberFormat.NumberDecimalSeparator = ".";

            Utils.Log("Reading config output from registry...");
            translatorConfigOutput = CustomLauncherSettings.Singleton.TranslatorConfigOutput;

            Utils.Log("Setting composition mode...");
            Composition = CustomLauncherSettings.Singleton.CompositionMode ? 1 : 0;

            // Load failures, such as malformed XML or an empty instance list, are only logged;
            // properties keep whatever values they had reached, so the panel still opens.
            try
            {
                LoadSettings();
            }
            catch (Exception e)
            {
                Utils.Log("Something went wrong while trying to load translator settings: " + e.Message);
            }

            // Set last so the XAML bindings resolve against this control with the loaded values
            // already in place.
            DataContext = this;
        }

        /// <summary>
        /// Returns defaultValue when the node is null, the attribute is absent or the converter
        /// throws; e.g. Separation="abc" makes int.Parse throw, so the passed-in current value is
        /// kept.
        /// </summary>
        private T GetAttribute<T>(XmlNode node, string attributeName, T defaultValue, Func<string, T> converter)
        {
            if (node?.Attributes[attributeName]?.Value != null)
                try
                {
                    return converter(node.Attributes[attributeName].Value);
                }
                catch (Exception) { }

            return defaultValue;
        }

        private void LoadSettings()
        {
            // Parsing uses the dot-separated culture so a file reads the same under any system
            // locale; int.Parse rejects a decimal such as "63.5", which then falls back to the
            // current value.
            Func<string, float> floatConverter = s => float.Parse(s, cultureInfo);
            Func<string, int> intConverter = s => int.Parse(s, cultureInfo);

            // Only the first instance is read; UpdateCollaboAutoStart writes the same value to
            // all, so they are assumed equal. It is read before the file, so that a missing file
            // keeps the instances' value. Throws if the list is empty, which the constructor
            // catches.
            CollaboAutoStart = CustomLauncherSettings.Singleton.InstanceSettings[0].CollaboAutoStart ? 1 : 0;

            // With no config file the defaults stay.
            if (translatorConfigOutput == null || !File.Exists(translatorConfigOutput))
                return;

            var doc = new XmlDocument();
            // Throws on malformed XML; the exception reaches the constructor's catch after
            // CollaboAutoStart has already been set.
            doc.Load(translatorConfigOutput);

            if (doc == null || doc.FirstChild == null)
                return;

            var root = doc.DocumentElement;

            // Relative XPath: the first direct child of the root named Eye, or null, in which case
            // GetAttribute keeps every current value.
            var eyeNode = root.SelectSingleNode("Eye");
            // Each property's current value is its own fallback, so attributes missing from the
            // file leave the registered defaults in place.
            FocalDistance = GetAttribute(eyeNode, "FocalDistance", FocalDistance, intConverter);
            EyeSeparation = GetAttribute(eyeNode, "Separation", EyeSeparation, intConverter);

            var menuNode = root.SelectSingleNode("Menu");
            MenuOffsetX = GetAttribute(menuNode, "OffsetX", MenuOffsetX, floatConverter);
            MenuOffsetY = GetAttribute(menuNode, "OffsetY", MenuOffsetY, floatConverter);
            MenuOffsetZ = GetAttribute(menuNode, "OffsetZ", MenuOffsetZ, floatConverter);
            MenuScale = GetAttribute(menuNode, "Scale", MenuScale, floatConverter);
        }

        private void SelectAll(object sender, RoutedEventArgs e) => (sender as TextBox).SelectAll();

        /// <summary>
        /// Creates the attribute when absent, otherwise overwrites it in place, so other attributes
        /// on the node are left as they were.
        /// </summary>
        private static void SetXmlAttribute(string attributeName, string value, XmlNode node)
        {
            if (node.Attributes[attributeName] == null)
            {
                var attribute = node.OwnerDocument.CreateAttribute(attributeName);
                attribute.Value = value;
                node.Attributes.Append(attribute);
            }
            else
                node.Attributes[attributeName].Value = value;
        }

        /// <summary>
        /// Button handler; the bool result is discarded.
        /// </summary>
        private void Save(object sender, RoutedEventArgs e) => Save();

        public bool Save()
        {
            // Composition is switched off if any instance's OutputMode, cast to Output_Type, is
            // one of the seven stereo modes (14 to 20); e.g. a single instance at 15,
            // STEREO_SBS_FULL, is enough.
            if (Composition != 0)
            {
                bool incompatibleMode = false;
                foreach (ClientInstanceSettings s in CustomLauncherSettings.Singleton.InstanceSettings)
                {
                    switch ((Output_Type)s.OutputMode)
                    {
                        case Output_Type.STEREO_SBS_HALF:
                        case Output_Type.STEREO_SBS_FULL:
                        case Output_Type.STEREO_TD_HALF:
                        case Output_Type.STEREO_TD_FULL:
                        case Output_Type.STEREO_QB:
                        case Output_Type.STEREO_ANAGLYPH:
                        case Output_Type.STEREO_SMR:
                            incompatibleMode = true;
                            break;
                        default:
                            break;
                    }
                }

                if (incompatibleMode)
                {
                    // Setting the dependency property also updates the bound UI, before the mode
                    // is stored below.
                    Composition = 0;
                }
            }
            CustomLauncherSettings.Singleton.CompositionMode = Composition != 0;

            var xmlDoc = new XmlDocument();
            try
            {
                // On a load failure the new document holds only an empty VRPNTranslator root, so
                // saving it replaces whatever the file held before.
                xmlDoc.Load(translatorConfigOutput);
            }
            catch (Exception) //Doesn't exist or Xml not in proper format --> create new doc
            {
                var newNode = xmlDoc.CreateElement("VRPNTranslator");
                xmlDoc.AppendChild(newNode);
            }

            // The root element, even when an XML declaration or a comment comes before it.
            var root = xmlDoc.DocumentElement;

            // Existing Eye and Menu elements are reused and only the listed attributes are set, so
            // other elements and attributes already in the file survive the save.
            var eyeNode = root.SelectSingleNode("Eye");
            if (eyeNode == null)
            {
                eyeNode = xmlDoc.CreateElement("Eye");
                root.AppendChild(eyeNode);
            }

            var focalDistance = (int)(FocalDistance + roundUpper);
            SetXmlAttribute("FocalDistance", focalDistance.ToString(cultureInfo), eyeNode);
            var eyeSeparation = (int)(EyeSeparation + roundUpper);
            SetXmlAttribute("Separation", eyeSeparation.ToString(cultureInfo), eyeNode);

            var menuNode = root.SelectSingleNode("Menu");
            if (menuNode == null)
            {
                menuNode = xmlDoc.CreateElement("Menu");
                root.AppendChild(menuNode);
            }

            // Floats are written with the custom culture so LoadSettings can parse them back, e.g.
            // 1.5 is stored as "1.5".
            SetXmlAttribute("OffsetX", MenuOffsetX.ToString(cultureInfo), menuNode);
            SetXmlAttribute("OffsetY", MenuOffsetY.ToString(cultureInfo), menuNode);
            SetXmlAttribute("OffsetZ", MenuOffsetZ.ToString(cultureInfo), menuNode);
            SetXmlAttribute("Scale", MenuScale.ToString(cultureInfo), menuNode);

            xmlDoc.Save(translatorConfigOutput);

            // Runs after the file is written; it pushes CollaboAutoStart to every instance and
            // marks the settings as changed.
            UpdateCollaboAutoStart();

            // Save the output path to registry as well, because this isn't always 
            // reflected in the UI and assumed constant default value in other places
            CustomLauncherSettings.Singleton.TranslatorConfigOutput = translatorConfigOutput;

            return true;
        }

        /// <summary>
        /// Preset handlers set a fixed value and flag the dialog; the binding carries the new value
        /// to the UI.
        /// </summary>
        private void SetEyeSep_Min(object sender, RoutedEventArgs e)
        {
            EyeSeparation = 52;
            SettingsChanged();
        }

        private void SetEyeSep_Average(object sender, RoutedEventArgs e)
        {
            EyeSeparation = 63;
            SettingsChanged();
        }

        private void SetEyeSep_Max(object sender, RoutedEventArgs e)
        {
            EyeSeparation = 78;
            SettingsChanged();
        }

        private void SetFD_Min(object sender, RoutedEventArgs e)
        {
            FocalDistance = 10;
            SettingsChanged();
        }
        

        private void SetFD_Normal(object sender, RoutedEventArgs e)
        {
            FocalDistance = 25;
            SettingsChanged();
        }
        private void SetFD_Far(object sender, RoutedEventArgs e)
        {
            FocalDistance = 50;
            SettingsChanged();
        }

        private void SettingsChanged(object sender, System.Windows.Data.DataTransferEventArgs e) => SettingsChanged();

        /// <summary>
        /// Composition affects client instances too, so both change flags are raised.
        /// </summary>
        private void CompositionChanged(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            SettingsChanged();
            ClientSettingsChanged();
        }

        private void CollaboAutoStartChanged(object sender, System.Windows.Data.DataTransferEventArgs e) => UpdateCollaboAutoStart();

        /// <summary>
        /// Writes the same value to every instance, which is why LoadSettings reads only the first;
        /// assigning the list back goes through the InstanceSettings setter, which editing the
        /// items in place does not.
        /// </summary>
        private void UpdateCollaboAutoStart()
        {
            var settings = CustomLauncherSettings.Singleton.InstanceSettings;
            foreach (var instanceSettings in settings)
            {
                instanceSettings.CollaboAutoStart = (CollaboAutoStart == 1);
            }
            CustomLauncherSettings.Singleton.InstanceSettings = settings;
            SettingsChanged();
        }

        /// <summary>
        /// Sets a static flag on SettingsDialog, so the dialog can tell that an edit happened
        /// without holding a reference to this control.
        /// </summary>
        private void SettingsChanged()
        {
            SettingsDialog.SettingsChanged = true;
        }

        private void ClientSettingsChanged()
        {
            SettingsDialog.ClientSettingsChanged = true;
        }
    }
}
