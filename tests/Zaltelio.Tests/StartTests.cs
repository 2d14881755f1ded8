/*
 * Runs the host program as a separate dotnet process with a fresh temporary data directory. From
 * the screen text the host prints, it checks that the started activity ends on the activation
 * welcome screen. It asks for the screen once a second until the welcome text appears, sixty
 * seconds pass or the process exits. It then sends quit and waits for the exit, killing the
 * process tree if the host is still running. Afterwards it checks the welcome texts, the title
 * line and two files the run created, and deletes the directory.
 */
using System.Diagnostics;
using System.Text;
using Xunit;

namespace Zaltelio.Tests;

public class StartTests
{
    // The stand-in host, built beside the tests (bin/<configuration>/<framework> in both projects).
    private static string HostAssembly()
    {
        // TrimEnd drops a trailing separator so that Parent starts from the framework folder
        // itself.
        DirectoryInfo lOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        // Five levels up from the tests' framework folder: configuration, bin, project, tests
        // folder, then the repository root.
        DirectoryInfo lRepository = lOutput.Parent.Parent.Parent.Parent.Parent;
        // Reuses the tests' own configuration and framework folder names, lOutput.Parent.Name and
        // lOutput.Name, for the host's output path.
        return Path.Combine(lRepository.FullName, "stubs", "AndroidHost", "bin", lOutput.Parent.Name, lOutput.Name, "AndroidHost.dll");
    }

    [Fact]
    public void TaxiActivityStartedByTheHostStandsOnTheActivationWelcomeScreen()
    {
        // A new directory for every run, so earlier runs leave nothing behind in it.
        string lData = Path.Combine(Path.GetTempPath(), "zaltelio-start-" + Guid.NewGuid().ToString("N"));
        ProcessStartInfo lStart = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        lStart.ArgumentList.Add(HostAssembly());
        lStart.ArgumentList.Add("--data");
        lStart.ArgumentList.Add(lData);

        StringBuilder lScreen = new StringBuilder();
        using (Process lHost = Process.Start(lStart))
        {
            // Output lines arrive on another thread, so appending here and reading in ScreenShows
            // both lock the builder.
            lHost.OutputDataReceived += (s, e) => { lock (lScreen) { lScreen.AppendLine(e.Data); } };
            // Error output is read and dropped so the redirected stream is consumed.
            lHost.ErrorDataReceived += (s, e) => { };
            lHost.BeginOutputReadLine();
            lHost.BeginErrorReadLine();
            try
            {
                Stopwatch lTime = Stopwatch.StartNew();
                while (!ScreenShows(lScreen, " Welcome2") && lTime.Elapsed < TimeSpan.FromSeconds(60) && !lHost.HasExited)
                {
                    // Each "screen" command makes the host print its current screen, which the
                    // output handler collects.
                    lHost.StandardInput.WriteLine("screen");
                    Thread.Sleep(1000);
                }
                lHost.StandardInput.WriteLine("quit");
                Assert.True(lHost.WaitForExit(30000));
            }
            finally
            {
                if (!lHost.HasExited)
                {
                    // Kill(true) ends the whole process tree if the host did not quit or an
                    // assertion threw.
                    lHost.Kill(true);
                }
            }
        }

        // The welcome screen in the main window, under its title bar (the splash screen has gone).
        // (No translations are shipped, so the texts are their keys, wrapped at the dot.)
        Assert.True(ScreenShows(lScreen, " ActivationWelcomeScreen."));
        Assert.True(ScreenShows(lScreen, " Welcome2"));
        // (?m) lets ^ match at every line start: a number, a one- or two-digit number, then the
        // start of the title text.
        Assert.Matches(@"(?m)^\d+ \d{1,2} Activati", lScreen.ToString());   // the screen's title in the title bar (above y 100)
        Assert.True(File.Exists(Path.Combine(lData, "files", "Themes", "Default_Day.txt")));
        Assert.True(File.Exists(Path.Combine(lData, "files", "Storage", "PPP")));   // the parameters point at 127.0.0.1
        Directory.Delete(lData, true);
    }

    private static bool ScreenShows(StringBuilder aScreen, string aText)
    {
        lock (aScreen)
        {
            return aScreen.ToString().Contains(aText);
        }
    }
}
