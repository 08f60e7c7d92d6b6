using System;
using System.Diagnostics;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Input.Raw;
using Avalonia.Interactivity;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using ReactiveUI;

using MsBox.Avalonia.Enums;

using RFCoordinator.Utilities;

using RFCoordinator.Models;
using RFCoordinator.ViewModels;

using static RFCoordinator.Models.AppData;
using System.Runtime.InteropServices;

using static RFCoordinator.Utilities.Support;
using static System.Net.WebRequestMethods;

namespace RFCoordinator.Views
{
	public partial class ConnectWindow : Window
	{
		/// <summary>
		/// Runs the same driver and device checks as the About box, once, at construction.
		/// </summary>
		public ConnectWindow()
		{
			// The XAML must be loaded before FindControl, or the lookups find nothing.
			InitializeComponent();

			// Display our release version number and driver information.

			var txtDriverInstalled = this.FindControl<TextBlock>("txtDriverInstalled");
			var txtDriverLoaded = this.FindControl<TextBlock>("txtDriverLoaded");
			var txtDeviceSerial = this.FindControl<TextBlock>("txtDeviceSerial");

			// Check for installed USB-Serial Driver.

			string InstalledDriver = "";
			bool foundInstalledDriver = USBSerialDriver.CheckInstalledSerialDrivers(ref InstalledDriver);

			string LoadedDriver = "";
			bool foundLoadedDriver = USBSerialDriver.CheckLoadedSerialDrivers(ref LoadedDriver);


			if (foundInstalledDriver == true)
			{
				txtDriverInstalled.Text = String.Format($"Installed USB-Serial Driver: {InstalledDriver}");
			}
			else
			{
				txtDriverInstalled.Text = String.Format($"Installed USB-Serial Driver: NONE");
			}


			if (foundLoadedDriver == true)
			{
				txtDriverLoaded.Text = String.Format($"Loaded USB-Serial Driver: {LoadedDriver}");
			}
			else
			{
				txtDriverLoaded.Text = String.Format($"Loaded USB-Serial Driver: NONE");
			}


			// Check that communications is established to RF Explorer hardware.

			if ((Support.OurRfExplorer is not null) && (Support.OurRfExplorer.SerialNumber is not null))
			{
				txtDeviceSerial.Text = String.Format($"Device S/N: {Support.OurRfExplorer.SerialNumber}");
			}
			else
			{
				txtDeviceSerial.Text = String.Format($"Device S/N: UNKNOWN");
			}

		} // End ConnectWindow()


		private void InitializeComponent()
		{
			AvaloniaXamlLoader.Load(this);
		} // End InitializeComponent()


		/// <summary>
		/// On an OS that none of the three checks match, nothing is opened and no error is raised.
		/// </summary>
		public static void OpenBrowser(string url)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// UseShellExecute hands the URL to the shell's default browser; without it the URL
				// would be started as if it were a program.
				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				// xdg-open passes the URL to the desktop's default handler.
				Process.Start("xdg-open", url);
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				Process.Start("open", url);
			}
		}


		public async void btn_OnClick(object sender, RoutedEventArgs e)
		{


			// Case labels must match the XAML names: "BtnCancel" starts with a capital, unlike
			// "btnSilabsLink".
			String? clickedButtonName = (sender as Button)!.Name;

			switch (clickedButtonName)
			{
				case "btnSilabsLink":
					{
						// Open Silabs download website.
						OpenBrowser("https://www.silabs.com/developers/usb-to-uart-bridge-vcp-drivers?tab=downloads");

						// Both buttons reset AppData.ConnectStatus to 0, but the link leaves this
						// window open.
						AppData.ConnectStatus = 0;

						break;
					}

				case "BtnCancel":
					{
						AppData.ConnectStatus = 0;

						this.Close();

						/*
						 * Close all application windows.  This is done to ensure that no dangling
						 * windows are left open after app window is closed.  For example, Help
						 * dialog may have been opened but never closed.
						 */
						Support.CloseAllWindows();

						break;
					}

			} // End switch()

		} // End btn_OnClick()

	} // End class ConnectWindow

} // End namespace RFCoordinator.Views
