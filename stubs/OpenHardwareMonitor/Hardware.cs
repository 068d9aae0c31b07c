// Replacement for outside code (the OpenHardwareMonitor.Hardware library): written from its callers.
// It reads Linux's hwmon folders: each /sys/class/hwmon/hwmonN is one hardware item, named by its
// "name" file, and each tempK_input in it is one temperature sensor (millidegrees, shown in °C).
// The environment variable HWMON_ROOT, read at Open, points it at another folder of that layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OpenHardwareMonitor.Hardware
{
    /// <summary>
    /// Fewer members than the library's HardwareType, which also has kinds such as SuperIO,
    /// TBalancer and Heatmaster; this stub never reports those.
    /// </summary>
    public enum HardwareType { Mainboard, CPU, RAM, GpuNvidia, GpuAti, HDD }

    /// <summary>
    /// Only Temperature, where the library's SensorType also has Voltage, Clock, Load, Fan and
    /// more; this stub finds temperature sensors only.
    /// </summary>
    public enum SensorType { Temperature }

    public interface IParameter { }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IComputer
    {
        IHardware[] Hardware { get; }
        void Accept(IVisitor visitor);
        void Traverse(IVisitor visitor);
    }

    public interface IHardware
    {
        string Name { get; }
        HardwareType HardwareType { get; }
        ISensor[] Sensors { get; }
        IHardware[] SubHardware { get; }
        void Update();
        void Accept(IVisitor visitor);
        void Traverse(IVisitor visitor);
    }

    public interface ISensor
    {
        IHardware Hardware { get; }
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
    }

    public class Computer : IComputer
    {
        // hwmon driver names and the hardware type they stand for; any other driver is Mainboard.
        private static readonly Dictionary<string, HardwareType> types = new Dictionary<string, HardwareType>
        {
            { "coretemp", HardwareType.CPU }, { "k10temp", HardwareType.CPU },
            { "zenpower", HardwareType.CPU }, { "cpu_thermal", HardwareType.CPU },
            { "amdgpu", HardwareType.GpuAti }, { "radeon", HardwareType.GpuAti },
            { "nouveau", HardwareType.GpuNvidia }, { "nvidia", HardwareType.GpuNvidia },
            { "jc42", HardwareType.RAM }, { "spd5118", HardwareType.RAM },
            { "nvme", HardwareType.HDD }, { "drivetemp", HardwareType.HDD },
        };

        public bool MainboardEnabled { get; set; }
        public bool CPUEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public bool RAMEnabled { get; set; }
        public bool HDDEnabled { get; set; }

        public IHardware[] Hardware { get; private set; } = new IHardware[0];

        public void Open()
        {
            string root = Environment.GetEnvironmentVariable("HWMON_ROOT") ?? "/sys/class/hwmon";
            bool othersEnabled = MainboardEnabled || GPUEnabled || RAMEnabled || HDDEnabled;
            var found = new List<IHardware>();
            if (Directory.Exists(root))
            {
                foreach (string dir in Directory.GetDirectories(root).OrderBy(d => Number(Path.GetFileName(d), "hwmon")))
                {
                    string name = File.ReadAllText(Path.Combine(dir, "name")).Trim();
                    HardwareType type;
                    if (!types.TryGetValue(name, out type))
                        type = HardwareType.Mainboard;
                    // Any one of the four non-CPU flags enables all non-CPU hardware here, unlike
                    // the library, where each flag enables only its own group.
                    if (type == HardwareType.CPU ? CPUEnabled : othersEnabled)
                        found.Add(new Hwmon(dir, name, type));
                }
            }
            Hardware = found.ToArray();
        }

        public void Close()
        {
            Hardware = new IHardware[0];
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitComputer(this);
        }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hardware in Hardware)
                hardware.Accept(visitor);
        }

        // The number after the prefix in a file name ("hwmon12" -> 12, "temp3_input" -> 3).
        internal static int Number(string fileName, string prefix)
        {
            int end = prefix.Length;
            while (end < fileName.Length && char.IsDigit(fileName[end]))
                end++;
            return int.Parse(fileName.Substring(prefix.Length, end - prefix.Length));
        }
    }

    internal class Hwmon : IHardware
    {
        private readonly HwmonSensor[] sensors;

        public Hwmon(string dir, string name, HardwareType type)
        {
            Name = name;
            HardwareType = type;
            sensors = Directory.GetFiles(dir, "temp*_input")
                .Select(f => Computer.Number(Path.GetFileName(f), "temp"))
                .OrderBy(k => k)
                .Select(k => new HwmonSensor(this, dir, k))
                .ToArray();
            Update();
        }

        public string Name { get; }
        public HardwareType HardwareType { get; }
        public ISensor[] Sensors => sensors;
        /// <summary>
        /// Always empty here; in the library a mainboard lists its SuperIO chips as subhardware.
        /// </summary>
        public IHardware[] SubHardware { get; } = new IHardware[0];

        public void Update()
        {
            foreach (HwmonSensor sensor in sensors)
                sensor.Read();
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitHardware(this);
        }

        public void Traverse(IVisitor visitor)
        {
            foreach (ISensor sensor in sensors)
                visitor.VisitSensor(sensor);
            foreach (IHardware hardware in SubHardware)
                hardware.Accept(visitor);
        }
    }

    internal class HwmonSensor : ISensor
    {
        private readonly string input;

        public HwmonSensor(IHardware hardware, string dir, int k)
        {
            Hardware = hardware;
            input = Path.Combine(dir, "temp" + k + "_input");
            string label = Path.Combine(dir, "temp" + k + "_label");
            Name = File.Exists(label) ? File.ReadAllText(label).Trim() : "Temperature #" + k;
        }

        public IHardware Hardware { get; }
        public string Name { get; }
        public SensorType SensorType => SensorType.Temperature;
        public float? Value { get; private set; }

        // A sensor that cannot be read right now (the driver answers with an error) has no value.
        public void Read()
        {
            try
            {
                Value = int.Parse(File.ReadAllText(input)) / 1000f;
            }
            catch (IOException)
            {
                Value = null;
            }
        }
    }
}
