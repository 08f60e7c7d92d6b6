/*
 * Shared test helpers. Ui puts the program's static state back to known values, points the
 * application-data folder at a fresh temporary one, opens the main window as the host program
 * does, and drives controls by raising their routed events. FtpServer starts one local anonymous
 * FTP server per test process. Child runs built programs with a time limit and captures their
 * output. Tests call Reset before anything else, because ComposeFiles builds its paths from the
 * data folder that Reset sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Common;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform;
using RFCoordinator.Controls;
using RFCoordinator.Models;
using RFCoordinator.Utilities;
using RFCoordinator.ViewModels;
using Chart = RFCoordinator.Models.Chart;

namespace RFCoordinator.Tests;

/// <summary>
/// Puts the program's shared state back to its first values, and joins the real windows as the
/// program's start-up does. Each test gets its own application-data folder (XDG_DATA_HOME).
/// </summary>
static class Ui
{
    public static string NewDataHome()
    {
        // On Unix, .NET takes the local application-data folder from XDG_DATA_HOME, so the
        // program's licence, data, settings and statistics files land in this folder. The path is
        // returned so that a child process can be given the same value.
        string folder = Directory.CreateTempSubdirectory("rfc-data").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        return folder;
    }

    public static void Reset()
    {
        NewDataHome();
        Settings.CurrentStartFreqMHz = 470;
        Settings.CurrentStopFreqMHz = 600;
        AppData.IsAppExiting = false;
        AppData.IsPermittedToScan = false;
        AppData.RegistrationStatus = -1;
        AppData.DidLicensingSucceed = false;
        AppData.OurOperatingSystemType = OperatingSystemType.Linux;
        // ComposeScanDataFolderAndFiles keeps only the file name of this value and moves it into
        // the data folder, so it must be set before ComposeFiles runs.
        AppData.Filename_SETTINGS = "__REMOTE.SETTINGS.txt";
        AppData.Hostnames = new string[10];
        Support.OurRfExplorer = null;
        Licensor.AssociatedSerialNumber = "";
        Licensor.AssociatedLicenseKey = "";
        Subscan.Autoscale_MinY = -100;
        Subscan.Autoscale_MaxY = -60;
        // These lists are static and outlive a test, so a trace left by an earlier test would
        // otherwise show up in the next test's assertions.
        foreach (var list in new[] { Chart.TraceFrequenciesMHz, Chart.TraceAmplitudesDBM, Chart.AveragedFrequenciesMHz, Chart.AveragedTraceAmplitudesDBM })
            list.Clear();
        Chart.PrevTraces_AmplitudesDBM.Clear();
    }

    /// <summary>The program's start-up on an OS where it searches a device (the device stand-in).</summary>
    public static async Task AttachDevice()
    {
        AppData.OurOperatingSystemType = OperatingSystemType.WinNT;
        Assert.True(await Support.OnLoadRfeModule());
    }

    public static MainWindow OpenMainWindow()
    {
        // Both references are set before Show, as the host program does, so code that reaches the
        // main window through either of them finds this window.
        var window = new MainWindow();
        AppData.m_MainWindow = window;
        MainWindowViewModel._ourMainWindow = window;
        window.Show();
        return window;
    }

    public static ControlPanel Panel => (ControlPanel)MainWindowViewModel._ourControlPanel!;

    public static void ComposeFiles()
    {
        // Both calls write the shared LicenseKeyFolder and resolve it under the current
        // XDG_DATA_HOME. The second call also gives AmazonStats the STATS path that WriteResults
        // appends to.
        PersistedLicenseKey.ComposePersistedLicenseKeyFolderAndFiles(AppData.WhichApp, ref AppData.LicenseKeyFolder, ref AppData.Filename_LIC, ref AppData.Filename_INFO, ref AppData.Filename_DEBUG);
        PersistedLicenseKey.ComposeScanDataFolderAndFiles(AppData.WhichApp, ref AppData.LicenseKeyFolder, ref AppData.Filename_DATA, ref AppData.Filename_SETTINGS, ref AmazonStats.Filename_STATS);
    }

    public static T Find<T>(this Control scope, string name) where T : Control => scope.FindControl<T>(name)!;

    /// <summary>
    /// Raises Click directly, without pointer input, so the button's handlers run at once on the
    /// calling thread.
    /// </summary>
    public static void Press(this Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    public static void LoseFocus(this Control control) => control.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));

    public static async Task Until(Func<bool> condition, int seconds = 20)
    {
        // The condition is checked before the deadline, so a condition that already holds returns
        // at once. Each 20 ms await yields the thread so that other work can proceed.
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                throw new TimeoutException();
            await Task.Delay(20);
        }
    }

    /// <summary>Waits for the message box with this title over the main window and closes it.</summary>
    public static async Task<Window> CloseBox(string title)
    {
        Window? box = null;
        // The lambda stores the match in box, so the window found is the one that gets closed.
        // Only visible windows owned by the main window count, so a box with the same title that
        // was closed earlier is not matched again.
        await Until(() => (box = AppData.m_MainWindow.OwnedWindows.FirstOrDefault(w => w.Title == title && w.IsVisible)) != null);
        box!.Close();
        await Task.Delay(50);
        return box;
    }

    public static NativeMenuItem MenuItem(Window window, string menu, string header)
    {
        // Single throws when a header is absent or repeated, both in the top menu and in its
        // submenu.
        var top = NativeMenu.GetMenu(window)!.Items.OfType<NativeMenuItem>().Single(i => i.Header == menu);
        return top.Menu!.Items.OfType<NativeMenuItem>().Single(i => i.Header == header);
    }
}

/// <summary>An anonymous FTP server on this machine (Debian's python3-pyftpdlib), port 21.</summary>
static class FtpServer
{
    public static readonly string Root = Directory.CreateTempSubdirectory("rfc-ftp").FullName;
    static Process? s_server;

    public static void Start()
    {
        if (s_server != null)
            return;
        // exec replaces the shell with Python, so Kill ends the server itself. -w allows writes,
        // so uploads and deletes succeed, and -d serves Root.
        s_server = Process.Start("sh", $"-c \"exec /usr/bin/python3 -m pyftpdlib -p 21 -w -d '{Root}' >/dev/null 2>&1\"");
        AppDomain.CurrentDomain.ProcessExit += (_, _) => s_server.Kill();
        var end = DateTime.Now.AddSeconds(10);
        while (true)
        {
            // Connects until the port answers. Once 10 seconds have passed, the filter lets the
            // SocketException through, and Start ends with that error.
            try
            {
                using var probe = new TcpClient("localhost", 21);
                return;
            }
            catch (SocketException) when (DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}

/// <summary>Runs a built program of the solution as a child process.</summary>
static class Child
{
    public static Process Start(string file, string arguments, IDictionary<string, string>? environment = null, StringBuilder? output = null)
    {
        // The working folder is the test output folder, so relative names such as
        // RFCoordinator.dll and Host.dll resolve there.
        var info = new ProcessStartInfo(file, arguments) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var (key, value) in environment ?? new Dictionary<string, string>())
            info.Environment[key] = value;
        var process = Process.Start(info)!;
        // Output lines arrive on pool threads, hence the lock. The final null line adds an empty
        // line, which Run trims away.
        process.OutputDataReceived += (_, e) => { lock (process) output?.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        // Standard error is read and dropped, so a full pipe cannot stall the child.
        process.BeginErrorReadLine();
        return process;
    }

    public static string Run(string file, string arguments, IDictionary<string, string> environment)
    {
        var output = new StringBuilder();
        Wait(Start(file, arguments, environment, output));
        return output.ToString().Trim();
    }

    public static int Wait(Process process, int seconds = 60)
    {
        if (!process.WaitForExit(seconds * 1000))
        {
            // Kills the whole process tree before throwing, so no child outlives a timed-out test.
            process.Kill(true);
            throw new TimeoutException();
        }
        return process.ExitCode;
    }
}
