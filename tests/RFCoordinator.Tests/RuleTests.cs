/*
 * Checks app rules through a headless UI: trace averaging, spectrum chart series, the scan data
 * and settings file formats, start/stop range correction, subscan permission, device loading and
 * rejection of a stored license key. Each test calls Ui.Reset before it touches the static Chart,
 * AppData, Device and Settings values it asserts on. Tests that raise a dialog dismiss it by title
 * with Ui.CloseBox so that the awaited work can finish.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Common;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using RFCoordinator.Models;
using RFCoordinator.Utilities;
using Chart = RFCoordinator.Models.Chart;

namespace RFCoordinator.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    [AvaloniaFact]
    public void Average_is_the_current_trace_until_two_are_stored_then_the_mean_of_the_stored_ones()
    {
        Ui.Reset();
        Chart.TraceAmplitudesDBM.AddRange(new[] { -70.0, -80.0 });

        // With no stored traces, the current trace is returned unchanged.
        Assert.Equal(new[] { -70.0, -80.0 }, Support.ComputeAveragedTraceAmplitudes());
        Chart.PrevTraces_AmplitudesDBM.Add(new[] { -10.0, -20.0 });
        // A single stored trace is still not averaged, so the current trace comes back again.
        Assert.Equal(new[] { -70.0, -80.0 }, Support.ComputeAveragedTraceAmplitudes());

        Chart.PrevTraces_AmplitudesDBM.Clear();
        Chart.PrevTraces_AmplitudesDBM.AddRange(new[] { new[] { -78.0, -50.0 }, new[] { -89.0, -100.0 }, new[] { -29.0, -100.0 } });
        // Three stored traces give the per-point mean of those three alone, without the current
        // trace: (-78-89-29)/3 = -196/3 and (-50-100-100)/3 = -250/3.
        var average = Support.ComputeAveragedTraceAmplitudes();
        // The means are compared to nine decimal places because they are not exact in binary.
        Assert.Equal(-196.0 / 3, average[0], 9);
        Assert.Equal(-250.0 / 3, average[1], 9);
    }

    [AvaloniaFact]
    public async Task Spectrum_chart_shows_the_requested_traces_and_visible_subscan_dots()
    {
        Ui.Reset();
        Ui.OpenMainWindow();
        Support.OnTestDemoScan();
        Chart.AveragedFrequenciesMHz.AddRange(Chart.TraceFrequenciesMHz);
        Chart.AveragedTraceAmplitudesDBM.AddRange(Chart.TraceAmplitudesDBM);
        var chart = MainWindow.OurSpectrumChart;

        // With all three flags on, the chart gets three series. The first series fills its points
        // with a paint of non-zero alpha, so its subscan dots are visible.
        await Charts.UpdateSpectrumTraceChart(chart, true, true, true);
        Assert.Equal(3, chart.Series.Count());
        var dots = Assert.IsType<SolidColorPaint>(((LineSeries<ObservablePoint>)chart.Series.First()).GeometryFill);
        Assert.NotEqual(0, dots.Color.Alpha);

        // With all flags off, every series is removed.
        await Charts.UpdateSpectrumTraceChart(chart, false, false, false);
        Assert.Empty(chart.Series);
    }

    [AvaloniaFact]
    public async Task Scan_data_is_written_and_read_back()
    {
        Ui.Reset();
        Ui.ComposeFiles();

        // The file holds the start, then the stop, then one frequency:amplitude line per point.
        // Frequencies have four decimals, and amplitudes are written in short form, so -90 stays
        // -90.
        Assert.True(await ScanData.Write(470, 600, new List<double> { 470, 470.5 }, new List<double> { -80.25, -90 }, 2));
        Assert.Equal(new[] { "470", "600", "470.0000:-80.25", "470.5000:-90" }, File.ReadAllLines(AppData.Filename_DATA));
        // Reading the file back refills the current trace lists with the same points.
        await ScanData.Read(AppData.Filename_DATA);

        Assert.Equal(new[] { 470, 470.5 }, Chart.TraceFrequenciesMHz);
        Assert.Equal(new[] { -80.25, -90.0 }, Chart.TraceAmplitudesDBM);
        // For single-point lists, Write returns false rather than throwing.
        Assert.False(await ScanData.Write(470, 600, new List<double> { 470 }, new List<double> { -80 }, 2));
    }

    [AvaloniaFact]
    public async Task Settings_give_the_count_and_hosts_and_a_malformed_count_gives_nothing()
    {
        Ui.Reset();
        string settings = Path.Combine(Ui.NewDataHome(), "settings.txt");
        // Hostname1 has a second '=' and Hostname5 has none, so both slots stay null. The spaces
        // around Hostname0's value are trimmed. The three well-formed entries match the returned
        // 3.
        File.WriteAllText(settings, "MaxCountPerDay=7\nHostname0=  ftp.example  \nHostname1=a=b\nHostname5\nHostname9=z.example\n");

        Assert.Equal(3, await ScanData.ReadSettings(settings));
        Assert.Equal(7, AppData.MaxCountPerDay_Uploads);
        // Hostnames has ten slots, indexed by the number after "Hostname".
        Assert.Equal(new[] { "ftp.example", null, null, null, null, null, null, null, null, "z.example" }, AppData.Hostnames);

        File.WriteAllText(settings, "MaxCountPerDay=many\n");
        // A non-numeric count makes the read return 0, and so does a missing file.
        Assert.Equal(0, await ScanData.ReadSettings(settings));
        Assert.Equal(0, await ScanData.ReadSettings(settings + ".missing"));
    }

    /// <summary>
    /// Each row gives the edited box, the device limits, the entered start and stop, and the
    /// expected result. A span under 5 MHz is widened away from the edited box, so 400–402 edited
    /// at start becomes 400–405. A span over 150 MHz is cut toward the edited box: 100–600 becomes
    /// 100–250 from start, or 450–600 from stop. A start above the stop resets the range to
    /// 470–600, and so does a range outside the device limits.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("NumStartFreq", 0.05, 960, 400, 402, 400, 405)]
    [InlineData("NumStartFreq", 0.05, 960, 958, 600, 470, 600)]
    [InlineData("NumStartFreq", 0.05, 960, 100, 600, 100, 250)]
    [InlineData("NumStopFreq", 0.05, 960, 500, 502, 497, 502)]
    [InlineData("NumStopFreq", 0.05, 960, 500, 2, 470, 600)]
    [InlineData("NumStopFreq", 0.05, 960, 100, 600, 450, 600)]
    [InlineData("NumStartFreq", 480, 960, 475, 600, 470, 600)]
    [InlineData("NumStopFreq", 0.05, 550, 470, 590, 470, 600)]
    public async Task Range_is_corrected_to_the_span_limits_or_refused_outside_the_device_limits(string box, double deviceMin, double deviceMax, int start, int stop, int expectedStart, int expectedStop)
    {
        Ui.Reset();
        await Ui.AttachDevice();
        Ui.OpenMainWindow();
        Ui.Panel.UpdateControlPanelUI();
        Device.MinFrequencyMHz = deviceMin;
        Device.MaxFrequencyMHz = deviceMax;
        Ui.Panel.Find<NumericUpDown>("NumStartFreq").Value = start;
        Ui.Panel.Find<NumericUpDown>("NumStopFreq").Value = stop;

        // Leaving the edited box triggers the check of both values.
        Ui.Panel.Find<NumericUpDown>(box).LoseFocus();

        // Only a range outside the device limits raises the refusal dialog, and it must be closed
        // before the results are read.
        if (deviceMin > start || deviceMax < stop)
            await Ui.CloseBox("INVALID Start/Stop Inputs");
        Assert.Equal(expectedStart, Settings.CurrentStartFreqMHz);
        Assert.Equal(expectedStop, Settings.CurrentStopFreqMHz);
        Assert.Equal(expectedStart, Ui.Panel.Find<NumericUpDown>("NumStartFreq").Value);
        Assert.Equal(expectedStop, Ui.Panel.Find<NumericUpDown>("NumStopFreq").Value);
    }

    [AvaloniaFact]
    public async Task Subscan_needs_permission_and_a_range_inside_the_device_limits()
    {
        Ui.Reset();
        await Ui.AttachDevice();
        Ui.OpenMainWindow();

        // Without scan permission, no subscan is returned.
        Assert.Null(Support.GetSubscan_Real(470, 600));

        AppData.IsPermittedToScan = true;
        var subscan = Support.GetSubscan_Real(470, 600)!;
        Assert.Equal(112, subscan.AmplitudesDBM.Count);
        Assert.Equal(470, subscan.FrequenciesMHz[0]);
        Assert.Equal(600, subscan.FrequenciesMHz[111], 9);

        // A stop of 1000 MHz lies past the attached device's limit, so permission is revoked and
        // an error dialog opens.
        Support.GetSubscan_Real(470, 1000);
        Assert.False(AppData.IsPermittedToScan);
        await Ui.CloseBox("INTERNAL ERROR");
    }

    [AvaloniaFact]
    public async Task No_device_is_searched_on_linux()
    {
        Ui.Reset();

        // When no device is found, loading returns false and leaves no explorer set.
        Assert.False(await Support.OnLoadRfeModule());
        Assert.Null(Support.OurRfExplorer);
    }

    [AvaloniaFact]
    public async Task A_stored_key_that_the_server_refuses_is_deleted_and_registration_fails()
    {
        Ui.Reset();
        await Ui.AttachDevice();
        Ui.OpenMainWindow();
        Ui.ComposeFiles();
        PersistedLicenseKey.CreateAndStore(AppData.WhichApp, "ABCDEFGHIJKLM", Device.SerialNumber);

        // Registration is started but not awaited yet, because it waits on the dialog that
        // CloseBox dismisses.
        var registration = MyLicensing.HandleRegistration(null);
        await Ui.CloseBox("INVALID LICENSE KEY");

        // When the stored key is refused, registration fails and both the license file and the
        // info file are deleted.
        Assert.False((await registration).Result);
        Assert.False(File.Exists(AppData.Filename_LIC));
        Assert.False(File.Exists(AppData.Filename_INFO));
    }
}
