/*
 * Runs each of the program's jobs end to end and checks what the user sees and what lands on disk
 * or on the FTP server. Most tests run in this process on Avalonia's headless platform, start from
 * Ui.Reset, and drive windows through button presses and menu commands. The desktop start-up test
 * and the two jobs that end the process run the program as a child with its own XDG_DATA_HOME.
 * Program state is static and shared, so each test resets it, and some tests pause after Stop so
 * the scan loop winds down first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Common;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using RFCoordinator.Models;
using RFCoordinator.Utilities;
using RFCoordinator.ViewModels;
using Chart = RFCoordinator.Models.Chart;

namespace RFCoordinator.Tests;

/// <summary>One test for each job of the program, through its own windows and classes.</summary>
public class JobTests
{
    /// <summary>
    /// A 13-character value. The scan test stores it as the licence key, and it becomes the first
    /// part of the uploaded file's name.
    /// </summary>
    const string Key = "ABCDEFGHIJKLM";

    /// <summary>
    /// Single throws if the chart holds no line series or more than one, so tests that expect no
    /// series check Series directly instead.
    /// </summary>
    static double[] PlottedY() =>
        MainWindow.OurSpectrumChart.Series.Cast<LineSeries<ObservablePoint>>().Single().Values!.Select(p => p.Y!.Value).ToArray();

    [Fact]
    public async Task Start_on_linux_shows_the_main_and_connect_windows_and_cancel_ends_the_program()
    {
        var display = new StringBuilder();
        // -displayfd 1 makes Xvfb print the number of the display it chose on standard output,
        // which the next line waits for.
        var xvfb = Child.Start("Xvfb", "-displayfd 1 -screen 0 1600x1000x24", null, display);
        try
        {
            await Ui.Until(() => display.ToString().Trim() != "", 10);
            var env = new Dictionary<string, string> { ["XDG_DATA_HOME"] = Ui.NewDataHome(), ["DISPLAY"] = ":" + display.ToString().Trim() };
            var app = Child.Start("dotnet", "RFCoordinator.dll", env);
            // xdotool prints the ids of windows whose name matches the anchored title, or nothing
            // at all, so an empty result means the window is not shown yet.
            string Search(string title) => Child.Run("xdotool", $"search --name \"^{title}$\"", env);
            await Ui.Until(() => Search("Remote RFExplorer") != "" && Search("Window") != "", 30);

            // The connect window's Cancel button, clicked again until it is drawn and answers.
            for (int i = 0; i < 30 && !app.WaitForExit(1000); i++)
                Child.Run("xdotool", $"mousemove --window {Search("Window")} 42 116 click 1", env);
            Assert.Equal(0, Child.Wait(app, 10));
        }
        finally
        {
            xvfb.Kill();
        }
    }

    [AvaloniaFact]
    public async Task Start_with_a_device_fills_the_control_panel()
    {
        Ui.Reset();
        await Ui.AttachDevice();
        Ui.OpenMainWindow();
        Ui.Panel.UpdateControlPanelUI();

        // The device serial has 16 characters. The limits come from the radio model's 50 kHz and
        // 960 MHz, shown in MHz as 0.05 and 960. The range is the 470 to 600 MHz that Reset sets.
        Assert.Equal(16, ((string)Ui.Panel.Find<Label>("lblSerialNumber").Content!).Length);
        Assert.Equal("WSUB1G+", Ui.Panel.Find<Label>("lblRadioModule").Content);
        Assert.Equal(0.05, Ui.Panel.Find<Label>("lblMinFreq").Content);
        Assert.Equal(960.0, Ui.Panel.Find<Label>("lblMaxFreq").Content);
        Assert.Equal(470m, Ui.Panel.Find<NumericUpDown>("NumStartFreq").Value);
        Assert.Equal(600m, Ui.Panel.Find<NumericUpDown>("NumStopFreq").Value);
        Assert.Equal(112, Device.SweepPoints);
    }

    [AvaloniaFact]
    public async Task Registration_is_refused_through_the_licence_window()
    {
        Ui.Reset();
        await Ui.AttachDevice();
        Ui.OpenMainWindow();
        Ui.ComposeFiles();
        AppData.m_LicenseViewModel = new LicenseViewModel();

        // Not awaited yet: the registration stays pending while the licence window is open, and
        // the await at the end collects its result.
        var registration = MyLicensing.HandleRegistration(null);
        var licence = AppData.m_LicenseWindow;
        Assert.True(licence.IsVisible);
        Assert.Equal(Device.SerialNumber, licence.Find<TextBox>("txtSerialNumber").Text);
        var submit = licence.Find<Button>("BtnSubmit");
        var txtLicenseKey = licence.Find<TextBox>("txtLicenseKey");

        // The first submit, with no e-mail, is refused. The next, with a key of the wrong form, is
        // refused too. The third, with the 13-character key, still ends in the same box.
        submit.Press();
        await Ui.CloseBox("INVALID EMAIL");
        licence.Find<TextBox>("txtEmail").Text = "user@example.com";
        txtLicenseKey.Text = "TOO-SHORT";
        submit.Press();
        await Ui.CloseBox("INVALID LICENSE KEY");
        txtLicenseKey.Text = Key;
        submit.Press();
        await Ui.CloseBox("INVALID LICENSE KEY");

        Assert.Equal("Invalid license key", txtLicenseKey.Text);
        Assert.False(File.Exists(AppData.Filename_LIC));
        Assert.Equal(-1, AppData.RegistrationStatus);
        // Setting the status to 0 before awaiting lets the pending registration finish, and its
        // Result is false.
        AppData.RegistrationStatus = 0;
        Assert.False((await registration).Result);
    }

    [AvaloniaFact]
    public async Task Settings_are_read_and_the_first_answering_ftp_host_is_found()
    {
        Ui.Reset();
        FtpServer.Start();
        Ui.ComposeFiles();
        string bucket = Directory.CreateTempSubdirectory("rfc-bucket").FullName;
        // Four lines: an upload limit of 42, an empty host, a host under .invalid that never
        // resolves, and localhost, where the test FTP server listens.
        File.WriteAllText(Path.Combine(bucket, "__REMOTE.SETTINGS.txt"), "MaxCountPerDay=42\nHostname0=\nHostname1=nowhere.invalid\nHostname2=localhost\n");
        Environment.SetEnvironmentVariable("RFCOORDINATOR_BUCKET", bucket);

        // Copies the file from the folder named by RFCOORDINATOR_BUCKET onto the settings path
        // that ComposeFiles set in this test's data folder.
        await RemoteS3.DownloadSettings(AppData.WhichAccount, AppData.LicenseKeyFolder, AppData.Filename_SETTINGS);

        // The count of 4 matches the four lines of the file. Slot 0 is empty and slot 3 was never
        // set, so both fail before any connection is tried. Slot 1 cannot be reached, and only
        // slot 2 answers.
        Assert.Equal(4, await ScanData.ReadSettings(AppData.Filename_SETTINGS));
        Assert.Equal(42, AppData.MaxCountPerDay_Uploads);
        Assert.False(await MyFTP.IsValidHostname(AppData.Hostnames[0]));
        Assert.False(await MyFTP.IsValidHostname(AppData.Hostnames[1]));
        Assert.True(await MyFTP.IsValidHostname(AppData.Hostnames[2]));
        Assert.False(await MyFTP.IsValidHostname(AppData.Hostnames[3]));
    }

    [AvaloniaFact]
    public async Task Scan_draws_the_averaged_trace_writes_and_uploads_it_until_stopped()
    {
        Ui.Reset();
        FtpServer.Start();
        await Ui.AttachDevice();
        var main = Ui.OpenMainWindow();
        Ui.Panel.UpdateControlPanelUI();
        Ui.ComposeFiles();
        // Stores the serial encrypted under the key, so that IsValid, which decrypts the LIC file
        // and compares the result with the serial, passes for this device.
        PersistedLicenseKey.CreateAndStore(AppData.WhichApp, Key, Device.SerialNumber);
        AppData.RegistrationStatus = 1;
        Licensor.AssociatedSerialNumber = Device.SerialNumber;
        Licensor.AssociatedLicenseKey = Key;
        MyFTP.MY_FTP_HOSTNAME = "localhost";
        // The upload is named key.serial.DATA.csv in the FTP root.
        string uploaded = Path.Combine(FtpServer.Root, $"{Key}.{Device.SerialNumber}.DATA.csv");
        File.Delete(uploaded);
        var lblCountUploads = Ui.Panel.Find<Label>("lblCountUploads");

        Ui.Panel.Find<Button>("btnStart").Press();
        Assert.False(Ui.Panel.Find<NumericUpDown>("NumStartFreq").IsEnabled);
        Assert.False(main.Find<NativeMenuBar>("mnuBar").IsHitTestVisible);
        Assert.True(Ui.Panel.Find<Button>("btnStop").IsVisible);
        // The counter gets content only after the first upload, so both files exist when this wait
        // ends.
        await Ui.Until(() => lblCountUploads.Content != null);

        // Later passes rewrite the amplitudes of the file; the uploaded one has the same frequencies.
        Assert.Equal(File.ReadAllLines(AppData.Filename_DATA).Select(l => l.Split(':')[0]), File.ReadAllLines(uploaded).Select(l => l.Split(':')[0]));
        // Two header lines hold the start and stop in MHz, followed by one frequency:amplitude
        // line per sweep point: 112 in all, the first at 470.0000.
        string[] lines = File.ReadAllLines(AppData.Filename_DATA);
        Assert.Equal(new[] { "470", "600" }, lines[..2]);
        Assert.Equal(112, lines.Length - 2);
        Assert.StartsWith("470.0000:", lines[2]);
        Assert.Equal(112, PlottedY().Length);

        // The average runs over the last 16 traces.
        await Ui.Until(() => Chart.PrevTraces_AmplitudesDBM.Count == 16);
        // The count reaches 16 and stays there. The 200 ms pause gives further sweeps time to
        // arrive, which shows the list is capped rather than merely slow.
        await Task.Delay(200);
        Assert.Equal(16, Chart.PrevTraces_AmplitudesDBM.Count);

        Ui.Panel.Find<Button>("btnStop").Press();
        Assert.False(AppData.IsPermittedToScan);
        Assert.True(Ui.Panel.Find<NumericUpDown>("NumStartFreq").IsEnabled);
        Assert.True(main.Find<NativeMenuBar>("mnuBar").IsHitTestVisible);
        Assert.True(Ui.Panel.Find<Button>("btnStart").IsVisible);
        Assert.Equal(AppState.IsStopped, AppData.OurAppState);
        await Task.Delay(300);

        // A sweep of another size is left out of the trace, and the scan goes on.
        Support.OurRfExplorer!.Config.SweepPoints = 100;
        Ui.Panel.Find<Button>("btnStart").Press();
        // Three new traces show that sweeps keep arriving after SweepPoints changes without
        // SetStartStop, while the plot stays empty.
        await Ui.Until(() => Chart.PrevTraces_AmplitudesDBM.Count == 3);
        Assert.True(AppData.IsPermittedToScan);
        Assert.Empty(PlottedY());
        Ui.Panel.Find<Button>("btnStop").Press();
        await Task.Delay(300);
    }

    [AvaloniaFact]
    public async Task Range_edit_on_lost_focus_takes_the_range_and_resets_the_chart()
    {
        Ui.Reset();
        await Ui.AttachDevice();
        Ui.OpenMainWindow();
        Ui.Panel.UpdateControlPanelUI();
        // Draws a trace and raises the scale first, so the reset below is visible: the series must
        // go and Autoscale_MaxY must return to its default.
        Support.OnTestDemoScan();
        Subscan.Autoscale_MaxY = -20;
        var start = Ui.Panel.Find<NumericUpDown>("NumStartFreq");

        // The new start is applied through the lost-focus handler, as when the user leaves the
        // field, and the stop stays at 600.
        start.Value = 480;
        start.LoseFocus();

        Assert.Equal(480, Settings.CurrentStartFreqMHz);
        Assert.Equal(600, Settings.CurrentStopFreqMHz);
        Assert.Equal(480, MainWindow.OurSpectrumChart.XAxes.Single().MinLimit);
        Assert.Empty(MainWindow.OurSpectrumChart.Series);
        Assert.Equal(Subscan.Defaultscale_MaxY, Subscan.Autoscale_MaxY);
    }

    [AvaloniaFact]
    public void Demo_scan_draws_the_demo_trace()
    {
        Ui.Reset();
        Ui.OpenMainWindow();
        AppData.RegistrationStatus = 1;

        Ui.Panel.Find<Button>("BtnTestScan").Press();

        // The plot must equal the demo arrays point for point: 112 values from 470 to 600 MHz in
        // steps of 130/111, about 1.171 MHz.
        Assert.Equal(DemoData_470x600.dataY, PlottedY());
        Assert.Equal(DemoData_470x600.dataX, Chart.TraceFrequenciesMHz);
    }

    [AvaloniaFact]
    public void Clear_empties_the_trace_and_the_chart()
    {
        Ui.Reset();
        Ui.OpenMainWindow();
        AppData.RegistrationStatus = 1;
        Ui.Panel.Find<Button>("BtnTestScan").Press();

        // Clear also withdraws the permission to scan.
        Ui.Panel.Find<Button>("BtnTestClear").Press();

        Assert.Empty(Chart.TraceAmplitudesDBM);
        Assert.Empty(MainWindow.OurSpectrumChart.Series);
        Assert.False(AppData.IsPermittedToScan);
    }

    [Fact]
    public void Test_rfe_ends_the_program()
    {
        var env = new Dictionary<string, string> { ["XDG_DATA_HOME"] = Ui.NewDataHome() };
        // Host.dll clicks BtnTestRFE. Exit code 0 means the program ended itself, whereas the
        // host's own 3 would mean its 30 seconds ran out.
        Assert.Equal(0, Child.Wait(Child.Start("dotnet", "Host.dll BtnTestRFE", env)));
    }

    [AvaloniaFact]
    public async Task Exit_removes_settings_and_registered_data_here_and_on_the_host_and_ends_the_program()
    {
        Ui.Reset();
        FtpServer.Start();
        // This second NewDataHome points both this process and the child at one folder, so the
        // files composed below are the ones the child's Exit sees.
        var env = new Dictionary<string, string> { ["XDG_DATA_HOME"] = Ui.NewDataHome() };
        Ui.ComposeFiles();
        File.WriteAllText(AppData.Filename_SETTINGS, "MaxCountPerDay=1\n");
        File.WriteAllText(AppData.Filename_DATA, "470\n600\n");
        await Ui.AttachDevice();
        // The host sets no licence key, so the uploaded name is an empty key followed by the
        // serial, and starts with a dot.
        string uploaded = Path.Combine(FtpServer.Root, $".{Device.SerialNumber}.DATA.csv");
        File.WriteAllText(uploaded, "470\n600\n");

        // registered makes the host set DidLicensingSucceed before it presses Exit.
        Assert.Equal(0, Child.Wait(Child.Start("dotnet", "Host.dll btnExit registered", env)));

        Assert.False(File.Exists(AppData.Filename_SETTINGS));
        Assert.False(File.Exists(AppData.Filename_DATA));
        Assert.False(File.Exists(uploaded));
        // The STATS path composed in this process is the same file that WriteResults appended to
        // in the child.
        Assert.Contains("session ended", File.ReadAllText(AmazonStats.Filename_STATS));
    }

    [AvaloniaFact]
    public async Task About_box_shows_version_drivers_and_serial_and_closes()
    {
        Ui.Reset();
        await Ui.AttachDevice();
        var main = Ui.OpenMainWindow();

        Ui.MenuItem(main, "Help", "About").Command!.Execute(null);

        var about = AppData.m_AboutBox;
        Assert.Equal($"Version: {AppData.VersionNumber}", about.Find<Label>("lblVersion").Content);
        Assert.Equal("Installed USB-Serial Driver:  NONE", about.Find<TextBlock>("txtDriverInstalled").Text);
        Assert.Equal("Loaded USB-Serial Driver:  NONE", about.Find<TextBlock>("txtDriverLoaded").Text);
        Assert.Equal($"Device S/N:  {Device.SerialNumber}", about.Find<TextBlock>("txtDeviceSerial").Text);
        about.Find<Button>("btnClose").Press();
        Assert.False(about.IsVisible);
    }

    [AvaloniaFact]
    public async Task Check_for_updates_without_network_shows_0_0_0_0()
    {
        Ui.Reset();
        var main = Ui.OpenMainWindow();

        Ui.MenuItem(main, "Help", "Check for Updates").Command!.Execute(null);
        var version = AppData.m_VersionWindow;
        Assert.Equal(AppData.VersionNumber, version.Find<TextBlock>("CurrentVersionTextBlock").Text);
        version.Find<Button>("BtnCheck").Press();

        await Ui.Until(() => version.Find<TextBlock>("LatestVersionTextBlock").Text == "0.0.0.0", 60);
        Assert.False(version.Find<Button>("BtnCheck").IsEnabled);
        version.Find<Button>("BtnCancel").Press();
        Assert.False(version.IsVisible);
    }

    [AvaloniaFact]
    public void Serial_test_without_com1_closes_the_window()
    {
        Ui.Reset();
        var main = Ui.OpenMainWindow();

        Ui.MenuItem(main, "Help", "Test Serial Port").Command!.Execute(null);
        var serial = AppData.m_SerialWindow;
        Assert.True(serial.IsVisible);
        // With no COM1 present, the test leaves SerialStatus at 0 and closes the window.
        serial.Find<Button>("BtnTestSerial").Press();

        Assert.Equal(0, AppData.SerialStatus);
        Assert.False(serial.IsVisible);

        // Cancel closes the serial window alone.
        AppData.m_SerialViewModel = new SerialViewModel();
        Ui.MenuItem(main, "Help", "Test Serial Port").Command!.Execute(null);
        AppData.m_SerialViewModel.OnCancel();
        Assert.Equal(0, AppData.SerialStatus);
        Assert.False(AppData.m_SerialWindow.IsVisible);
        Assert.True(main.IsVisible);
    }

    [AvaloniaFact]
    public async Task Online_documentation_opens_the_documentation_page()
    {
        Ui.Reset();
        var main = Ui.OpenMainWindow();
        string bin = Directory.CreateTempSubdirectory("rfc-bin").FullName;
        string opened = Path.Combine(bin, "opened.txt");
        // A script named xdg-open, placed first on PATH, writes its first argument to a file
        // instead of opening a browser. It needs user read and execute rights for the shell to run
        // it.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH")!;
        Environment.SetEnvironmentVariable("PATH", $"{bin}:{path}");
        try
        {
            Ui.MenuItem(main, "Help", "Online Documentation").Command!.Execute(null);
            await Ui.Until(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
        }
        finally
        {
            // PATH is process-wide, so it is restored even on failure to keep later tests
            // unaffected.
            Environment.SetEnvironmentVariable("PATH", path);
        }
        Assert.Equal("https://documentation.example/RFCoordinator/RFCoordinator.htm", File.ReadAllText(opened).Trim());
    }
}
