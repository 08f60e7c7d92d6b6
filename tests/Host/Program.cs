// Test host: starts the program's own App, main window and control panel on Avalonia's headless
// platform, behind the licence as the tests are, and clicks one control-panel button (args[0]),
// for the jobs whose code ends the process (Test RFE, Exit). Its exit code is the program's own;
// 3 means the program did not end itself.
using System;
using System.Threading;
using Avalonia;
using Avalonia.Common;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using RFCoordinator;
using RFCoordinator.Models;
using RFCoordinator.Utilities;
using RFCoordinator.ViewModels;

AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false }).SetupWithoutStarting();
Dispatcher.UIThread.Post(async () =>
{
    AppData.OurOperatingSystemType = Avalonia.Platform.OperatingSystemType.WinNT;
    await Support.OnLoadRfeModule();
    PersistedLicenseKey.ComposePersistedLicenseKeyFolderAndFiles(AppData.WhichApp, ref AppData.LicenseKeyFolder, ref AppData.Filename_LIC, ref AppData.Filename_INFO, ref AppData.Filename_DEBUG);
    PersistedLicenseKey.ComposeScanDataFolderAndFiles(AppData.WhichApp, ref AppData.LicenseKeyFolder, ref AppData.Filename_DATA, ref AppData.Filename_SETTINGS, ref AmazonStats.Filename_STATS);
    AppData.RegistrationStatus = 1;
    AppData.DidLicensingSucceed = args.Length > 1 && args[1] == "registered";
    Licensor.AssociatedSerialNumber = Device.SerialNumber;
    MyFTP.MY_FTP_HOSTNAME = "localhost";
    var window = new MainWindow();
    AppData.m_MainWindow = window;
    MainWindowViewModel._ourMainWindow = window;
    window.Show();
    MainWindowViewModel._ourControlPanel.FindControl<Button>(args[0]).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
});
Dispatcher.UIThread.MainLoop(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);
return 3;
