using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using System;
using System.ComponentModel;

namespace RFCoordinator
{
    public partial class MainWindow : Window
    {
        public static CartesianChart OurSpectrumChart { get; set; }

        public MainWindow()
        {
            InitializeComponent();

            // This must come after InitializeComponent, because the XAML that creates LvChart1 is
            // loaded there. The static property gives other code access to the chart.
            OurSpectrumChart = this.Find<CartesianChart>("LvChart1");

            Utilities.Charts.ShowEmptyChart(OurSpectrumChart, true);

            this.Closing += MainWindow_Closing;
        }

        private async void MainWindow_Closing(object? sender, CancelEventArgs e)
        {
            // Cancel before any await: this handler is async void, so the window would otherwise
            // finish closing at the first await, before the deletes and upload removal run.
            e.Cancel = true; //Cancel the closing to do our work async below

            try
            {
                //We do not want to inherit previously saved data, so we DELETE the files our app uses
                //First the settings file that might have been previously saved
                if (System.IO.File.Exists(Models.AppData.Filename_SETTINGS))
                    System.IO.File.Delete(Models.AppData.Filename_SETTINGS);

                //If we are a registered user, then remove our local and uploaded results
                if (Models.AppData.DidLicensingSucceed)
                {
                    //Remove the locally saved generated data
                    if (System.IO.File.Exists(Models.AppData.Filename_DATA))
                        System.IO.File.Delete(Models.AppData.Filename_DATA);

                    //Then remove the uploaded data, if it exists
                    string strObjectName = $"{Avalonia.Common.Licensor.AssociatedLicenseKey}.{Avalonia.Common.Licensor.AssociatedSerialNumber}.DATA.csv";
                    // The delete is only attempted when the object name is found on the server.
                    if (await Avalonia.Common.MyFTP.DoesFileExist(strObjectName))   //See if we have this filename already on the server
                        await Avalonia.Common.MyFTP.DeleteFile(strObjectName);
                }

                //Reset back to previously nominal frequency range
                if (Utilities.Support.OurRfExplorer != null)
                {
                    // Settings hold MHz and SetStartStop takes Hz, e.g. 470.5 MHz becomes
                    // 470500000. The cast drops any fractional Hz.
                    ulong uiFreqMin = (ulong)(Models.Settings.CurrentStartFreqMHz * 1000000);
                    ulong uiFreqMax = (ulong)(Models.Settings.CurrentStopFreqMHz * 1000000);

                    Utilities.Support.OurRfExplorer.SetStartStop(uiFreqMin, uiFreqMax);

                    Avalonia.Common.AmazonStats.WriteResults();

                    //Remove our Window closing handler before closing down the app forcefully
                    ((MainWindow)sender).Closing -= MainWindow_Closing;
                    // The handler was removed just before this, so closing this window here does
                    // not run the handler again and cancel the close a second time.
                    Utilities.Support.CloseAllWindows();
                }
                else
                {
                    Avalonia.Common.AmazonStats.WriteResults();

                    //Remove our Window closing handler before closing down the app forcefully
                    ((MainWindow)sender).Closing -= MainWindow_Closing;
                    Utilities.Support.CloseAllWindows();
                }

                //Terminate the app
                Environment.Exit(0);
            }
            catch (Exception Err)
            {
                // Every failure still ends the process, with exit code -1, because the close was
                // cancelled and nothing else would shut the app down.
                Utilities.Support.MyException(Utilities.Support.__FILE__(), Utilities.Support.__LINE__(), Err.Message);
                Utilities.Support.CloseAllWindows();
                Environment.Exit(-1);
            }
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);

            Closing += Window_Closing;
        }

        /// <summary>
        /// Subscribed in InitializeComponent, before MainWindow_Closing is added in the
        /// constructor, so this runs first and IsAppExiting is already true while the async
        /// shutdown work is in progress.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //Immediately set this so any intermediate Observable subscription can check to see if app is actually exiting first
            Models.AppData.IsAppExiting = true;
        }

        public async void btn_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button btn = sender as Button;
            }
            else if (sender is MenuItem)
            {
                MenuItem btn = sender as MenuItem;
                if (btn.Name == "mnuOnlineDocumentation")
                {
                }
            }
        }

        public sealed class Foo : IDisposable
        {
            public bool Result;

            public Foo()
            {
                Result = false;
            }

            public void Dispose()
            {
            }
        }
    }
}
