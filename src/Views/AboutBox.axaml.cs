/*
 * Builds the About window: the constructor loads the XAML layout, then fills its labels with the
 * app version, the installed and loaded USB-serial driver names, and the connected RF Explorer's
 * serial number, falling back to "NONE" or "UNKNOWN". One click handler serves two buttons and
 * tells them apart by control Name. One button closes the window; the other opens the license text
 * file in a platform text editor and then closes it.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using Avalonia.Media;
using Avalonia.Platform;

using System;

using RFCoordinator.Utilities;

using RFCoordinator.Models;
using System.Diagnostics;

namespace RFCoordinator.Views
{
	public partial class AboutBox : Window
	{
		public AboutBox()
		{
			// The layout must be loaded first, because the named controls found below exist only
			// after the XAML has been loaded.
			InitializeComponent();

			// Display our release version number and driver information.

			var lblVersion = this.Find<Label>("lblVersion")!;
			lblVersion.Content = $"Version: {AppData.VersionNumber}";

			var txtDriverInstalled = this.FindControl<TextBlock>("txtDriverInstalled");
			var txtDriverLoaded = this.FindControl<TextBlock>("txtDriverLoaded");
			var txtDeviceSerial = this.FindControl<TextBlock>("txtDeviceSerial");

			// Check for installed USB-Serial Driver.

			string InstalledDriver = "";
			// The bool result alone decides which text is shown below; the driver name in the ref
			// string is shown only when that result is true.
			bool foundInstalledDriver = USBSerialDriver.CheckInstalledSerialDrivers(ref InstalledDriver);

			string LoadedDriver = "";
			bool foundLoadedDriver = USBSerialDriver.CheckLoadedSerialDrivers(ref LoadedDriver);


			if (foundInstalledDriver == true)
			{
				txtDriverInstalled.Text = String.Format($"Installed USB-Serial Driver:  {InstalledDriver}");
			}
			else
			{
				txtDriverInstalled.Text = String.Format($"Installed USB-Serial Driver:  NONE");
			}


			if (foundLoadedDriver == true)
			{
				txtDriverLoaded.Text = String.Format($"Loaded USB-Serial Driver:  {LoadedDriver}");
			}
			else
			{
				txtDriverLoaded.Text = String.Format($"Loaded USB-Serial Driver:  NONE");
			}


			// Check that communications is established to RF Explorer hardware.

			if ((Support.OurRfExplorer is not null) && (Support.OurRfExplorer.SerialNumber is not null))
			{
				txtDeviceSerial.Text = String.Format($"Device S/N:  {Support.OurRfExplorer.SerialNumber}");
			}
			else
			{
				txtDeviceSerial.Text = String.Format($"Device S/N:  UNKNOWN");
			}

		} // End AboutBox()



		private void InitializeComponent()
		{
			AvaloniaXamlLoader.Load(this);
		} // End InitializeComponent()


		public void btn_OnClick(object sender, RoutedEventArgs e)
		{
			var btnClose = this.Find<Button>("btnClose")!;

			// Dispatch is by the sender's Name, so the case strings must match the Name attributes
			// in the XAML; a button with any other name falls through and does nothing.
			var clickedButtonName = (sender as Button)!.Name;

			switch (clickedButtonName)
			{
				case "btnClose":
					{
						this.Close();
						break;
					}

				case "btnEULA":
					{
						OperatingSystemType? OSType = AppData.OurOperatingSystemType;

						// Open our License text file.
						if (OperatingSystemType.OSX == OSType)
						{
							/*
							 * Uses custom Process() settings to suppress default output of the "open" command on MacOS.
							 *
							 * Ref: https://learn.microsoft.com/en-us/dotnet/api/system.diagnostics.processstartinfo?view=net-7.0
							 */
							Process? process;

							// The relative file name resolves against the current working
							// directory, because no working directory is set here.
							process = Process.Start(new ProcessStartInfo()
							{
								FileName = "open",
								Arguments = "-a TextEdit RFCoordinator-License.txt",
								RedirectStandardOutput = true,
								UseShellExecute = false,
								CreateNoWindow = true,
								WindowStyle = ProcessWindowStyle.Hidden
							});

							// Waits for the open command to return before the window is closed
							// below.
							process?.WaitForExit();
						}
						else if (OperatingSystemType.WinNT == OSType)
						{
							// Simplest method here.
							Process.Start("notepad.exe", "RFCoordinator-License.txt");
						}

						// The window closes after the license request on every OS, including ones
						// where neither branch starts an editor.
						this.Close();
						break;
					}

			} // End switch()

		} // End btn_OnClick()

	} // End class AboutBox

} // End namespace RFCoordinator.Views
