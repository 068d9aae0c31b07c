/*
 * Reads one CPU temperature through OpenHardwareMonitor, returning the first temperature sensor
 * found on any CPU, or 0 when there is none.
 */
using System.Management;
namespace OpenHardwareMonitor
{
	public class Info
	{
		public static int CpuTemper(string arg){
			var computer = new OpenHardwareMonitor.Hardware.Computer { CPUEnabled = true };
			computer.Open();

			// The monitor is closed on every way out, the early return included.
			try
			{
				foreach (var hardware in computer.Hardware)
				{
				    if (hardware.HardwareType != OpenHardwareMonitor.Hardware.HardwareType.CPU)
				    {
				        continue;
				    }
				    foreach (var sensor in hardware.Sensors)
				    {
				        switch (sensor.SensorType)
				        {
				            case OpenHardwareMonitor.Hardware.SensorType.Temperature:
							// The cast truncates toward zero, so 47.9 becomes 47.
							return (int)sensor.Value;
				        }
				    }
						
				}
				// Reached when no CPU exposes a temperature sensor.
				return 0;
			}
			finally
			{
				computer.Close();
			}
		}
	}
}
