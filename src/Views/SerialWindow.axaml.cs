/*
 * Runs a small serial-port dialog with a test button and a cancel button, each of which sets
 * `AppData.SerialStatus` to 0 and closes the window. The test opens a fixed port, writes one
 * character and closes it. A helper builds a link-styled presenter for a driver download address.
 */
using Avalonia;
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Controls.Platform;
using Avalonia.Styling;
using Avalonia.VisualTree;
using System.Reflection.PortableExecutable;
using Avalonia.Media.Immutable;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System.IO.Ports;

namespace RFCoordinator.Views
{
public partial class SerialWindow : Window
{

    public SerialWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// String content in a `ContentPresenter` is shown through a `TextBlock`, so the style aimed at
    /// `TextBlock` makes the address render blue, 14 pt and underlined like a link.
    /// </summary>
    private static ContentPresenter CreateDriverLinkPresenter()
    {
        ContentPresenter presenter = new ContentPresenter();
        presenter.Content = "https://www.silabs.com/developers/usb-to-uart-bridge-vcp-drivers?tab=downloads";

        Style textStyle = new Style(x => x.OfType<TextBlock>());
        textStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.DodgerBlue));
        textStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 14d));
        textStyle.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorationCollection.Parse("Underline")));
        presenter.Styles.Add(textStyle);

        return presenter;
    }

    public async void btn_OnClick(object sender, RoutedEventArgs e)
    {
        SerialPort _serialPort;

        switch ((sender as Button).Name)
        {
            case "BtnTestSerial":
                // The port settings are fixed: COM1 at 9600 baud, 8 data bits, no parity and one
                // stop bit.
                _serialPort = new SerialPort();
                _serialPort.PortName = "COM1";
                _serialPort.BaudRate = 9600;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;

                try
                {
                    // `Open` throws when the port is missing, already in use or not permitted; the
                    // catch sets status 0, closes the window and leaves the switch.
                    _serialPort.Open();
                }
                catch (Exception)
                {
                    RFCoordinator.Models.AppData.SerialStatus = 0;
                    this.Close();
                    break;
                }

                // A single "A" is written and the port is closed at once, and the status is set to
                // 0 on this path as on the others.
                _serialPort.Write("A");
                _serialPort.Close();

                RFCoordinator.Models.AppData.SerialStatus = 0;
                this.Close();
                break;
            case "BtnCancel":
                RFCoordinator.Models.AppData.SerialStatus = 0;
                this.Close();
                break;
        }
    }
}
}
