/*
 * Shows the running version and, on request, the newest one read from a remote XML file. One click
 * handler serves every button by switching on the sender's Name, so the names in the XAML must
 * match the case labels. Checking runs the download and parsing on a thread-pool thread, then
 * updates the text, button and progress bar on the UI thread.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Common;
using MsBox.Avalonia;

using RFCoordinator.Models;
using RFCoordinator.Utilities;

namespace RFCoordinator.Views;

public partial class VersionWindow : Window
{
    public VersionWindow()
    {
        // Must run first: the named controls exist only after the XAML is loaded, so the lookup
        // below would find nothing before it.
        InitializeComponent();
        this.FindControl<TextBlock>("CurrentVersionTextBlock").Text = AppData.VersionNumber;
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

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

    public async void btn_OnClick(object sender, RoutedEventArgs e)
    {
        ProgressBar _progressBar = this.FindControl<ProgressBar>("progressBar");
        TextBlock _txtLatest = this.FindControl<TextBlock>("LatestVersionTextBlock");
        Button _btnCheck = this.FindControl<Button>("BtnCheck");

        switch ((sender as Button).Name)
        {
            case "btnLatestLink":
                OpenBrowser("https://www.product-site.example/remote-data/");
                AppData.VersionStatus = 0;
                Close();
                break;
            case "BtnCancel":
                AppData.VersionStatus = 0;
                Close();
                break;
            case "BtnCheck":
                _progressBar.IsVisible = true;
                // The progress bar stays visible through this fixed three-second pause before the
                // request starts.
                await Task.Delay(3000);
                var s = await CheckLatestVersion();
                // Either way the check button is disabled, so a window allows one check; a null
                // result, from a failed or unmatched lookup, shows 0.0.0.0.
                if (s != null)
                {
                    _txtLatest.Text = s;
                    _btnCheck.IsEnabled = false;
                    _progressBar.IsVisible = false;
                }
                else
                {
                    _txtLatest.Text = "0.0.0.0";
                    _btnCheck.IsEnabled = false;
                    _progressBar.IsVisible = false;
                }
                break;
        }
    }

    private async Task<string> CheckLatestVersion()
    {
        // Stays empty if the outer catch runs; otherwise it takes the lambda's result, a version
        // string or null.
        string strLatestVersion = "";
        try
        {
            // ConfigureAwait(true) resumes on the captured UI context, which the caller needs
            // because it touches controls after awaiting.
            strLatestVersion = await Task.Run(() =>
            {
                using (var client = new WebClient())
                {
                    try
                    {
                        using (var stream = new StringReader(client.DownloadString("https://downloads.example/latest-version.xml")))
                        {
                            XmlReader reader = XmlReader.Create(stream);
                            reader.MoveToContent();
                            // Only a root element named theapp is searched; any other root yields
                            // null.
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "theapp")
                            {
                                string elementName = "";
                                // Remembers the last opened element's name and takes the first
                                // text node while that name is version, so for
                                // <theapp><version>1.2.3</version></theapp> the result is 1.2.3.
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        elementName = reader.Name;
                                    }
                                    else if (reader.NodeType == XmlNodeType.Text && reader.HasValue && elementName == "version")
                                    {
                                        // Version parses each part as a number, so text 2.04.1
                                        // comes back as 2.4.1; text that is not a valid version
                                        // throws and is handled by the catch below.
                                        var version = new Version(reader.Value);
                                        strLatestVersion = version.ToString();
                                        return strLatestVersion;
                                    }
                                }
                            }
                        }
                        return null;
                    }
                    catch (System.Exception Ex)
                    {
                        // Download and parse errors are reported in a message box and turned into
                        // a null result, so the caller shows 0.0.0.0.
                        string msgError = $"ERROR: File:{S3Utils.__FILE__()}, Line{S3Utils.__LINE__()}, Message: {Ex.Message}";
                        // The box is a window, so it is made on the UI thread.
                        Avalonia.Threading.Dispatcher.UIThread.Post(() => MessageBoxManager.GetMessageBoxStandard("VERSION ERROR",
                                                        msgError,
                                                        MsBox.Avalonia.Enums.ButtonEnum.Ok,
                                                        MsBox.Avalonia.Enums.Icon.None,
                                                        windowStartupLocation: WindowStartupLocation.CenterScreen).ShowWindowAsync());
                        return null;
                    }
                }
            }).ConfigureAwait(true);
        }
        catch (Exception Ex)
        {
            // Logs failures that escape the task itself and returns the still-empty string, which
            // the caller shows as it is.
            Support.MyException(Support.__FILE__(), Support.__LINE__(), Ex.Message);
            return strLatestVersion;
        }
        return strLatestVersion;
    }
}
