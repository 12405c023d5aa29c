/*
 * Holds one client instance's launch settings as bindable properties and moves them to and from an
 * INI file. A constructor picks the file, either from an explicit path or from Utils.GetIniPath
 * for the instance index, and calls Load only when that file already exists. Save writes every
 * value back, opening the index-based file first if none is open, and also adjusts a few
 * properties from the output mode. Setters raise PropertyChanged, several of them clamp or reject
 * input, and the six Igloo face flags keep at least one face on. Load and Save share the IniFile
 * held in settings, so an instance made with the parameterless constructor needs Save before Load.
 */
using Launcher.Libs;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Launcher.Models
{
    public class ClientInstanceSettings : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Zero-based: the index constructor shows it as index + 1 in the default name and derives
        /// the default ports and the INI path from it.
        /// </summary>
        private int index;

        #region View settings

        /// <summary>
        /// Stays 0 unless a non-negative monitor number is loaded or set, since the setter refuses
        /// negatives.
        /// </summary>
        private int selectedMonitor = 0;
        private int offsetX = 0;
        private int offsetY = 0;
        /// <summary>
        /// Null means no sub-size; Save stores null as -1 and the setters turn any negative value
        /// read back into null, so the round trip keeps null.
        /// </summary>
        private int? subWidth = null;
        private int? subHeight = null;

        #endregion View settings

        #region Server settings

        /// <summary>
        /// Both ports get per-index defaults in the index constructor, and Load keeps those
        /// defaults when ServerPort or VRPNPort is missing or not an integer.
        /// </summary>
        private int dataPort;
        private int vrpnPort;

        #endregion Server settings

        #region Display settings

        /// <summary>
        /// Default 4, kept by Load when the Antialiasing key is missing or unparsable.
        /// </summary>
        private int antiAliasing = 4;
        /// <summary>
        /// Set through the Resolution property or UpdateResolution as WIDTHxHEIGHT; Load and Save
        /// here neither read nor write it.
        /// </summary>
        private string resolution;
        /// <summary>
        /// Numeric output mode; Save derives IsMasterNode, ShowLaser and DrawMenu2D from some of
        /// its values, and its setter also raises OutputModeChanging.
        /// </summary>
        private int outputMode;
        private int eyeOutput;

        #endregion Display settings

        #region Cave settings

        private bool isMasterNode;
        /// <summary>
        /// Default 9201, kept by Load when CaveUDPBroadcastPort is missing.
        /// </summary>
        private int cavePort = 9201;
        private bool softSync = false;

        #endregion Cave settings

        #region Collaboration settings

        private string collabName;
        private int avatar;
        private int collaboHand;
        /// <summary>
        /// Loopback default, passed as the fallback when Load reads the IP key of the Collaboration
        /// section.
        /// </summary>
        private string collabIp = "127.0.0.1";
        private int collabPort;
        private int collaboWebServerConnection;
        /// <summary>
        /// Computed once per process from Utils.FindIpAddress as an IPv4 string and shared by every
        /// instance as the starting and fallback IpAddress.
        /// </summary>
        private static readonly string localIp = Utils.FindIpAddress().MapToIPv4().ToString();

        #endregion Collaboration settings

        #region Window settings

        /// <summary>
        /// The two rotations, the nine corner values below and AdvancedSetup are exactly what
        /// CopyViewSettings copies between instances.
        /// </summary>
        private int rotX;
        private int rotY;
        /// <summary>
        /// The corner fields pair with the ScreenLL*, ScreenLR* and ScreenUL* keys; Load gives -1
        /// for any that is missing or unparsable.
        /// </summary>
        private float llx;
        private float lly;
        private float llz;
        private float lrx;
        private float lry;
        private float lrz;
        private float ulx;
        private float uly;
        private float ulz;
        private float horizontalShift;
        private float verticalShift;
        private bool advancedSetup;

        #endregion Window settings

        private string instanceName;
        private string controllerRenderModel;
        /// <summary>
        /// Default 0.3, kept by Load when HMDMoveSpeed is missing or unparsable.
        /// </summary>
        private float hmdMoveSpeed = 0.3f;
        /// <summary>
        /// Starts as localIp; the index constructor restores localIp if Load leaves the value empty
        /// or whitespace.
        /// </summary>
        private string ipAddress = localIp;
        private string selectedService = "";
        private bool advancedMovementSelection;
        private bool enableManusGlove;
        private bool frameLock;
        private bool showLaser = true;
        private bool collaboAutoStart = true;
        private bool drawMenu2D;
        #region Background settings
        private bool _useCustomBackgroundColor = false;
        /// <summary>
        /// Null means no custom color; Load sets a value only when UseCustomBackgroundColor is on
        /// and the stored text has the #RRGGBB shape.
        /// </summary>
        private Color? _clearColor = null;
        #endregion
        #region Quilt settings
        private bool enableIglooStereo = true;
        private int iglooTileResolution = 2048; // Default tile resolution
        /// <summary>
        /// Fallback the IglooTileResolution setter uses for negative input.
        /// </summary>
        private const int DefaultTileResolution = 2048;
        /// <summary>
        /// Upper bound; larger requests are cut to this before the even-number rounding.
        /// </summary>
        private const int MaxTileResolution = 8192;

        // Backing fields — at least one of them is always enabled
        private bool enableFront = true;
        private bool enableFloor;
        private bool enableLeft;
        private bool enableCeiling;
        private bool enableRight;
        private bool enableRear;
        #endregion Quilt settings
        /// <summary>
        /// Path chosen by OpenSettingsFile; null until a constructor, Save or UpdateFrameLock opens
        /// a file.
        /// </summary>
        private string IniPath;
        /// <summary>
        /// Handle shared by Load, Save and UpdateFrameLock; it stays null after the parameterless
        /// constructor until Save or UpdateFrameLock opens the index-based file, and Load has no
        /// such guard.
        /// </summary>
        private IniFile settings;

        #endregion Members


        #region Properties

        /// <summary>
        /// Setting Index alone doesn't reopen the INI file; the path follows Index only when
        /// OpenSettingsFile() runs, in the index constructor or in Save or UpdateFrameLock when no
        /// file is open.
        /// </summary>
        public int Index
        {
            get { return index; }
            set
            {
                index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        #region View settings

        public int SelectedMonitor
        {
            get { return selectedMonitor; }
            set
            {
                // Negative values are ignored without an event, so Load's -1 default for a missing
                // MonitorNumber keeps the current monitor.
                if (value < 0)
                    return;
                selectedMonitor = value;
                OnPropertyChanged(nameof(SelectedMonitor));
            }
        }

        public int OffsetX
        {
            get { return offsetX; }
            set
            {
                offsetX = value;
                OnPropertyChanged(nameof(OffsetX));
            }
        }

        public int OffsetY
        {
            get { return offsetY; }
            set
            {
                offsetY = value;
                OnPropertyChanged(nameof(OffsetY));
            }
        }

        public int? SubWidth
        {
            get { return subWidth; }
            set
            {
                // A null value compares false here and passes through unchanged; e.g. the -1 that
                // Save writes for null becomes null again when loaded.
                if (value < 0)
                    value = null;
                subWidth = value;
                OnPropertyChanged(nameof(SubWidth));
            }
        }

        public int? SubHeight
        {
            get { return subHeight; }
            set
            {
                if (value < 0)
                    value = null;
                subHeight = value;
                OnPropertyChanged(nameof(SubHeight));
            }
        }

        #endregion View settings

        #region Server settings

        public int DataPort
        {
            get { return dataPort; }
            set
            {


                dataPort = value;
                OnPropertyChanged(nameof(DataPort));

            }
        }

        public int VrpnPort
        {
            get { return vrpnPort; }
            set
            {
                vrpnPort = value;
                OnPropertyChanged(nameof(VrpnPort));
            }
        }

        #endregion Server settings

        #region Display settings

        public int AntiAliasing
        {
            get { return antiAliasing; }
            set
            {
                antiAliasing = value;
                OnPropertyChanged(nameof(AntiAliasing));
            }
        }

        public string Resolution
        {
            get { return resolution; }
            set
            {
                resolution = value;
                OnPropertyChanged(nameof(Resolution));
            }
        }
        #region Background settings

        /// <summary>
        /// True if the user wants to use a custom background color (ClearColor).
        /// </summary>
        public bool UseCustomBackgroundColor
        {
            get { return _useCustomBackgroundColor; }
            set
            {
                _useCustomBackgroundColor = value;
                if (!value)
                {
                    // If it's toggled off, revert ClearColor to null (no custom color).
                    ClearColor = null;
                }
                OnPropertyChanged(nameof(UseCustomBackgroundColor));
            }
        }

        /// <summary>
        /// The chosen background color to clear the window with at the start of each frame, if UseCustomBackgroundColor is true.
        /// If null, no custom clearing is done.
        /// </summary>
        public Color? ClearColor
        {
            get { return _clearColor; }
            set
            {
                _clearColor = value;
                OnPropertyChanged(nameof(ClearColor));
            }
        }
        #endregion
        #region Quilt settings

        /// <summary>If Igloo (quilt) stereo rendering is enabled</summary>
        public bool EnableIglooStereo
        {
            get { return enableIglooStereo; }
            set
            {
                enableIglooStereo = value;
                OnPropertyChanged(nameof(EnableIglooStereo));
            }
        }

        /// <summary>Resolution for each rendered quilt tile</summary>
        public int IglooTileResolution
        {
            // Unlike most setters here, this one clamps and raises PropertyChanged only when the
            // stored value really changes.
            get { return iglooTileResolution; }
            set
            {
                // Steps run in order: negative becomes 2048, above 8192 becomes 8192, then odd
                // values drop by one. E.g. 3001 gives 3000, 9000 gives 8192, -7 gives 2048, and 0
                // stays 0.
                var clamped = value;
                if (clamped < 0) clamped = DefaultTileResolution;
                if (clamped > MaxTileResolution) clamped = MaxTileResolution;
                // Ensure even number
                if (clamped % 2 != 0) clamped -= 1;
                // Setting the same value again, or one that clamps to the current value, raises
                // nothing.
                if (iglooTileResolution != clamped)
                {
                    iglooTileResolution = clamped;
                    OnPropertyChanged(nameof(IglooTileResolution));
                }
            }
        }

        public bool EnableFront
        {
            get { return enableFront; }
            set
            {
                // The change guard stops recursion: when EnsureAtLeastOneChecked sets EnableFront
                // back to true, this setter runs once more, and the next check finds Front on and
                // stops.
                if (enableFront != value)
                {
                    enableFront = value;
                    OnPropertyChanged(nameof(EnableFront));
                    // Called after the event, so clearing Front while it is the only enabled face
                    // raises EnableFront twice, first false and then true.
                    EnsureAtLeastOneChecked();
                }
            }
        }

        public bool EnableFloor
        {
            get { return enableFloor; }
            set
            {
                if (enableFloor != value)
                {
                    enableFloor = value;
                    OnPropertyChanged(nameof(EnableFloor));
                    // Clearing the last enabled face here turns Front on rather than keeping this
                    // face on.
                    EnsureAtLeastOneChecked();
                }
            }
        }

        public bool EnableLeft
        {
            get { return enableLeft; }
            set
            {
                if (enableLeft != value)
                {
                    enableLeft = value;
                    OnPropertyChanged(nameof(EnableLeft));
                    EnsureAtLeastOneChecked();
                }
            }
        }

        public bool EnableCeiling
        {
            get { return enableCeiling; }
            set
            {
                if (enableCeiling != value)
                {
                    enableCeiling = value;
                    OnPropertyChanged(nameof(EnableCeiling));
                    EnsureAtLeastOneChecked();
                }
            }
        }

        public bool EnableRight
        {
            get { return enableRight; }
            set
            {
                if (enableRight != value)
                {
                    enableRight = value;
                    OnPropertyChanged(nameof(EnableRight));
                    EnsureAtLeastOneChecked();
                }
            }
        }

        public bool EnableRear
        {
            get { return enableRear; }
            set
            {
                if (enableRear != value)
                {
                    enableRear = value;
                    OnPropertyChanged(nameof(EnableRear));
                    EnsureAtLeastOneChecked();
                }
            }
        }

        /// <summary>
        /// Reads through the properties, and when all six flags are off it forces Front on through
        /// its setter, so bindings see the change event. E.g. with only Floor on, setting
        /// EnableFloor false makes all six false and Front becomes true.
        /// </summary>
        private void EnsureAtLeastOneChecked()
        {
            // If none enabled, force EnableFront to true
            if (!EnableFront && !EnableFloor && !EnableLeft
                && !EnableCeiling && !EnableRight && !EnableRear)
            {
                EnableFront = true;
            }
        }
        #endregion Quilt settings
        public int OutputMode
        {
            get { return outputMode; }
            set
            {
                // OldValue is captured before the field changes; handlers then run with the field
                // already holding NewValue, and PropertyChanged follows them.
                var args = new PropertyChangingEventArgs<int>() { OldValue = outputMode, NewValue = value };
                outputMode = value;
                // At most one handler is called here, since the event's add accessor drops earlier
                // subscribers.
                outputModeChanging?.Invoke(this, args);
                OnPropertyChanged(nameof(OutputMode));
            }
        }

        public int EyeOutput
        {
            get { return eyeOutput; }
            set
            {
                eyeOutput = value;
                OnPropertyChanged(nameof(EyeOutput));
            }
        }

        #endregion Display settings

        #region Cave settings

        public int CavePort
        {
            get { return cavePort; }
            set
            {
                cavePort = value;
                OnPropertyChanged(nameof(CavePort));
            }
        }

        /// <summary>
        /// Save may overwrite this to true for output modes 0 and 10.
        /// </summary>
        public bool IsMasterNode
        {
            get { return isMasterNode; }
            set
            {
                isMasterNode = value;
                OnPropertyChanged(nameof(IsMasterNode));
            }
        }

        public bool SoftSync
        {
            get { return softSync; }
            set
            {
                softSync = value;
                OnPropertyChanged(nameof(SoftSync));
            }
        }

        #endregion Cave settings

        #region Collaboration settings

        public string CollabName
        {
            get { return collabName; }
            set
            {
                collabName = value;
                OnPropertyChanged(nameof(CollabName));
            }
        }

        public int Avatar
        {
            get { return avatar; }
            set
            {
                avatar = value;
                OnPropertyChanged(nameof(Avatar));
            }
        }

        public int CollaboHand
        {
            get { return collaboHand; }
            set
            {
                collaboHand = value;
                OnPropertyChanged(nameof(CollaboHand));
            }
        }

        public string CollabIp
        {
            get { return collabIp; }
            set
            {
                collabIp = value;
                OnPropertyChanged(nameof(CollabIp));
            }
        }

        public int CollabPort
        {
            get { return collabPort; }
            set
            {
                collabPort = value;
                OnPropertyChanged(nameof(CollabPort));
            }
        }

        public int CollaboWebServerConnection {
            get { return collaboWebServerConnection; }
            set
            {
                collaboWebServerConnection = value;
                OnPropertyChanged(nameof(CollaboWebServerConnection));
            }
        }

        #endregion Collaboration settings

        #region Window settings

        public int RotX
        {
            get { return rotX; }
            set
            {
                rotX = value;
                OnPropertyChanged(nameof(RotX));
            }
        }

        public int RotY
        {
            get { return rotY; }
            set
            {
                rotY = value;
                OnPropertyChanged(nameof(RotY));
            }
        }

        public float LLX
        {
            get { return llx; }
            set
            {
                llx = value;
                OnPropertyChanged(nameof(LLX));
            }
        }

        public float LLY
        {
            get { return lly; }
            set
            {
                lly = value;
                OnPropertyChanged(nameof(LLY));
            }
        }
        public float LLZ
        {
            get { return llz; }
            set
            {
                llz = value;
                OnPropertyChanged(nameof(LLZ));
            }
        }

        public float LRX
        {
            get { return lrx; }
            set
            {
                lrx = value;
                OnPropertyChanged(nameof(LRX));
            }
        }

        public float LRY
        {
            get { return lry; }
            set
            {
                lry = value;
                OnPropertyChanged(nameof(LRY));
            }
        }

        public float LRZ
        {
            get { return lrz; }
            set
            {
                lrz = value;
                OnPropertyChanged(nameof(LRZ));
            }
        }

        public float ULX
        {
            get { return ulx; }
            set
            {
                ulx = value;
                OnPropertyChanged(nameof(ULX));
            }
        }

        public float ULY
        {
            get { return uly; }
            set
            {
                uly = value;
                OnPropertyChanged(nameof(ULY));
            }
        }

        public float ULZ
        {
            get { return ulz; }
            set
            {
                ulz = value;
                OnPropertyChanged(nameof(ULZ));
            }
        }

        public float HorizontalShift
        {
            get { return horizontalShift; }
            set
            {
                horizontalShift = value;
                OnPropertyChanged(nameof(HorizontalShift));
            }
        }

        public float VerticalShift
        {
            get { return verticalShift; }
            set
            {
                verticalShift = value;
                OnPropertyChanged(nameof(VerticalShift));
            }
        }

        public bool AdvancedSetup
        {
            get { return advancedSetup; }
            set
            {
                advancedSetup = value;
                OnPropertyChanged(nameof(AdvancedSetup));
            }
        }

        #endregion Window settings

        public float HmdMoveSpeed
        {
            get { return hmdMoveSpeed; }
            set
            {
                hmdMoveSpeed = value;
                OnPropertyChanged(nameof(HmdMoveSpeed));
            }
        }

        public string IpAddress
        {
            get { return ipAddress; }
            set
            {
                ipAddress = value;
                OnPropertyChanged(nameof(IpAddress));
            }
        }

        public string SelectedService
        {
            get { return selectedService; }
            set
            {
                selectedService = value;
                OnPropertyChanged(nameof(SelectedService));
            }
        }

        /// <summary>
        /// Load keeps the current name when the file has no InstanceName key, so the index
        /// constructor's default name survives.
        /// </summary>
        public string InstanceName
        {
            get { return instanceName; }
            set
            {
                instanceName = value;
                OnPropertyChanged("InstanceName");
            }
        }

        public string ControllerRenderModel
        {
            get { return controllerRenderModel; }
            set
            {
                controllerRenderModel = value;
                OnPropertyChanged(nameof(ControllerRenderModel));
            }
        }

        public bool AdvancedMovementSelection
        {
            get { return advancedMovementSelection; }
            set
            {
                advancedMovementSelection = value;
                OnPropertyChanged(nameof(AdvancedMovementSelection));
            }
        }

        /// <summary>
        /// Save forces this off for output modes 11 and 13 before writing it.
        /// </summary>
        public bool ShowLaser
        {
            get { return showLaser; }
            set
            {
                showLaser = value;
                OnPropertyChanged(nameof(ShowLaser));
            }
        }

        public bool EnableManusGlove
        {
            get { return enableManusGlove; }
            set
            {
                enableManusGlove = value;
                OnPropertyChanged(nameof(EnableManusGlove));
            }
        }

        public bool FrameLock
        {
            get { return frameLock; }
            set
            {
                frameLock = value;
                OnPropertyChanged(nameof(FrameLock));
            }
        }

        public bool CollaboAutoStart
        {
            get { return collaboAutoStart; }
            set
            {
                collaboAutoStart = value;
                OnPropertyChanged(nameof(CollaboAutoStart));
            }
        }

        /// <summary>
        /// Save forces this on for output modes 13 and 20 before writing it.
        /// </summary>
        public bool DrawMenu2D
        {
            get { return drawMenu2D; }
            set
            {
                drawMenu2D = value;
                OnPropertyChanged(nameof(DrawMenu2D));
            }
        }

        #endregion Properties

        #region Constructors
        /// <summary>
        /// Leaves settings null; Save or UpdateFrameLock opens the file for Index 0, and calling
        /// Load before that fails on the null handle.
        /// </summary>
        public ClientInstanceSettings() { }

        public ClientInstanceSettings(string iniPath)
        {
            // The handle is opened even when no file exists, so Save can still write through it;
            // Load runs only for an existing file, otherwise the field defaults stay.
            OpenSettingsFile(iniPath);
            if (File.Exists(iniPath))
            {
                Load();
            }
        }
        /// <summary>
        /// Ports are spread per index so that instances don't collide: index 2 gives VRPN 8802 and
        /// data 8710. The display name is 1-based, e.g. "lorvoVel 3".
        /// </summary>
        public ClientInstanceSettings(int index, string clientName = "lorvoVel")
        {
            // These are set before OpenSettingsFile and Load so that Index picks the file and
            // these values serve as Load's fallbacks for InstanceName, ServerPort and VRPNPort.
            Index = index;
            InstanceName = $"{clientName} {index + 1}";
            VrpnPort = 8800 + index;
            DataPort = 8700 + (index * 5);
            OpenSettingsFile();
            if (File.Exists(IniPath))
            {
                Load();
            }

            // Runs after Load, so a stored IpAddress that is empty or whitespace falls back to
            // localIp.
            if (string.IsNullOrWhiteSpace(this.IpAddress))
            {
                IpAddress = localIp;
            }
        }

        private void OpenSettingsFile()
        {
            // Both overloads pass Utils.ClientName as the IniFile's second argument; this one
            // derives the path from the current Index.
            IniPath = Utils.GetIniPath(Index);
            settings = new IniFile(IniPath, Utils.ClientName);
        }

        private void OpenSettingsFile(string path)
        {
            IniPath = path;
            settings = new IniFile(IniPath, Utils.ClientName);
        }


        #endregion Constructors

        /// <summary>
        /// Returns defaultVal both when the key is absent and when its text isn't an integer, so
        /// callers can't tell the two cases apart. The -1 default makes a missing flag false under
        /// the callers' &gt; 0 tests, e.g. an absent Master key gives -1 and IsMasterNode false.
        /// </summary>
        private int GetSetting(string name, int defaultVal = -1, string section = null)
        {
            if (settings.KeyExists(name, section))
            {
                if (int.TryParse(settings.Read(name, section), out int val))
                {
                    return val;
                }
                return defaultVal;
            }
            return defaultVal;
        }

        /// <summary>
        /// Follows the same fallback rules but searches only the default section; float.TryParse
        /// uses the current culture, as does the float ToString in Save. Missing screen corners and
        /// shifts come back as -1.
        /// </summary>
        private float GetSettingFloat(string name, float defaultVal = -1)
        {
            if (settings.KeyExists(name))
            {
                if (float.TryParse(settings.Read(name), out float val))
                {
                    return val;
                }
                return defaultVal;
            }
            return defaultVal;
        }


        /// <summary>Reads the config file and populates the instance settings.</summary>
        public void Load()
        {
            // Backwards compatibility for if InstanceName has been set manually
            InstanceName = settings.Read("InstanceName", null, InstanceName);

            // These setters raise PropertyChanged but don't depend on one another; the background
            // and Igloo blocks further down are the ones where order matters.
            SelectedMonitor = GetSetting("MonitorNumber");
            OffsetX = GetSetting("WindowOffsetX");
            OffsetY = GetSetting("WindowOffsetY");
            // Missing sub-size keys return -1, which the setters turn into null.
            SubWidth = GetSetting("WindowSubWidth");
            SubHeight = GetSetting("WindowSubHeight");
            // The current port values are the fallbacks, so the per-index ports from the
            // constructor survive a missing key.
            DataPort = GetSetting("ServerPort", DataPort);
            VrpnPort = GetSetting("VRPNPort", VrpnPort);

            VerticalShift = GetSettingFloat("VerticalShift");
            HorizontalShift = GetSettingFloat("HorizontalShift");
            // Flags are stored as integers; any value above zero counts as true, and a missing or
            // non-numeric key gives -1, which reads as false.
            AdvancedSetup = GetSetting("AdvancedSetup") > 0;

            LLX = GetSettingFloat("ScreenLLX");
            LLY = GetSettingFloat("ScreenLLY");
            LLZ = GetSettingFloat("ScreenLLZ");
            LRX = GetSettingFloat("ScreenLRX");
            LRY = GetSettingFloat("ScreenLRY");
            LRZ = GetSettingFloat("ScreenLRZ");
            ULX = GetSettingFloat("ScreenULX");
            ULY = GetSettingFloat("ScreenULY");
            ULZ = GetSettingFloat("ScreenULZ");

            RotX = GetSetting("RotateX", 0);
            RotY = GetSetting("RotateY", 0);
            EyeOutput = GetSetting("EyeSelection", 0);
            OutputMode = GetSetting("OutputType", 0);

            IsMasterNode = GetSetting("Master") > 0;

            CavePort = GetSetting("CaveUDPBroadcastPort", CavePort);

            AntiAliasing = GetSetting("Antialiasing", AntiAliasing);
            AdvancedMovementSelection = GetSetting("HMDAdvancedMovementSelection") > 0;
            // HMDLaser and CollaboAutoStart default to 1, so they stay on unless the file turns
            // them off.
            ShowLaser = GetSetting("HMDLaser", 1) > 0;
            DrawMenu2D = GetSetting("MenuDraw2D", 0) > 0;
            EnableManusGlove = GetSetting("EnableManusGlove") > 0;
            FrameLock = GetSetting("FrameLock") > 0;
            CollaboAutoStart = GetSetting("CollaboAutoStart", 1) > 0;
            HmdMoveSpeed = GetSettingFloat("HMDMoveSpeed", HmdMoveSpeed);

            IpAddress = settings.Read("IpAddress", null, localIp);
            SelectedService = settings.Read("SelectedService", null, "");

            // Collaboration values live in their own section; the IP fallback is the current
            // CollabIp.
            CollabIp = settings.Read("IP", "Collaboration", CollabIp);
            CollabPort = GetSetting("Port", 0, "Collaboration");
            Avatar = GetSetting("Avatar", 0, "Collaboration");
            CollabName = settings.Read("Name", "Collaboration", "");
            CollaboHand = GetSetting("CollaboHand", 0, "Collaboration");

            ControllerRenderModel = settings.Read("ControllerRenderModel", "OpenXR", "Quest3");

            // Read before the color because the color is parsed only when this flag is on, and
            // setting the flag false also nulls ClearColor.
            UseCustomBackgroundColor = GetSetting("UseCustomBackgroundColor", 0) > 0;
            SoftSync = GetSetting("SoftSync") > 0;
            string savedColor = settings.Read("ClearColor", null, "");
            // Only a seven-character string starting with # is parsed; anything else, including an
            // empty value, leaves no custom color. A string of that shape with non-hex digits
            // makes Convert.ToByte throw, which ends Load at this point.
            if (UseCustomBackgroundColor && !string.IsNullOrWhiteSpace(savedColor) && savedColor.StartsWith("#") && savedColor.Length == 7)
            {
                // e.g. "#RRGGBB"
                byte r = Convert.ToByte(savedColor.Substring(1, 2), 16);
                byte g = Convert.ToByte(savedColor.Substring(3, 2), 16);
                byte b = Convert.ToByte(savedColor.Substring(5, 2), 16);
                ClearColor = Color.FromRgb(r, g, b);
            }
            else
            {
                ClearColor = null;
            }

            // A missing EnableStereo gives 0, so stereo is off after Load even though the field
            // starts true.
            EnableIglooStereo = GetSetting("EnableStereo", 0, "Igloo") > 0;
            // Goes through the clamping setter, so a stored odd or oversized value comes back
            // adjusted, e.g. 4097 becomes 4096.
            IglooTileResolution = GetSetting("TileResolution", IglooTileResolution, "Igloo");

            // Read booleans using GetSetting comparing to 0
            // If we read "EnableFloor" or "EnableLeft" or any, we handle them
            enableFloor = GetSetting("EnableFloor", 0, "Igloo") > 0;
            // The face flags are written to fields directly, so EnsureAtLeastOneChecked can't
            // force Front on before all of them are read; no PropertyChanged is raised for these
            // six flags.
            enableLeft = GetSetting("EnableLeft", 0, "Igloo") > 0;
            enableCeiling = GetSetting("EnableCeiling", 0, "Igloo") > 0;
            enableRight = GetSetting("EnableRight", 0, "Igloo") > 0;
            enableRear = GetSetting("EnableRear", 0, "Igloo") > 0;

            // Front is read from the file only when another face is on; with the five others all
            // off it is forced on whatever the file says, which keeps the at-least-one rule.
            if (!enableFloor && !enableLeft && !enableCeiling && !enableRight && !enableRear)
            {
                enableFront = true;
            }
            else
            {
                // A missing EnableFront defaults to 1 here.
                enableFront = GetSetting("EnableFront", 1, "Igloo") > 0;
            }
        }

        /// <summary>Writes the instance settings to the config file.</summary>
        public void Save()
        {
            // Opens the file for Index when none is open, e.g. after the parameterless
            // constructor.
            if (settings == null)
                OpenSettingsFile();

            settings.Write("InstanceName", InstanceName);
            settings.Write("MonitorNumber", SelectedMonitor.ToString());
            settings.Write("WindowOffsetX", OffsetX.ToString());
            settings.Write("WindowOffsetY", OffsetY.ToString());
            // Null sizes are stored as -1, which Load turns back into null.
            settings.Write("WindowSubWidth", (SubWidth ?? -1).ToString());
            settings.Write("WindowSubHeight", (SubHeight ?? -1).ToString());
            settings.Write("ServerPort", DataPort.ToString());
            settings.Write("VRPNPort", VrpnPort.ToString());

            // Floats are written with the current culture's ToString, the same culture
            // float.TryParse uses when Load reads them back.
            settings.Write("VerticalShift", VerticalShift.ToString());
            settings.Write("HorizontalShift", HorizontalShift.ToString());
            settings.Write("AdvancedSetup", AdvancedSetup ? "1" : "0");

            settings.Write("ScreenLLX", LLX.ToString());
            settings.Write("ScreenLLY", LLY.ToString());
            settings.Write("ScreenLLZ", LLZ.ToString());
            settings.Write("ScreenLRX", LRX.ToString());
            settings.Write("ScreenLRY", LRY.ToString());
            settings.Write("ScreenLRZ", LRZ.ToString());
            settings.Write("ScreenULX", ULX.ToString());
            settings.Write("ScreenULY", ULY.ToString());
            settings.Write("ScreenULZ", ULZ.ToString());

            settings.Write("RotateX", RotX.ToString());
            settings.Write("RotateY", RotY.ToString());
            settings.Write("EyeSelection", EyeOutput.ToString());
            settings.Write("OutputType", OutputMode.ToString());

            // Save changes some properties before writing them: output modes 0 and 10 force
            // IsMasterNode on, and the change stays on the object and raises PropertyChanged.
            if (OutputMode == 0 || OutputMode == 10)
                IsMasterNode = true;
            settings.Write("Master", IsMasterNode ? "1" : "0");

            settings.Write("CaveUDPBroadcastPort", CavePort.ToString());

            settings.Write("Antialiasing", AntiAliasing.ToString());
            // Modes 11 and 13 force the laser off before it is written.
            if (outputMode == 11 || outputMode == 13)
            {
                ShowLaser = false;
            }
            settings.Write("HMDLaser", ShowLaser ? "1" : "0");
            // Modes 13 and 20 force DrawMenu2D on; other modes write the current value.
            if (outputMode == 13 || outputMode == 20)
            {
                DrawMenu2D = true;
                settings.Write("MenuDraw2D", DrawMenu2D ? "1" : "0");
            }
            else
            {
                settings.Write("MenuDraw2D", DrawMenu2D ? "1" : "0");
            }
            settings.Write("HMDAdvancedMovementSelection", AdvancedMovementSelection ? "1" : "0");
            settings.Write("EnableManusGlove", EnableManusGlove ? "1" : "0");
            settings.Write("FrameLock", FrameLock ? "1" : "0");
            settings.Write("CollaboAutoStart", CollaboAutoStart ? "1" : "0");
            settings.Write("HMDMoveSpeed", HmdMoveSpeed.ToString());
            settings.Write("IpAddress", IpAddress);

            settings.Write("IP", CollabIp ?? "", "Collaboration");
            settings.Write("Port", CollabPort.ToString(), "Collaboration");
            settings.Write("Avatar", Avatar.ToString(), "Collaboration");
            settings.Write("Name", CollabName ?? "", "Collaboration");
            settings.Write("CollaboHand", CollaboHand.ToString(), "Collaboration");
            // Hand has no property of its own: it is written as 1 for the four teacher avatar
            // types in Utils.AvatarType and 0 otherwise.
            if (Avatar == (int)Utils.AvatarType.Teacher1Avatar
                || Avatar == (int)Utils.AvatarType.Teacher2Avatar
                || Avatar == (int)Utils.AvatarType.Teacher1AvatarExternalCamera
                || Avatar == (int)Utils.AvatarType.Teacher2AvatarExternalCamera)
                settings.Write("Hand", "1", "Collaboration");
            else
                settings.Write("Hand", "0", "Collaboration");
            // Written only when the flag is on and a color exists; e.g. R 255, G 128, B 0 becomes
            // #FF8000, the shape Load parses back.
            if (UseCustomBackgroundColor && ClearColor.HasValue)
            {
                // Convert the color to hex string #RRGGBB
                Color c = ClearColor.Value;
                string colorHex = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
                settings.Write("ClearColor", colorHex);
            }
            else
            {
                // Unset the ClearColor field, effectively choosing "no custom background color"
                settings.Write("ClearColor", "");
            }
            // The face flags are written through their getters as 1 or 0, and the at-least-one
            // rule means one or more of them is saved as 1.
            settings.Write("ControllerRenderModel", ControllerRenderModel, "OpenXR");
            settings.Write("EnableStereo", EnableIglooStereo ? "1" : "0", "Igloo");
            settings.Write("TileResolution", IglooTileResolution.ToString(), "Igloo");
            settings.Write("EnableFront", EnableFront ? "1" : "0", "Igloo");
            settings.Write("EnableFloor", EnableFloor ? "1" : "0", "Igloo");
            settings.Write("EnableLeft", EnableLeft ? "1" : "0", "Igloo");
            settings.Write("EnableCeiling", EnableCeiling ? "1" : "0", "Igloo");
            settings.Write("EnableRight", EnableRight ? "1" : "0", "Igloo");
            settings.Write("EnableRear", EnableRear ? "1" : "0", "Igloo");
            settings.Write("SoftSync", SoftSync ? "1" : "0");
        }

        /// <summary>Write frame lock setting to the ini, should rarely be needed since its saved when running Save()/Run() on instance, but is useful when config changes run time.</summary>
        public void UpdateFrameLock(int _frameLock)
        {
            // Any value other than 1 is written as off. As in Save, the file for Index is opened
            // when none is open yet.
            if (settings == null)
                OpenSettingsFile();
            settings.Write("FrameLock", _frameLock == 1 ? "1" : "0");

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Backing delegate for OutputModeChanging, invoked from the OutputMode setter.
        /// </summary>
        private EventHandler<PropertyChangingEventArgs<int>> outputModeChanging;
        public event EventHandler<PropertyChangingEventArgs<int>> OutputModeChanging
        {
            // Each add clears earlier handlers under a lock on this instance, so at most one
            // handler is subscribed at a time; remove detaches it.
            add { lock (this) { outputModeChanging = null; outputModeChanging += value; } }
            remove { lock (this) { outputModeChanging -= value; } }
        }

        /// <summary>Updates the resolution to the currently set window size.</summary>
        public void UpdateResolution(int width, int height)
        {
            // E.g. 1920 and 1080 give 1920x1080; the string goes through the Resolution setter and
            // raises its change event.
            Resolution = width.ToString() + "x" + height.ToString();
        }


        /// <summary>
        /// Every caller in this class passes the name explicitly, so CallerMemberName only matters
        /// for a call without an argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }



        /// <summary>
        /// Copies only AdvancedSetup, the nine corner values and the two rotations; offsets,
        /// shifts, monitor and ports stay as they are. Each assignment goes through a setter and
        /// raises PropertyChanged, and a null copyFrom throws on the first read.
        /// </summary>
        public void CopyViewSettings(ClientInstanceSettings copyFrom)
        {
            AdvancedSetup = copyFrom.AdvancedSetup;
            LLX = copyFrom.LLX;
            LLY = copyFrom.LLY;
            LLZ = copyFrom.LLZ;
            LRX = copyFrom.LRX;
            LRY = copyFrom.LRY;
            LRZ = copyFrom.LRZ;
            ULX = copyFrom.ULX;
            ULY = copyFrom.ULY;
            ULZ = copyFrom.ULZ;
            RotX = copyFrom.RotX;
            RotY = copyFrom.RotY;
        }


    }
}
