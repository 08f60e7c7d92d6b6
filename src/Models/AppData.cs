/*
 * Holds application-wide state as static members, so any code can reach the desktop lifetime, the
 * main view model, each window with its view model, and the shared flags, file names and status
 * codes without passing references. The window and view-model properties have no initializer and
 * stay null until assigned.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using RFCoordinator.ViewModels;
using RFCoordinator.Views;

namespace RFCoordinator.Models
{
    public class AppData
    {
        public static IClassicDesktopStyleApplicationLifetime m_Desktop { get; set; }
        public static MainWindowViewModel OurDataContext { get; set; }
        /// <summary>
        /// Nullable, so it reads null until assigned.
        /// </summary>
        public static OperatingSystemType? OurOperatingSystemType { get; set; }

        public static MainWindow m_MainWindow { get; set; }

        public static AboutBox m_AboutBox { get; set; }
        public static AboutViewModel m_AboutViewModel { get; set; }

        public static LicenseWindow m_LicenseWindow { get; set; }
        public static LicenseViewModel m_LicenseViewModel { get; set; }

        public static ConnectWindow m_ConnectWindow { get; set; }
        public static ConnectViewModel m_ConnectViewModel { get; set; }

        public static SerialWindow m_SerialWindow { get; set; }
        public static SerialViewModel m_SerialViewModel { get; set; }
        
        public static VersionWindow m_VersionWindow { get; set; }
        public static VersionViewModel m_VersionViewModel { get; set; }

        public static bool IsAppExiting = false;
        public static bool IsPermittedToScan = false;
        public static string VersionNumber = "00000";
        public static String WhichApp = "RemoteRFExplorer";
        public static string AmazonRegistrationFolder = "remote-keys-v3";
        public static Avalonia.Common.Licensor.WhichAWSAccount WhichAccount = Avalonia.Common.Licensor.WhichAWSAccount.FastfetchPro_IoT_102;
        /// <summary>
        /// This folder and the four Filename_ fields below start empty and hold no path until
        /// assigned.
        /// </summary>
        public static string LicenseKeyFolder = "";

        public static string Filename_LIC = "";
        public static string Filename_INFO = "";
        public static string Filename_DEBUG = "";
        public static string Filename_DATA = "";

        /// <summary>
        /// Unlike the Filename_ fields above, this name has a fixed default.
        /// </summary>
        public static string Filename_SETTINGS = "__REMOTE.SETTINGS.txt";

        public static bool DidLicensingSucceed = false;

        public static int MaxCountPerDay_Uploads = 100;

        /// <summary>
        /// Ten slots, each null until assigned; an index of 10 or more throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string[] Hostnames = new string[10];

        public static AppState OurAppState = AppState.IsStopped;

        /// <summary>
        /// All four statuses start at -1 until assigned.
        /// </summary>
        public static int RegistrationStatus = -1;
        public static int ConnectStatus = -1;
        public static int SerialStatus = -1;
        public static int VersionStatus = -1;

    }
}
