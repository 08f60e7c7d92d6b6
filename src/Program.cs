using System;

using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;

using RFCoordinator.Models;



namespace RFCoordinator
{
	/// <summary>
	/// Entry point for the desktop app; the only work before Avalonia starts is building the
	/// configuration below.
	/// </summary>
	internal class Program
	{
		// Initialization code. Don't use any Avalonia, third-party APIs or any
		// SynchronizationContext-reliant code before AppMain is called: things aren't initialized
		// yet and stuff might break.
		[STAThread]
		public static void Main(string[] args)
		{
			BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
		}

		// Avalonia configuration, don't remove; also used by visual designer.
		public static AppBuilder BuildAvaloniaApp()
		{
			bool IsSupportedOS = false;
			try
			{
				// Reading the OS type may throw; in that case the exception goes on to the caller.
				OperatingSystemType? OSType = AppData.OurOperatingSystemType;
				switch (OSType)
				{
					case OperatingSystemType.WinNT:
						{
							IsSupportedOS = true;
							break;
						}

					// macOS is recognised but leaves IsSupportedOS false, like any OS not listed.
					case OperatingSystemType.OSX:
						{
							break;
						}
				}
			}
			catch
			{
				// OS not recognized.
				throw;
			}


#pragma warning disable IL2026
			// Force loading SkiaSharp.
			GC.KeepAlive(typeof(LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart).Assembly);
#pragma warning restore IL2026

			// UsePlatformDetect picks the windowing backend at run time; LogToTrace routes
			// Avalonia's log to System.Diagnostics.Trace.
			return AppBuilder.Configure<App>()
			   .UsePlatformDetect()
			   .LogToTrace();
		}

	}
}
