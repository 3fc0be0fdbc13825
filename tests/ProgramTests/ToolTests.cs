using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static DeviceFixture;

[Collection("device")]
public class GetConfigurationTests
{
    [Fact]
    public void PrintsTheConfiguration()
    {
        string output = Run("dotnet", Tool("GetConfiguration.dll"), "192.168.250.2");
        AssertConfiguration(output);
        Assert.DoesNotContain("ERROR", output);
    }

    [Fact]
    public void PortThatIsNotANumberEndsInTheOuterCatch()
    {
        // "port" is not a number, so the test expects the FormatException it causes to be printed
        // as an unexpected exception.
        string output = Run("dotnet", Tool("GetConfiguration.dll"), "192.168.250.2", "port");
        Assert.Contains("Unexpected exception : System.FormatException", output);
    }
}

[Collection("device")]
public class DiscoveryTests
{
    [Fact]
    public void ListsTheDevice()
    {
        string output = Run("dotnet", Tool("Discovery.dll"), "192.168.250.2");
        Assert.Contains("Device : 1\n\t\tcurrent IP :\t192.168.250.2\n", output);
        AssertConfiguration(output);
        Assert.DoesNotContain("Device : 2", output);
    }

    [Fact]
    public void ListsNoDeviceWhenOnlyItsOwnRequestComesBack()
    {
        Stopwatch timer = Stopwatch.StartNew();
        string output = Run("dotnet", Tool("Discovery.dll"), "192.168.250.1");
        Assert.InRange(timer.ElapsedMilliseconds, 1000, 10000);
        Assert.DoesNotContain("Device :", output);
        Assert.DoesNotContain("exception", output);
    }
}

[Collection("device")]
public class GetTemperatureTests
{
    // Starts the tool in a detached tmux session of a fixed size, since it needs a terminal.
    static void Start(string session, params string[] args) =>
        Run("tmux", new[] { "new-session", "-d", "-s", session, "-x", "100", "-y", "20", "dotnet",
            Tool("GetTemperature.dll") }.Concat(args).ToArray());

    static string Pane(string session) => Run("tmux", "capture-pane", "-p", "-t", session);

    [Fact]
    public void ShowsTheTemperatureOnOneRowUntilAKeyIsPressed()
    {
        Start("temperature", "192.168.250.2");
        string pane = Poll(() => Pane("temperature"), text => text.Contains("Answer : " + Temperature + "\n"));
        Run("tmux", "send-keys", "-t", "temperature", "q");
        Assert.Contains("Answer : " + Temperature + "\n", pane);
        // A single "Answer" means each reading is written over the same row instead of on a new
        // line.
        Assert.Single(Regex.Matches(pane, "Answer"));
        // The session lasts only while the tool runs, so its disappearance shows that "q" ended
        // the tool.
        Assert.DoesNotContain("temperature", Poll(() => Run("tmux", "list-sessions", "-F", "#S"), text => !text.Contains("temperature")));
    }

    [Fact]
    public void ShowsATimeoutWhenThePortDoesNotAnswer()
    {
        Start("timeout", "192.168.250.2", "55001");
        string pane = Poll(() => Pane("timeout"), text => text.Contains("ERROR"));
        Run("tmux", "kill-session", "-t", "timeout");
        Assert.Contains("ERROR : receive timeout !", pane);
        Assert.DoesNotContain("exception", pane);
    }
}
