using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the device stand-in (stubs/device.sh) with the tests' own values, and stops it at the end.
public class DeviceFixture : IDisposable
{
    public const string Mac = "A1:B2:C3:D4:E5:F6", Temperature = "36.6";
    readonly Process device;

    public DeviceFixture()
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs", "device.sh")))
            root = Path.GetDirectoryName(root);
        device = Process.Start("bash", new[] { Path.Combine(root, "stubs", "device.sh"), Mac, "DHCP", Temperature });
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                using TcpClient probe = new TcpClient("192.168.250.2", 55001);
                return;
            }
            catch (SocketException) when (attempt < 300)
            {
                Thread.Sleep(100);
            }
        }
    }

    public void Dispose() => device.Kill(true);

    // Runs a program to its end and returns what it printed.
    public static string Run(string file, params string[] args)
    {
        ProcessStartInfo start = new ProcessStartInfo(file, args) { RedirectStandardOutput = true };
        using Process process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    // The path of one of the tools, built beside the tests.
    public static string Tool(string dll) => Path.Combine(AppContext.BaseDirectory, dll);

    // Reads until done says yes, for ten seconds at the most; returns the last reading.
    public static string Poll(Func<string> read, Func<string, bool> done)
    {
        string text = read();
        for (int i = 0; i < 100 && !done(text); i++)
        {
            Thread.Sleep(100);
            text = read();
        }
        return text;
    }

    // The seven values that both the configuration and the discovery print for the stand-in.
    public static void AssertConfiguration(string output)
    {
        Assert.Contains("\t\tMAC address :\t" + Mac + "\n", output);
        Assert.Contains("\t\tIP mode :\tDHCP\n", output);
        Assert.Contains("\t\tstatic IP :\t192.168.250.2\n", output);
        Assert.Contains("\t\tNetmask :\t255.255.255.0\n", output);
        Assert.Contains("\t\tPORT CFG :\t55001\n", output);
        Assert.Contains("\t\tPORT CMD :\t55002\n", output);
        Assert.Contains("\t\tPORT MODBUS :\t502\n", output);
    }
}

[CollectionDefinition("device")]
public class DeviceCollection : ICollectionFixture<DeviceFixture> { }
