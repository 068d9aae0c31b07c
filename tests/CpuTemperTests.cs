/*
 * Builds a throwaway hwmon tree in the temp folder, points HWMON_ROOT at it and checks which
 * reading Info.CpuTemper picks; the variable is restored and the tree deleted even when the assert
 * fails.
 */
using System;
using System.IO;
using Xunit;

// Info.CpuTemper returns the first CPU temperature sensor's reading, as an int.
// HWMON_ROOT is process-wide, so tests that set it share this collection.
[Collection("HWMON_ROOT")]
public class CpuTemperTests
{
    [Fact]
    public void ReturnsFirstCpuTemperatureTruncated()
    {
        string root = Path.Combine(Path.GetTempPath(), "hwmon-" + Guid.NewGuid());
        Write(root, "hwmon0", "name", "amdgpu\n");
        Write(root, "hwmon0", "temp1_input", "61000\n");
        Write(root, "hwmon1", "name", "coretemp\n");
        // 45900 millidegrees reads as 45, not 46, while hwmon0's 61000 and temp2's 52000 are
        // passed over.
        Write(root, "hwmon1", "temp1_input", "45900\n");
        Write(root, "hwmon1", "temp2_input", "52000\n");
        string old = Environment.GetEnvironmentVariable("HWMON_ROOT");
        Environment.SetEnvironmentVariable("HWMON_ROOT", root);
        try
        {
            Assert.Equal(45, OpenHardwareMonitor.Info.CpuTemper(null));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HWMON_ROOT", old);
            Directory.Delete(root, true);
        }
    }

    private static void Write(string root, string dir, string file, string text)
    {
        Directory.CreateDirectory(Path.Combine(root, dir));
        File.WriteAllText(Path.Combine(root, dir, file), text);
    }
}
