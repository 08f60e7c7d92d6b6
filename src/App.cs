/*
 * Starts the desktop application: it builds the shared view-models and main window and stores them
 * in static fields on Models.AppData and MainWindowViewModel. It then runs a startup sequence that
 * loads the RF Explorer module, checks the sweep size, handles registration, fetches remote
 * settings and picks a working FTP host. Each failure path shows a message, closes windows or
 * exits, and returns before base.OnFrameworkInitializationCompleted runs. Later steps read
 * filenames, folders and hostnames that earlier steps wrote into static fields, so the order of
 * steps matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using MsBox.Avalonia.Enums;
using RFCoordinator.ViewModels;

namespace RFCoordinator
{
    /// <summary>
    /// Application object whose two overrides load the XAML and run the whole startup sequence.
    /// </summary>
    public class App : Application
    {
        public override void Initialize()
        {
            // Loads the XAML that pairs with this class, so application resources and styles exist
            // before any window is created.
            AvaloniaXamlLoader.Load(this);
        }
        /// <summary>
        /// Declared async void because the framework calls it without awaiting, so any exception is
        /// caught by the try blocks inside rather than by the caller.
        /// </summary>
        public override async void OnFrameworkInitializationCompleted()
        {
            switch (base.ApplicationLifetime)
            {
                // Only the classic desktop lifetime runs the startup sequence, and any other
                // lifetime goes straight to the base call at the end.
                case IClassicDesktopStyleApplicationLifetime myDesktop:
                    try
                    {
                        #region INITIALIZE VIEW-MODELS
                        Models.AppData.VersionNumber = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version.ToString();
                        // These view-models are stored in static AppData fields so that other
                        // windows can reach the same instances.
                        Models.AppData.m_AboutViewModel = new AboutViewModel();
                        Models.AppData.m_ConnectViewModel = new ConnectViewModel();
                        Models.AppData.m_LicenseViewModel = new LicenseViewModel();
                        Models.AppData.m_SerialViewModel = new SerialViewModel();
                        Models.AppData.m_VersionViewModel = new VersionViewModel();
                        Models.AppData.m_Desktop = myDesktop;
                        // Kept in a local so the splash window created later shares this instance
                        // and its cancellation token.
                        ViewModels.SplashScreenViewModel vmSplashScreen = new();
                        #endregion
                        myDesktop.MainWindow = new MainWindow();
                        // Sets the DataContext of the Application itself, not the window's.
                        DataContext = new ViewModels.MainWindowViewModel();
                        // Static references to the main window let other code reach it without a
                        // handle being passed around.
                        ViewModels.MainWindowViewModel._ourMainWindow = (MainWindow)myDesktop.MainWindow;
                        Models.AppData.m_MainWindow = (MainWindow)myDesktop.MainWindow;
                        myDesktop.MainWindow.Show();
                        // Stored before module loading, which runs next.
                        Models.AppData.OurOperatingSystemType = GetOperatingSystemType();
                        // A false result runs the connection test and returns early, so the splash
                        // and registration steps are skipped.
                        if (await Utilities.Support.OnLoadRfeModule() == false)
                        {
                            await Utilities.Support.OnTestConnect();
                            return;
                        } // else: will display SplashScreen with connection messages
                        #region CREATE AND ASSIGN SERIAL NUMBER AND DATE-TIME PROPERTIES
                        // Fills the license folder and the LIC, INFO and DEBUG file paths through
                        // ref parameters, and the checks below use those paths.
                        string strFolderComposite = Avalonia.Common.PersistedLicenseKey.ComposePersistedLicenseKeyFolderAndFiles(Models.AppData.WhichApp, ref Models.AppData.LicenseKeyFolder, ref Models.AppData.Filename_LIC, ref Models.AppData.Filename_INFO, ref Models.AppData.Filename_DEBUG);
                        System.IO.File.Exists(Models.AppData.Filename_LIC);
                        System.IO.File.Exists(Models.AppData.Filename_INFO);
                        bool checkDebug = System.IO.File.Exists(Models.AppData.Filename_DEBUG);
                        // With a debugger attached, the process keeps running only when the DEBUG
                        // file exists; otherwise it exits with code -1.
                        if (System.Diagnostics.Debugger.IsAttached && checkDebug == false)
                        {
                            System.Environment.Exit(-1);
                            return;
                        }
                        #endregion
                        // Splash messages step through fixed delays of 1 s, 2 s, 2 s and 2 s,
                        // about 7 s in all.
                        Views.SplashScreen window = new Views.SplashScreen() { DataContext = vmSplashScreen };
                        window.Show();
                        vmSplashScreen.SplashMessage = "Searching for an RF Explorer device...";
                        await Task.Delay(1000);
                        vmSplashScreen.SplashMessage = $"Found {Models.Device.RadioModule} -- connecting to device...";
                        await Task.Delay(2000);
                        vmSplashScreen.SplashMessage = "Validating registration...";
                        await Task.Delay(2000);
                        vmSplashScreen.SplashMessage = "Checking remote connection...";
                        // Only this last delay takes the splash token; cancelling it throws, and
                        // the outer catch reports that and returns.
                        await Task.Delay(2000, vmSplashScreen.CancellationToken);
                        ((Controls.ControlPanel)ViewModels.MainWindowViewModel._ourControlPanel).UpdateControlPanelUI();
                        // The device must report exactly MAX_SUBSCAN_SIZE sweep points; any other
                        // count shows an error and closes all windows.
                        if (Models.Device.SweepPoints != Models.Subscan.MAX_SUBSCAN_SIZE)
                        {
                            await Utilities.Support.ErrorMessage_RFExplorer_InvalidSweepSteps((int)Models.Device.SweepPoints);
                            Utilities.Support.CloseAllWindows();
                            return;
                        }
                        try
                        {
                            var btnStart = ViewModels.MainWindowViewModel._ourControlPanel.Find<Button>("btnStart");
                            var btnStop = ViewModels.MainWindowViewModel._ourControlPanel.Find<Button>("btnStop");
                            // The registration result is disposed when this block ends, after the
                            // remote data file has been handled.
                            using (var rc3 = await Utilities.MyLicensing.HandleRegistration(window))
                            {
                                if (rc3.Result == true)
                                {
                                    #region COMPOSE REMOTE FILENAMES -- DATA AND SETTINGS
                                    // Runs only after registration succeeds, because it builds the
                                    // DATA, SETTINGS and STATS paths from the license folder.
                                    Avalonia.Common.PersistedLicenseKey.ComposeScanDataFolderAndFiles(Models.AppData.WhichApp, ref Models.AppData.LicenseKeyFolder, ref Models.AppData.Filename_DATA, ref Models.AppData.Filename_SETTINGS, ref Avalonia.Common.AmazonStats.Filename_STATS);
                                    #endregion
                                    // Downloads the settings file to its local path first, so
                                    // ReadSettings on the next line reads the fresh copy.
                                    await Avalonia.Common.RemoteS3.DownloadSettings(Models.AppData.WhichAccount, Models.AppData.LicenseKeyFolder, Models.AppData.Filename_SETTINGS);
                                    await Utilities.ScanData.ReadSettings(Models.AppData.Filename_SETTINGS);
                                    int iNHostnames = 10;
                                    bool bHostnameValid = false;
                                    // Tries the first ten Hostnames entries in order and keeps the
                                    // first valid one. For example, if entries 0 and 1 fail and
                                    // entry 2 passes, entry 2 becomes MY_FTP_HOSTNAME and the loop
                                    // stops.
                                    for (int i = 0; i < iNHostnames; i++)
                                    {
                                        string strHostname = Models.AppData.Hostnames[i];
                                        bHostnameValid = await Avalonia.Common.MyFTP.IsValidHostname(strHostname);
                                        if (bHostnameValid == true)
                                        {
                                            Avalonia.Common.MyFTP.MY_FTP_HOSTNAME = strHostname;
                                            break;
                                        }
                                    }
                                    // Closes the splash before any result box so the message is
                                    // not hidden behind it.
                                    window.Close();
                                    //====================================================
                                    if (bHostnameValid != true)
                                    {
                                        await Utilities.MyMessageBox.ShowSimple("FAIL", "Connection failed -- invalid Hostname.                                          ", 500, 800);
                                        Utilities.Support.CloseAllWindows();
                                        return;
                                    }
                                    //====================================================
                                    await Utilities.MyMessageBox.ShowSimple("SUCCESS", "Registration succeeded...                                          ", 500, 800);
                                    // Set only after a valid hostname was found and the success
                                    // box was shown.
                                    Models.AppData.DidLicensingSucceed = true;
                                }
                                else if (rc3.Result == false)
                                {
                                    window.Close();
                                    await Utilities.MyMessageBox.ShowSimple("FAIL", "Registration failed...                                          ", 500, 800);
                                    Utilities.Support.CloseAllWindows();
                                    return;
                                }
                                // Removes any local data file left from an earlier run before the
                                // serial check.
                                if (System.IO.File.Exists(Models.AppData.Filename_DATA)) { System.IO.File.Delete(Models.AppData.Filename_DATA); }
                                // A serial number shorter than six characters counts as malformed,
                                // so startup stops with a licensing error box.
                                if (Avalonia.Common.Licensor.AssociatedSerialNumber.Length < 6)
                                {
                                    // ERROR in License file: wrongly formatted SERIAL
                                    string strInfo = $"ERROR: File:{Avalonia.Common.S3Utils.__FILE__()}, Line{Avalonia.Common.S3Utils.__LINE__()}, Message: {"Poorly formatted or invalid serial number."}";
                                    var box = MsBox.Avalonia.MessageBoxManager
                                        .GetMessageBoxStandard("LICENSING ERROR", strInfo, MsBox.Avalonia.Enums.ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.None, windowStartupLocation: WindowStartupLocation.CenterScreen);
                                    await box.ShowWindowAsync();
                                    Utilities.Support.CloseAllWindows();
                                    return;
                                }
                                #region DELETE THIS USER DATA FILE (ITS BEING RE-CREATED)
                                // Object name takes the form {license key}.{serial}.DATA.csv, so
                                // each license and serial pair maps to one remote data file.
                                string strObjectName = $"{Avalonia.Common.Licensor.AssociatedLicenseKey}.{Avalonia.Common.Licensor.AssociatedSerialNumber}.DATA.csv";
                                // Checks for the file first, so the delete runs only when a remote
                                // copy exists.
                                if (await Avalonia.Common.MyFTP.DoesFileExist(strObjectName))
                                {
                                    await Avalonia.Common.MyFTP.DeleteFile(strObjectName);
                                }
                                #endregion
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures in registration, settings or FTP steps are reported and
                            // close all windows.
                            Utilities.Support.MyException(Utilities.Support.__FILE__(), Utilities.Support.__LINE__(), ex.Message);
                            Utilities.Support.CloseAllWindows();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures before registration, such as module loading or a cancelled
                        // splash delay, are reported here, but no windows are closed.
                        Utilities.Support.MyException(Utilities.Support.__FILE__(), Utilities.Support.__LINE__(), ex.Message);
                        return;
                    }
                    // Reached only after the full sequence completes, which lets the base
                    // initialization run.
                    break;
            }
            base.OnFrameworkInitializationCompleted();
        }
        /// <summary>
        /// Reads the OS from System.OperatingSystem, as USBSerialDriver does; that answer is never
        /// null.
        /// </summary>
        private static OperatingSystemType GetOperatingSystemType()
        {
            // Reads .Value from the USBSerialDriver result and returns it as the application's
            // operating-system type.
            var os = Utilities.USBSerialDriver.GetOperatingSystemType().Value;
            return os;
        }
    }
}
