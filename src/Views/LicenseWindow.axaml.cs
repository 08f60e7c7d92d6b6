/*
 * Runs the license registration dialog, which binds a license key to the serial number of the
 * attached device. The constructor shows `Device.SerialNumber` and installs a window-level
 * text-input hook that clears the red error styling. `btn_OnClick` checks the serial number and
 * looks up the key through `Licensor`, then deletes the local license files. On Submit it checks
 * the email, key length, deactivation, serial match and key existence. It then creates a
 * key-plus-serial object, persists the key locally and sets `AppData.RegistrationStatus` to 1
 * before closing; rejected paths return early.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

using System.Net.Mail;

using LiveChartsCore;
using System;
using System.IO;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.Avalonia;

using SkiaSharp;
using LiveChartsCore.SkiaSharpView;
using Avalonia.Media;
using RFCoordinator.Models;
using Avalonia.Input;
using Avalonia.Common;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia;
using Avalonia.Media.Immutable;
using RFCoordinator.Utilities;

namespace RFCoordinator.Views
{
    public partial class LicenseWindow : Window
    {

        /// <summary>
        /// Loads the XAML first so the named controls exist, then fills the serial number box when
        /// `FindControl` finds it.
        /// </summary>
        public LicenseWindow()
        {
            InitializeComponent();

            // With the Tunnel strategy the window sees each text input before the focused TextBox
            // does, so typing into any box resets the error highlighting.
            this.AddHandler(Avalonia.Input.InputElement.TextInputEvent, ViewBlock_TextInput, RoutingStrategies.Tunnel);

            TextBox txtSerialNumber;
            txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");

            if (txtSerialNumber != null)
            {
                txtSerialNumber.Text = Device.SerialNumber;
            }

        }

        static bool IsValidEmailAddress(string strEmailAddress)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(strEmailAddress);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async void btn_OnClick(object sender, RoutedEventArgs e)
        {
            TextBox txtEmail;
            txtEmail = this.FindControl<TextBox>("txtEmail");

            TextBox txtLicenseKey;
            txtLicenseKey = this.FindControl<TextBox>("txtLicenseKey");

            TextBox txtSerialNumber;
            txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");

            Label lblStatus;
            lblStatus = this.FindControl<Label>("lblStatus");

            // This first result is taken before the button is known; the Submit branch computes it
            // again before using it.
            bool bValidEmail = IsValidEmailAddress(txtEmail.Text);

            string strNewLicenseKey = "";

            string strAttachedSerialNumber = Device.SerialNumber;

            // Any serial shorter than six characters, such as "12345", stops the whole click and
            // sets the registration status back to 0.
            if (strAttachedSerialNumber.Length < 6)
            {
                string strMessage = string.Format("The S/N {0} of the attached device is not valid.", strAttachedSerialNumber);
                await MyMessageBox.ShowSimple("INVALID S/N", strMessage, 500, 800);
                AppData.RegistrationStatus = 0;
                return;
            }

            // This lookup runs for every button and before any Submit check, and its return value
            // is not used; the key's existence is judged by the second lookup further down.
            if (txtLicenseKey.Text != null)
            {
                await Licensor.GetObject(AppData.WhichAccount, AppData.AmazonRegistrationFolder, txtLicenseKey.Text);
            }

            // The local license and info files are removed on every click that passes the serial
            // check, so a Submit that is later rejected leaves neither file on disk.
            if (File.Exists(AppData.Filename_LIC))
            {
                File.Delete(AppData.Filename_LIC);
            }

            if (File.Exists(AppData.Filename_INFO))
            {
                File.Delete(AppData.Filename_INFO);
            }

            // Only the Submit button continues past this point; any other button ends here after
            // the file deletions.
            if ((sender as Button).Name == "BtnSubmit")
            {
                bValidEmail = IsValidEmailAddress(txtEmail.Text);

                // On failure the box text is replaced by an error phrase in bold red; the
                // text-input hook restores the colors once the user types, but not the text.
                if (!bValidEmail)
                {
                    string strMessage = "";
                    if (txtEmail.Text == null || txtEmail.Text.Length == 0)
                    {
                        strMessage = string.Format("'<empty>' is not a valid eMail address.  Please enter a valid address.");
                    }
                    else
                    {
                        strMessage = string.Format("'{0}' is not a valid eMail address.  Please enter a valid address.", txtEmail.Text);
                    }
                    txtEmail.Foreground = Brushes.Red;
                    txtEmail.FontWeight = FontWeight.Bold;
                    txtEmail.Text = "Invalid eMail address";
                    await MyMessageBox.ShowSimple("INVALID EMAIL", strMessage, 500, 800);
                    return;
                }

                // A null key counts as length 0, and only exactly 13 characters pass, so 12 or 14
                // characters are both rejected.
                int j = txtLicenseKey.Text?.Length ?? 0;
                if (j != (int)13)
                {
                    string strMessage = string.Format("'{0}' is not a valid license key.  Please enter a valid license key.", txtLicenseKey.Text);
                    await MyMessageBox.ShowSimple("INVALID LICENSE KEY", strMessage, 500, 800);
                    return;
                }

                if (txtLicenseKey.Text != null && txtLicenseKey.Text.Length > 6)
                {
                    bool bIsDeactivated = await Licensor.IsDeactivated(AppData.WhichAccount, txtLicenseKey.Text);
                    if (bIsDeactivated)
                    {
                        string strMessage = string.Format("The license key {0} has been deactivated. Please enter a valid license key.", txtLicenseKey.Text);
                        await MyMessageBox.ShowSimple("DEACTIVATED LICENSE KEY", strMessage, 500, 800);
                        return;
                    }
                }

                // A key counts as already bound only when `Licensor.AssociatedSerialNumber` is
                // longer than six characters. A key bound to "ABC1234" is rejected with "XYZ9876"
                // attached, and the registration status is reset to 0.
                if (Licensor.AssociatedSerialNumber.Length > 6 && Licensor.AssociatedSerialNumber != strAttachedSerialNumber)
                {
                    string strMessage = string.Format("The S/N {0} of the attached device doesn't match with the S/N {1} associated with this license key. Each license key can be associated with only one RF Explorer S/N.  Please attach the RF Explorer device with the correct S/N or purchase a new license key for the attached device.", strAttachedSerialNumber, Licensor.AssociatedSerialNumber);
                    await MyMessageBox.ShowSimple("WRONG S/N", strMessage, 500, 800);
                    AppData.RegistrationStatus = 0;
                    return;
                }

                if (txtLicenseKey.Text == null)
                {
                    string strMessage = "";
                    strMessage = string.Format("Please enter a valid license key.");

                    txtLicenseKey.Foreground = Brushes.Red;
                    txtLicenseKey.FontWeight = FontWeight.Bold;
                    txtLicenseKey.Text = "Invalid license key";
                    await MyMessageBox.ShowSimple("INVALID LICENSE KEY", strMessage, 500, 800);
                    return;
                }

                if (txtLicenseKey.Text != null)
                {
                    // A false result means the key object was not found under the registration
                    // folder, so the key is marked invalid and registration stops.
                    bool bLicenseKeyObject = await Licensor.GetObject(AppData.WhichAccount, AppData.AmazonRegistrationFolder, txtLicenseKey.Text);
                    if (!bLicenseKeyObject)
                    {

                        string strMessage = string.Format("The license key {0} is not valid.  Please enter a valid license key.", txtLicenseKey.Text);
                        txtLicenseKey.Foreground = Brushes.Red;
                        txtLicenseKey.FontWeight = FontWeight.Bold;
                        txtLicenseKey.Text = "Invalid license key";
                        await MyMessageBox.ShowSimple("INVALID LICENSE KEY", strMessage, 500, 800);
                        return;
                    }
                }


                if (txtLicenseKey.Text != null)
                {
                    // The new object name is the key, the attached serial and a trailing dot each;
                    // key "ABCDEFGHIJKLM" with serial "123456" gives "ABCDEFGHIJKLM.123456.".
                    strNewLicenseKey = string.Format("{0}.{1}.", txtLicenseKey.Text, strAttachedSerialNumber);

                    await Licensor.CreateObject(AppData.WhichAccount, AppData.AmazonRegistrationFolder, strNewLicenseKey);
                    // The key is also stored locally, and the cached associated serial is updated
                    // to match. The status 1 tells the code that opened this window that
                    // registration succeeded.
                    PersistedLicenseKey.CreateAndStore(AppData.WhichApp, txtLicenseKey.Text, strAttachedSerialNumber);
                    Licensor.AssociatedSerialNumber = strAttachedSerialNumber;
                    AppData.RegistrationStatus = 1;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Restores black, normal-weight text in all three boxes and empties the status label,
        /// undoing the error styling set by `btn_OnClick`.
        /// </summary>
        private void ViewBlock_TextInput(object sender, Avalonia.Input.TextInputEventArgs e)
        {

            TextBox txtEmail;
            txtEmail = this.FindControl<TextBox>("txtEmail");

            TextBox txtLicenseKey;
            txtLicenseKey = this.FindControl<TextBox>("txtLicenseKey");

            TextBox txtSerialNumber;
            txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");

            Label lblStatus;
            lblStatus = this.FindControl<Label>("lblStatus");

            txtEmail.Foreground = Brushes.Black;
            txtEmail.FontWeight = FontWeight.Normal;

            txtLicenseKey.Foreground = Brushes.Black;
            txtLicenseKey.FontWeight = FontWeight.Normal;

            txtSerialNumber.Foreground = Brushes.Black;
            txtSerialNumber.FontWeight = FontWeight.Normal;

            lblStatus.Content = "";

        }

        private void txtEmail_KeyPressDown(object sender, Avalonia.Input.KeyEventArgs e)
        {
            TextBox txtEmail;
            txtEmail = this.FindControl<TextBox>("txtEmail");

            TextBox txtLicenseKey;
            txtLicenseKey = this.FindControl<TextBox>("txtLicenseKey");

            TextBox txtSerialNumber;
            txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");
        }

        private void txtLicenseKey_KeyPressDown(object sender, Avalonia.Input.KeyEventArgs e)
        {

            TextBox txtEmail;
            txtEmail = this.FindControl<TextBox>("txtEmail");

            TextBox txtLicenseKey;
            txtLicenseKey = this.FindControl<TextBox>("txtLicenseKey");

            TextBox txtSerialNumber;
            txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");

        }
        private void txtSerialNumber_KeyPressDown(object sender, Avalonia.Input.KeyEventArgs e)
        {

            TextBox txtEmail;
            txtEmail = this.FindControl<TextBox>("txtEmail");

            TextBox txtLicenseKey;
            txtLicenseKey = this.FindControl<TextBox>("txtLicenseKey");

            TextBox txtSerialNumber;
            txtSerialNumber = this.FindControl<TextBox>("txtSerialNumber");

        }

    }
}
