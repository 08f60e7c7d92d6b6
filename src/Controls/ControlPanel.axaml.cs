/*
 * Code-behind for the scan control panel. The constructor registers the panel in a static slot on
 * MainWindowViewModel and looks up its named controls. UpdateControlPanelUI copies device limits
 * and the stored scan range into those controls. btn_OnClick routes button clicks by button name
 * to start, stop, test or clear actions. DisableUiDuringScan locks and unlocks the menu and
 * frequency inputs around a scan. The two LostFocus handlers check the typed start/stop values,
 * clamp the span, write the result back to Settings, and reset the chart and its autoscale limits.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Common;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using RFCoordinator.Models;
using RFCoordinator.Utilities;
using AppRunStatus = RFCoordinator.Models.AppState;
using RFCoordinator.ViewModels;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView.Avalonia;
using MainWindow = RFCoordinator.MainWindow;
using Chart = RFCoordinator.Models.Chart;

namespace RFCoordinator.Controls
{
    public partial class ControlPanel : UserControl
    {
        /// <summary>
        /// Filled once in the constructor by name lookup. Each stays null if the XAML has no
        /// element with that name, and later code dereferences them with the null-forgiving
        /// operator.
        /// </summary>
        private Button? _btnStart { get; set; }
        private Button? _btnStop { get; set; }
        private NumericUpDown? _numStartFreq { get; set; }
        private NumericUpDown? _numStopFreq { get; set; }
        private Label? _lblSerialNumber { get; set; }
        private Label? _lblRadioModule { get; set; }
        private Label? _lblMinFreq { get; set; }
        private Label? _lblMaxFreq { get; set; }
        private Label? _lblCountUploads { get; set; }

        /// <summary>
        /// Item type holding a display name and optional note text.
        /// </summary>
        public class RadioModule
        {
            public string? Name { get; set; }
            public string? NoteText { get; set; }
        }

        /// <summary>
        /// InitializeComponent must run before the Find calls, because the named elements exist
        /// only after the XAML has loaded.
        /// </summary>
        public ControlPanel()
        {
            // Required for Avalonia
            InitializeComponent();

            // Remember "our" Control Panel
            MainWindowViewModel._ourControlPanel = this;
 
            // Load Avalonia named elements from the XAML
            _btnStart = this.Find<Button>("btnStart");
            _btnStop = this.Find<Button>("btnStop");
            _numStartFreq = this.Find<NumericUpDown>("NumStartFreq");
            _numStopFreq = this.Find<NumericUpDown>("NumStopFreq");
            _lblSerialNumber = this.Find<Label>("lblSerialNumber");
            _lblRadioModule = this.Find<Label>("lblRadioModule");
            _lblMinFreq = this.Find<Label>("lblMinFreq");
            _lblMaxFreq = this.Find<Label>("lblMaxFreq");
            _lblCountUploads = this.Find<Label>("lblCountUploads");

            // Build the ComboBox data list
            List<RadioModule> mods = new List<RadioModule>();
            // The list starts out as two entries, in this order.
            mods.Clear();
            mods.Add(new RadioModule() { Name = "WSUB1G+" });
            mods.Add(new RadioModule() { Name = "6GCombo" });
        }


        // AVALONIA REQUIRED FUNCTION - DO NOT MODIFY -----------------------------------
        //
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
        //
        // AVALONIA REQUIRED FUNCTION - DO NOT MODIFY -----------------------------------


        public void UpdateControlPanelUI()
        {
            // Device Settings

            _lblSerialNumber!.Content = Device.SerialNumber;
            // The device fields are assigned to Content as they are, so each label shows that
            // value's default string form.
            _lblRadioModule!.Content = Device.RadioModule;
            _lblMinFreq!.Content = Device.MinFrequencyMHz;
            _lblMaxFreq!.Content = Device.MaxFrequencyMHz;

            // Scan Range

            _numStartFreq!.Value = (decimal?)Settings.CurrentStartFreqMHz!;
            // The box limits are taken from the device range, so the arrows cannot step past the
            // device's minimum or maximum frequency.
            _numStartFreq.Minimum = (decimal)Device.MinFrequencyMHz;
            _numStartFreq.Maximum = (decimal)Device.MaxFrequencyMHz;

            _numStopFreq!.Value = (decimal?)Settings.CurrentStopFreqMHz!;
            _numStopFreq.Minimum = (decimal)Device.MinFrequencyMHz;
            _numStopFreq.Maximum = (decimal)Device.MaxFrequencyMHz;
        }

        /// <summary>
        /// True locks the UI and false unlocks it. btn_OnClick passes true on Start and false on
        /// Stop. The menu bar is looked up on AppData.m_MainWindow by the name "mnuBar" on every
        /// call.
        /// </summary>
        public void DisableUiDuringScan(bool bDisable)
        {
            var menu = AppData.m_MainWindow!.Find<NativeMenuBar>("mnuBar");

            if (bDisable)
            {
                menu!.Foreground = Brushes.DarkGray;
                // Turning off hit testing stops the menu from taking any pointer input while it is
                // greyed out.
                menu.IsHitTestVisible = false;

                _numStartFreq!.IsEnabled = false;
                _numStartFreq.BorderBrush = Brushes.DarkGray;

                _numStopFreq!.IsEnabled = false;
                _numStopFreq.BorderBrush = Brushes.DarkGray;
            }
            else
            {
                menu!.Foreground = Brushes.DodgerBlue;
                menu.IsHitTestVisible = true;

                _numStartFreq!.IsEnabled = true;
                _numStartFreq.BorderBrush = Brushes.White;

                _numStopFreq!.IsEnabled = true;
                _numStopFreq.BorderBrush = Brushes.White;

            }
        }
        /// <summary>
        /// Shared handler for the panel's buttons, chosen by the sender's Name. It only works when
        /// sender is a Button. If RegistrationStatus is not 1, it returns before the switch and the
        /// event is left unhandled.
        /// </summary>
        public async void btn_OnClick(object? sender, RoutedEventArgs e)
        {
            var mainWindow = MainWindowViewModel._ourMainWindow!.Find<Window>("MainWin1");
            var controlPanelWindow = MainWindowViewModel._ourControlPanel!.Find<UserControl>("CtrlPnl1");
            var lvChart = mainWindow!.Find<CartesianChart>("LvChart1");

            var btnSource = sender as Button;

            var btnWait = this.Find<Button>("btnWaiting");
            var btnReady = this.Find<Button>("btnReady");
            var btnStart = this.Find<Button>("btnStart");
            var btnStop = this.Find<Button>("btnStop");
            var btnExit = this.Find<Button>("btnExit");

            // Only act if app is fully initialized (REGISTRATION_STATUS == 1)
            if (AppData.RegistrationStatus != 1)
                return;

            string? procName = btnSource!.Name;
            switch (procName)
            {
                case "btnExit":
                    Support.CloseAllWindows();
                    break;

                case "btnStart":
                    // Both awaits run before either result is checked. The file check below
                    // happens only when both return true.
                    bool bCanConnect = await Licensor.CanConnectToInternet();
                    bool bCanAccessBucket = await Licensor.CanAccessAmazonS3(AppData.WhichAccount);

                    // If internet is reachable ...
                    if (bCanConnect)
                    {
                        // ... check bucket access ...
                        if (bCanAccessBucket)
                        {
                            // ... and be sure both LIC files exist, or ...
                            var bFileLIC = File.Exists(AppData.Filename_LIC);
                            var bFileINFO = File.Exists(AppData.Filename_INFO);
                            // If either file is missing, an error dialog is shown and the method
                            // returns. The scan does not start and e.Handled stays false. When the
                            // internet or bucket check fails, this check is skipped and the scan
                            // starts anyway.
                            if (bFileLIC == false || bFileINFO == false)
                            {
                                // ... alert user of error, fall thru to exit switch
                                string message = string.Format($"ERROR: Persisted registration files are missing.");
                                var dialog = MessageBoxManager.GetMessageBoxStandard("REGISTRATION ERROR", message, icon: MsBox.Avalonia.Enums.Icon.None);
                                await dialog.ShowWindowAsync();
                                return;
                            }
                        }
                    }

                    // Start SCAN
                    DisableUiDuringScan(true);
                    Support.OnStartScan();
                    // Start and Stop take turns in one spot. The clicked button hides and the
                    // other one appears.
                    btnSource.IsVisible = false;
                    btnStop!.IsVisible = true;
                    // The app state is set to IsRunning only after Support.OnStartScan has been
                    // called.
                    AppData.OurAppState = AppRunStatus.IsRunning;
                    break;

                case "btnStop":

                    // Stop SCAN
                    DisableUiDuringScan(false);
                    Support.OnStopScan();
                    btnSource.IsVisible = false;
                    // Mirrors the Start case: the inputs and menu are unlocked, Stop hides, Start
                    // shows again, and the state becomes IsStopped.
                    btnStart!.IsVisible = true;
                    AppData.OurAppState = AppRunStatus.IsStopped;
                    break;

                case "BtnTestRFE":

                    // Test RFE
                    Support.OnTestRFE();
                    break;

                case "BtnTestScan":

                    // Run Test Scan
                    Support.OnTestDemoScan();
                    break;

                case "BtnTestClear":

                    // Clear Chart
                    OnTestClear();
                    break;

                default:

                    // Not sure who/what clicked this
                    btnSource.Content = "No clue which Button you are!";
                    // e.Handled is set for every case that reaches the end of the switch,
                    // including this one.
                    break;
            }
            // so that parent (Grid) does not get event
            e.Handled = true;
        }

        // -------------------------------------------------------------------------------------------------
        // This function validates that the start and stop boxes on the ControlPanel contain valid values.
        // -------------------------------------------------------------------------------------------------
        // Returns: true  --> Values are valid
        //          false --> Values are bad
        // -------------------------------------------------------------------------------------------------
        private bool ValidateStartStopFrequencies()
        {
            // Returns false while the app is exiting, so the callers take the invalid-input path.
            if (AppData.IsAppExiting)
            {
                return false;
            }

            // Validate start & stop values
            double dStart_MHz = (double)_numStartFreq!.Value;
            double dStop_MHz = (double)_numStopFreq!.Value;

            // Each box is checked on its own against the inclusive device range. Whether start is
            // below stop, and whether the span fits, are left to the LostFocus handlers.
            if (dStart_MHz > Device.MaxFrequencyMHz)
            {
                return false;
            }
            else if (dStart_MHz < Device.MinFrequencyMHz)
            {
                return false;
            }
            else if (dStop_MHz > Device.MaxFrequencyMHz)
            {
                return false;
            }
            else if (dStop_MHz < Device.MinFrequencyMHz)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called when validation fails. It first puts both boxes back to the last values stored in
        /// Settings, so the rejected input is thrown away, then shows the allowed range and span
        /// limits as two paragraphs.
        /// </summary>
        private void ErrorMessage_InvalidSettings()
        {
            _numStartFreq!.Value = (decimal?)Settings.CurrentStartFreqMHz!;
            _numStopFreq!.Value = (decimal?)Settings.CurrentStopFreqMHz!;

            string m1 = string.Format
                ($"The supported frequency range is: {Device.MinFrequencyMHz} MHz through {Device.MaxFrequencyMHz} MHz.");

            string m2 = string.Format
                ($"Also, due to intermodulation analysis, the minimum and maximum spans are limited to {Device.MinSpanMHz} MHz and {Device.MaxSpanMHz} MHz, respectively.");

            string nl = Environment.NewLine;
            string message = string.Format($"{m1}{nl}{nl}{m2}");

            Support.MyMessageBox("INVALID Start/Stop Inputs", message, 500, 800);
        }

        /// <summary>
        /// The start value is the anchor, and stop is moved to fix the span. For example, with a
        /// minimum span of 2 MHz, start 100 and stop 101 give a span of 1, so stop becomes 102.
        /// Start 300 with stop 200 gives a negative span, which also goes to the minimum-span
        /// branch.
        /// </summary>
        private void StartFreq_OnLostFocus(object? sender, RoutedEventArgs e)
        {
            if (AppData.IsAppExiting)
            {
                return;
            }

            // Validate start & stop values
            if (ValidateStartStopFrequencies() == false)
            {
                ErrorMessage_InvalidSettings();
                return;
            }

            double dStartMHz = (double)_numStartFreq!.Value;
            double dStopMHz = (double)_numStopFreq!.Value;
            double dSpanMHz = dStopMHz - dStartMHz;

            // Span is too small?
            if (dSpanMHz < Device.MinSpanMHz)
            {
                // Recalculate so that Start & Stop are equal to supported minimum span
                if((dStartMHz + Device.MinSpanMHz) < Device.MaxFrequencyMHz)
                {
                    Settings.CurrentStartFreqMHz = (double)_numStartFreq.Value;
                    Settings.CurrentStopFreqMHz = ((double)_numStartFreq.Value + Device.MinSpanMHz);
                }
            }
            // Span is too big?
            else if (dSpanMHz > Device.MaxSpanMHz)
            {
                // Recalculate so that Start & Stop are equal to supported maximum span
                Settings.CurrentStartFreqMHz = (double)_numStartFreq.Value;
                // With a maximum span of 40 MHz, start 100 and stop 200 become start 100 and stop
                // 140.
                Settings.CurrentStopFreqMHz = ((double)_numStartFreq.Value + Device.MaxSpanMHz);
            }
            // Span is good (just right)
            else
            {
                Settings.CurrentStartFreqMHz = (double)_numStartFreq.Value;
                Settings.CurrentStopFreqMHz = (double)_numStopFreq.Value;
            }

            // The boxes are written back from Settings in every branch, so they always show the
            // stored range.
            _numStartFreq.Value = (decimal?)Settings.CurrentStartFreqMHz!;
            _numStopFreq.Value = (decimal?)Settings.CurrentStopFreqMHz!;
            // Any trace data from the old range is dropped and the autoscale limits go back to
            // their defaults, so the next scan starts fresh.
            Chart.TraceFrequenciesMHz.Clear();
            Chart.TraceAmplitudesDBM.Clear();

            Charts.ShowEmptyChart(MainWindow.OurSpectrumChart, true);

            Subscan.Autoscale_MinY = Subscan.Defaultscale_MinY;
            Subscan.Autoscale_MaxY = Subscan.Defaultscale_MaxY;
        }

        /// <summary>
        /// Mirror of StartFreq_OnLostFocus with the stop value as the anchor: start is moved to fix
        /// the span.
        /// </summary>
        private void StopFreq_OnLostFocus(object? sender, RoutedEventArgs e)
        {
            if (AppData.IsAppExiting)
            {
                return;
            }

            // Validate start & stop values
            if (ValidateStartStopFrequencies() == false)
            {
                ErrorMessage_InvalidSettings();
                return;
            }

            double dStartMHz = (double)_numStartFreq!.Value;
            double dStopMHz = (double)_numStopFreq!.Value;
            double dSpanMHz = dStopMHz - dStartMHz;

            // Span is too small?
            if (dSpanMHz < Device.MinSpanMHz)
            {
                // Recalculate so that Start & Stop are equal to supported minimum span
                if((dStopMHz - Device.MinSpanMHz) > Device.MinFrequencyMHz)
                {
                    Settings.CurrentStartFreqMHz = ((double)_numStopFreq.Value - Device.MinSpanMHz);
                    Settings.CurrentStopFreqMHz = (double)_numStopFreq.Value;
                }
            }
            // Span is too big?
            else if (dSpanMHz > Device.MaxSpanMHz)
            {
                // Recalculate so that Start & Stop are equal to supported maximum span
                Settings.CurrentStartFreqMHz = ((double)_numStopFreq.Value - Device.MaxSpanMHz);
                Settings.CurrentStopFreqMHz = (double)_numStopFreq.Value;
            }
            // Span is good (just right)
            else
            {
                Settings.CurrentStartFreqMHz = (double)_numStartFreq.Value;
                Settings.CurrentStopFreqMHz = (double)_numStopFreq.Value;
            }

            _numStartFreq.Value = (decimal?)Settings.CurrentStartFreqMHz!;
            _numStopFreq.Value = (decimal?)Settings.CurrentStopFreqMHz!;
            Chart.TraceFrequenciesMHz.Clear();
            Chart.TraceAmplitudesDBM.Clear();

            Charts.ShowEmptyChart(MainWindow.OurSpectrumChart, true);

            Subscan.Autoscale_MinY = Subscan.Defaultscale_MinY;
            Subscan.Autoscale_MaxY = Subscan.Defaultscale_MaxY;
        }

        private void Radio_OnLostFocus(object? sender, RoutedEventArgs e)
        {
            if(AppData.IsAppExiting)
            {
                return;
            }
        }

        /// <summary>
        /// Used by the BtnTestClear case. It clears the traces like the LostFocus handlers do, but
        /// also sets IsPermittedToScan to false and passes false, not true, to ShowEmptyChart. It
        /// does not reset the autoscale limits.
        /// </summary>
        public void OnTestClear()
        {
            Chart.TraceFrequenciesMHz.Clear();
            Chart.TraceAmplitudesDBM.Clear();
            AppData.IsPermittedToScan = false;

            Charts.ShowEmptyChart(MainWindow.OurSpectrumChart, false);
        }
    }
}
