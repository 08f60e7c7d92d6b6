/*
 * Backs the main window with bindable titles, frequency and threshold text and device frequency
 * limits, all read from Settings and Device when an instance is built, and handles the menu
 * actions. Each window command creates a view, binds it to the matching shared view model in
 * AppData, and stores the window in AppData so that view model can close it, then shows it.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Avalonia.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using MsBox.Avalonia;

using RFCoordinator.Models;
using RFCoordinator.Utilities;
using RFCoordinator.Views;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RFCoordinator.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    // used in Views
    public static Window? _ourMainWindow { get; set; }
    public static UserControl? _ourControlPanel { get; set; }

    /// <summary>
    /// Static, so only the first MainWindowViewModel ever built becomes AppData.OurDataContext;
    /// later instances leave it unchanged.
    /// </summary>
    static bool m_bIsFirstTime_MainWindowViewModel = true;
    [ObservableProperty] string _boldTitle = "Remote ObvaNia";
    [ObservableProperty] string _regularTitle = "-- CLOUD DATA SHARING [SERVER]";
    [ObservableProperty] string _startFreqMHzUi = Settings.CurrentStartFreqMHz.ToString();
    [ObservableProperty] string _stopFreqMHzUi = Settings.CurrentStopFreqMHz.ToString();
    [ObservableProperty] string _thresholdDbmUi = Settings.CurrentThresholdDBM.ToString();
    [ObservableProperty] string _serialNumberUi = Device.SerialNumber;
    [ObservableProperty] string _radioModuleUi = Device.RadioModule;
    /// <summary>
    /// The start and stop fields both get the same device range as bounds, read once when the
    /// instance is built.
    /// </summary>
    [ObservableProperty] double? _minStartFreqMHzUi = Device.MinFrequencyMHz;
    [ObservableProperty] double? _maxStartFreqMHzUi = Device.MaxFrequencyMHz;
    [ObservableProperty] double? _minStopFreqMHzUi = Device.MinFrequencyMHz;
    [ObservableProperty] double? _maxStopFreqMHzUi = Device.MaxFrequencyMHz;

	public MainWindowViewModel()
    {
        if (m_bIsFirstTime_MainWindowViewModel)
        {
            m_bIsFirstTime_MainWindowViewModel = false;
            AppData.OurDataContext = this;
        }
    }

    public async void OnExit()
    {
        Support.CloseAllWindows();
    }

    public async void OnlineDocumentation()
    {
        OpenBrowser("https://documentation.example/RFCoordinator/RFCoordinator.htm");
    }

    public void CheckForUpdates()
    {
        OnCheckVersion();
    }

    public void AboutCommand()
    {
        OnAboutBox();
    }

    public void OnAboutBox()
    {
        var window = new AboutBox { DataContext = AppData.m_AboutViewModel };
        AppData.m_AboutBox = window;
        window.Show();
    }

    public void OnCheckVersion()
    {
        var window = new VersionWindow { DataContext = AppData.m_VersionViewModel };
        AppData.m_VersionWindow = window;
        window.Show();
    }

    public async void OnTestSerial()
    {
        var window = new SerialWindow { DataContext = AppData.m_SerialViewModel };
        AppData.m_SerialWindow = window;

        // -1 marks the wait as open; SerialViewModel.OnCancel sets it to 0, which ends the loop
        // below.
        AppData.SerialStatus = -1;
        window.Show();

        // Polls once a second without blocking the UI thread, so the method returns only after the
        // status leaves -1, up to about one second after that change.
        do
        {
            await Task.Delay(1000);
        } while (-1 == AppData.SerialStatus);
    }

    /// <summary>
    /// Picks the launcher by OS: the shell on Windows, xdg-open on Linux, open on macOS; on any
    /// other platform nothing happens.
    /// </summary>
    public static void OpenBrowser(string url)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            var psi = new ProcessStartInfo(url)
            {
                UseShellExecute = true
            };
            Process.Start(psi);
            return;
        }
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            Process.Start("xdg-open", url);
            return;
        }
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            Process.Start("open", url);
        }
    }

}
