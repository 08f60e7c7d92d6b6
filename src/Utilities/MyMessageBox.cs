/*
 * Wraps the MsBox.Avalonia standard message box in a few fixed layouts: an OK error box, a Yes/No
 * box, and an OK box that closes the main window. Two canned messages are built on top of the OK
 * box. The modal variants need AppData.m_MainWindow as their owner; when it is null they call
 * Debugger.Break and return without showing anything, while ShowWithExit falls back to a
 * standalone window. Exceptions thrown while building or showing a box are caught inside each
 * method and answered with Debugger.Break rather than passed to the caller.
 */
using Avalonia.Controls;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using RFCoordinator.Models;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace RFCoordinator.Utilities
{
    public class MyMessageBox
    {
        /// <summary>
        /// CallerLineNumber fills in the line of the call site when no argument is passed, so call
        /// it with no argument.
        /// </summary>
        public static int __LINE__([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }

        /// <summary>
        /// CallerFilePath fills in the source path of the call site when no argument is passed, so
        /// call it with no argument.
        /// </summary>
        public static string __FILE__([CallerFilePath] string fileName = "")
        {
            return fileName;
        }

        /// <summary>
        /// Shows a modal OK box with the error icon, using the title as both window title and
        /// header. Height is capped at half of maxHeight, so the default of 800 allows at most 400,
        /// while width is capped at maxWidth as given.
        /// </summary>
        public static async Task ShowSimple(string strTitle, string strMessage, int maxWidth = 500, int maxHeight = 800)
        {
            try
            {
                MessageBoxStandardParams messageBoxStandardWindowParams = new MessageBoxStandardParams
                {
                    ButtonDefinitions = ButtonEnum.Ok,
                    ContentTitle = strTitle,
                    ContentMessage = strMessage,
                    Icon = MsBox.Avalonia.Enums.Icon.Error,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    CanResize = false,
                    MaxWidth = maxWidth,
                    MaxHeight = maxHeight / 2,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInCenter = true,
                    Topmost = true,
                    ContentHeader = strTitle,
                };
                IMsBox<ButtonResult> box = MessageBoxManager.GetMessageBoxStandard(messageBoxStandardWindowParams);

                // Without an owner window nothing is shown, and the call returns normally even
                // though the box object was already built.
                if (null == AppData.m_MainWindow)
                {
                    Debugger.Break();
                    return;

                }

                await box.ShowWindowDialogAsync(AppData.m_MainWindow);
            }
            catch (Exception)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Returns true only when the user picks Yes. No, closing the box, a missing main window
        /// and an exception all return false.
        /// </summary>
        public static async Task<bool> ShowSimpleYesNo(string strTitle, string strMessage, int maxWidth = 500, int maxHeight = 800)
        {
            try
            {
                MessageBoxStandardParams messageBoxStandardWindowParams = new MessageBoxStandardParams
                {
                    ButtonDefinitions = ButtonEnum.YesNo,
                    ContentTitle = strTitle,
                    ContentMessage = strMessage,
                    Icon = MsBox.Avalonia.Enums.Icon.Setting,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    CanResize = false,
                    MaxWidth = maxWidth,
                    MaxHeight = maxHeight / 2,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInCenter = true,
                    Topmost = true,
                    ContentHeader = strTitle,
                };
                IMsBox<ButtonResult> box = MessageBoxManager.GetMessageBoxStandard(messageBoxStandardWindowParams);

                if (null == AppData.m_MainWindow)
                {
                    Debugger.Break();
                    return false;
                }

                ButtonResult buttonResult = await box.ShowWindowDialogAsync(AppData.m_MainWindow);
                if (buttonResult == ButtonResult.Yes)
                {
                    return true;
                }
            }
            catch (Exception) 
            {
                Debugger.Break();
                return false;
            }
            return false;
        }
        /// <summary>
        /// Closes the main window after the user presses OK; closing the box any other way leaves
        /// it open. Unlike the other boxes, it sets no ContentHeader.
        /// </summary>
        public static async Task ShowWithExit(string strTitle, string strMessage, int maxWidth = 500, int maxHeight = 800)
        {
            try
            {
                MessageBoxStandardParams messageBoxStandardWindowParams = new MessageBoxStandardParams
                {
                    ButtonDefinitions = ButtonEnum.Ok,
                    ContentTitle = strTitle,
                    ContentMessage = strMessage,
                    Icon = MsBox.Avalonia.Enums.Icon.Error,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    CanResize = false,
                    MaxWidth = maxWidth,
                    MaxHeight = maxHeight / 2,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInCenter = true,
                    Topmost = true,
                };

                IMsBox<ButtonResult> box = MessageBoxManager.GetMessageBoxStandard(messageBoxStandardWindowParams);

                // Uses a modal dialog owned by the main window when one exists, and a standalone
                // window otherwise. In the standalone case there is no main window to close
                // afterwards.
                ButtonResult result = null != AppData.m_MainWindow ? await box.ShowWindowDialogAsync(AppData.m_MainWindow) : await box.ShowWindowAsync();
                if (result == ButtonResult.Ok)
                {
                    if (null != AppData.m_MainWindow)
                    {
                        AppData.m_MainWindow.Close();
                    }
                }
            }
            catch (Exception)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Puts file, line and error text on separate lines under an INTERNAL ERROR title. It pairs
        /// with __FILE__ and __LINE__ at the call site.
        /// </summary>
        public static async Task ShowWithException(string strFile, int iLine, string strException)
        {
            string strMessage = String.Format("File: {0}, \nLine: {1}, \nError: {2}", strFile, iLine, strException);
            await ShowSimple("INTERNAL ERROR", strMessage, 500, 800);
        }


        public static async Task ShowCouldNotConnect()
        {
            string strNewLine = Environment.NewLine;
            string strMsg = "The application failed to detect an RF Explorer device -- the most common causes are mentioned below...";
            string strMsg1 = String.Format("(1) Please check that the Silicon Labs USB driver is properly installed. The latest CP210x VCP Windows and Mac OSXdrivers can be downloaded from here:{0}{1}", strNewLine, "https://www.silabs.com/developers/usb-to-uart-bridge-vcp-drivers?tab=downloads");
            string strMsg2 = "(2) Please try a different USB cable -- they are not all created equal.  An RF Explorer device requires that a cable support BOTH power and data.  This is the most common problem.";
            string strMsg3 = "(3) Another common problem is the USB cable is not securely attached to the device. Make sure the cable is pushed all the way in.";
            string strMsg4 = "(4) Using the built-in LCD Menu, check that the baud rate is set to 500 Kbps (and not 2.4 Kbps).";
            string strMsg5 = "(5) Make sure the device is in 'Scan' mode and NOT displaying the LCD menu.";
            string strMsg6 = "(6) On Windows, check that Device Manager sees the Silicon Labs CP210x USB driver under the 'Ports' node.\nOn MacOS, open a terminal window and run the command 'ls /dev/tty.SLAB'.  If the device is recognized\nthen the response should be '/dev/tty.SLAB_USBtoUART'";

            // The format has twenty-one placeholders: a leading newline, then each paragraph
            // followed by two newlines except the last, which gets one, so a blank line separates
            // paragraphs.
            string strMessage = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}{13}{14}{15}{16}{17}{18}{19}{20}", strNewLine, strMsg, strNewLine, strNewLine, strMsg1, strNewLine, strNewLine, strMsg2, strNewLine, strNewLine, strMsg3, strNewLine, strNewLine, strMsg4, strNewLine, strNewLine, strMsg5, strNewLine, strNewLine, strMsg6, strNewLine);
            // The larger limits make room for the long text; with 1300 the height cap becomes 650.
            await ShowSimple("USB CONNECTION FAILED", strMessage, 1200, 1300);
        }
    }
}
