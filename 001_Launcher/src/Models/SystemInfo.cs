using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Security.Policy;

namespace Launcher.Models
{
    public class SystemInfo
    {
        /// <summary>
        /// Name of the processor.
        /// </summary>
        public string ProcessorName { get; set; }

        /// <summary>
        /// Maximum speed, in megahertz, at which the processor is capable of running.
        /// </summary>
        public UInt32 MaxClockSpeed { get; set; }

        /// <summary>
        /// Number of CPU cores
        /// </summary>
        public UInt32 NumberOfCores { get; set; }

        /// <summary>
        /// Name of the processor manufacturer. For example, "Intel", "Motorola", or "NexGen".
        /// </summary>
        public string ProcessorManufacturer { get; set; }

        /// <summary>
        /// System's manufacturer.
        /// </summary>
        public string SystemManufacturer { get; set; }

        /// <summary>
        /// Name of computer system.
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        /// Number of logical processors.
        /// </summary>
        public uint NumberOfLogicalProcessors { get; set; }

        /// <summary>
        /// The size of physical memory. 
        //Windows 95/98/Me, and Windows NT 4.0: This property is not supported.
        //Windows 2000 and Windows XP: This property is inherited from a base class which defines the property as read/write.In Windows 2000 and Windows XP, this property is read-only and can be retrieved.
        //Windows Vista and later versions of the Windows operating system: This property is read-only.
        /// </summary>
        ///
        public uint TotalPhysicalMemory { get; set; }

        /// <summary>
        /// The name of the visual component that scrolls all of the application and system information.
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// The architecture of the operating system, as opposed to the processor. Formats include 32-bit and 64-bit.
        /// </summary>
        public string OSArchitecture { get; set; }

        /// <summary>
        /// Binary units: 1 GB is 1024^3 bytes and 1 MB is 1024^2 bytes.
        /// </summary>
        private static readonly ulong GBFactor = 1073741824;
        private static readonly ulong MBFactor = 1048576;

        /// <summary>
        /// Values below 1 GB are shown in MB, others in GB; e.g. 536870912 gives "512 MB" and
        /// 4294967296 gives "4 GB".
        /// </summary>
        private static string ToVramConverter(IConvertible v)
        {
            if (v == null)
                return "N/A";

            double converted = v.ToDouble(null);
            double roundedResult;
            string unit;
            if (converted < GBFactor)
            {
                roundedResult = (converted / MBFactor);
                unit = "MB";
            }
            else
            {
                roundedResult = (converted / GBFactor);
                unit = "GB";
            }
            return $"{Math.Round(roundedResult)} {unit}";
        }

        /// <summary>
        /// The number returned is in MB below 1 GB and in GB otherwise, so callers cannot tell the
        /// unit from the value.
        /// </summary>
        private static UInt32 ToGBConverter(IConvertible v)
        {
            if (v == null)
                return 0;

            double converted = v.ToDouble(null);
            double roundedResult;
            if (converted < GBFactor)
            {
                roundedResult = (converted / MBFactor);
            }
            else
            {
                roundedResult = (converted / GBFactor);
            }
            return (uint)Math.Round(roundedResult);
        }


        public uint Memory { get; set; }

        public List<GPUInformation> GPUInformation { get; set; }


        public SystemInfo()
        {
            Utils.Log("Processor info");
            // With several processors the loop keeps only the last one's values.
            using (ManagementObjectSearcher mosSystem = new ManagementObjectSearcher("select Name, MaxClockSpeed, NumberOfCores, Manufacturer from Win32_Processor"))
            {
                foreach (var element in mosSystem.Get())
                {
                    ProcessorName = (string)element["Name"];
                    MaxClockSpeed = (uint)element["MaxClockSpeed"];
                    NumberOfCores = (uint)element["NumberOfCores"];
                    ProcessorManufacturer = (string)element["Manufacturer"];
                }
            }

            Utils.Log("System info");
            using (ManagementObjectSearcher mosSystem = new ManagementObjectSearcher("select Manufacturer, Name, NumberOfLogicalProcessors, TotalPhysicalMemory from Win32_ComputerSystem"))
            {
                foreach (var element in mosSystem.Get())
                {
                    SystemManufacturer = (string)element["Manufacturer"];
                    SystemName = (string)element["Name"];
                    NumberOfLogicalProcessors = (uint)element["NumberOfLogicalProcessors"];
                    // Stored in GB for usual sizes, e.g. 17179869184 bytes gives 16.
                    TotalPhysicalMemory = ToGBConverter((IConvertible)element["TotalPhysicalMemory"]);
                }
            }


            Utils.Log("OS Info");
            using (ManagementObjectSearcher os = new ManagementObjectSearcher("select Caption, OSArchitecture from Win32_OperatingSystem"))
            {
                foreach (var element in os.Get())
                {
                    OS = (string)element["Caption"];
                    OSArchitecture = (string)element["OSArchitecture"];
                }
            }

            Utils.Log("GPU Info");
            using (ManagementObjectSearcher graphics = new ManagementObjectSearcher("select Caption, AdapterRAM, InstalledDisplayDrivers, DriverVersion, DriverDate, VideoArchitecture from Win32_VideoController"))
            {
                ManagementObjectCollection gpus = graphics.Get();
                // A GPU whose fields fail to read or parse is skipped, so the list can be shorter
                // than the WMI count.
                GPUInformation = new List<GPUInformation>(gpus.Count);
                foreach (var element in gpus)
                {
                    try
                    {
                        var driverDate = (string)element["DriverDate"];
                        // The driver date is a CIM datetime; only the part before the dot,
                        // yyyyMMddHHmmss, is parsed, with a fixed culture.
                        driverDate = driverDate.Substring(0, driverDate.IndexOf('.'));
                        GPUInformation.Add(new GPUInformation
                        {
                            Name = (string)element["Caption"],
                            DriverDate = DateTime.ParseExact(driverDate, "yyyyMMddHHmmss", new CultureInfo("en-US")),
                            DriverVersion = (string)element["DriverVersion"],
                            VideoArchitecture = (VideoArchitecture)(UInt16)element["VideoArchitecture"],
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            Utils.Log("Memory Info");
            using (ManagementObjectSearcher memory = new ManagementObjectSearcher("select Capacity from Win32_PhysicalMemory"))
            {
                foreach (var element in memory.Get())
                {
                    // Summed per module, so each module is rounded on its own before adding.
                    Memory += ToGBConverter((IConvertible)element["Capacity"]);
                }
            }
        }
    }
}
