/*
 * Decides whether the application may start. HandleRegistration first calls IsValidAppVersion and
 * ends the process if that check fails. It then reads a license key and an encrypted serial number
 * from the INFO and LIC files, checks connectivity once, and walks an ordered chain of cases. That
 * chain either returns at once or opens the license window and polls AppData.RegistrationStatus
 * until other code changes it. OnTestLicense runs the same flow on demand and reports the outcome
 * in a message box. State is shared only through static AppData fields, where a RegistrationStatus
 * of -1 means pending and 1 means registered.
 */
using Avalonia.Common;
using RFCoordinator.Models;
using RFCoordinator.Views;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RFCoordinator.Utilities
{
    public class MyLicensing
    {
        /// <summary>
        /// Disposable holder for one bool outcome. Dispose has an empty body, so the using
        /// statements that hold a Foo only scope the variable and release nothing.
        /// </summary>
        public sealed class Foo : IDisposable
        {
            /// <summary>
            /// True when the check that produced this instance passed. The constructor starts it at
            /// false, so a Foo that is never set reads as a failure.
            /// </summary>
            public bool Result;
            public Foo()
            {
                Result = false;
            }
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Runs the full registration flow with no splash screen. Only success sets
        /// AppData.DidLicensingSucceed; a failure shows a message and leaves that flag as it was.
        /// </summary>
        public static async Task OnTestLicense()
        {
            using Foo rc = await HandleRegistration(null);
            if (rc.Result)
            {
                await MyMessageBox.ShowSimple("SUCCESS", "Registration succeeded...", 500, 800);
                AppData.DidLicensingSucceed = true;
            }
            else if (!rc.Result)
            {
                await MyMessageBox.ShowSimple("FAIL", "Registration failed...", 500, 800);
            }
        }
        /// <summary>
        /// Returns a Foo whose Result is true when the app may run. splashScreen may be null; when
        /// it is not, it is hidden before the license window appears. A failed version check does
        /// not return at all, because the process is ended.
        /// </summary>
        public static async Task<Foo> HandleRegistration(SplashScreen splashScreen)
        {
            // Both result objects are built once and returned by reference from every exit, so a
            // caller always gets one of these two instances.
            Foo rcFalse = new Foo()
            {
                Result = false
            };

            Foo rcTrue = new Foo()
            {
                Result = true
            };

            Foo x = rcFalse;

            // The version check runs before any license work. On failure every window is closed
            // and the process exits with code -1, so nothing below runs for a rejected version.
            using (x = await IsValidAppVersion(splashScreen))
            {
                if (!x.Result)
                {
                    Support.CloseAllWindows();
                    Environment.Exit(-1);
                }
            }

            // Both connectivity flags are read once here and reused by every later branch, so a
            // connection that drops or comes back during the flow is not seen.
            bool canConnectToInternet = await Licensor.CanConnectToInternet();
            bool canConnectToAmazonS3 = await Licensor.CanAccessAmazonS3(AppData.WhichAccount);

            // The LIC file holds the encrypted serial number and the INFO file holds the plain
            // license key; both are read only when both exist.
            bool isRegProtected = System.IO.File.Exists(AppData.Filename_LIC);
            bool isRegProtected2 = System.IO.File.Exists(AppData.Filename_INFO);

            // These stay empty when the files are absent. That makes every Length > 6 test below
            // false and skips all server-side key checks.
            string strPersistedSerialNumber = "";
            string strAttachedSerialNumber = Device.SerialNumber;
            string strPersistedLicenseKey = "";

            //This if statement works around a situation where the .lic file exists...
            //However, it is missing the INFO file.  So kill the .lic file.
            if (isRegProtected && !isRegProtected2)
            {
                // Deleting the lone file keeps the pair consistent: after this if/else either both
                // files exist or neither does.
                System.IO.File.Delete(AppData.Filename_LIC);
                isRegProtected = false;
            }
            else if (!isRegProtected)
            {
                if (isRegProtected2)
                {
                    System.IO.File.Delete(AppData.Filename_INFO);
                    isRegProtected2 = false;
                }
            }


            if (isRegProtected)
            {
                if (isRegProtected2)
                {
                    strPersistedLicenseKey = "";
                    using (System.IO.StreamReader reader2 = new System.IO.StreamReader(AppData.Filename_INFO))
                    {
                        string strFileContents2 = reader2.ReadToEnd();
                        // Trailing CR and LF are stripped so a key saved with a line ending
                        // matches the bare key; leading whitespace is kept.
                        strPersistedLicenseKey = strFileContents2.TrimEnd(new char[] { '\r', '\n' });
                    }

                    string strFileContents = "";
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(AppData.Filename_LIC))
                    {
                        strFileContents = reader.ReadToEnd().TrimEnd(new char[] { '\r', '\n' });
                        Encryptor.ProductCode = AppData.WhichApp;
                        CRijndael aes = new CRijndael(Encryptor.PassPhrase, Encryptor.SaltValue);
                        // The decrypted text becomes the persisted serial number, which the online
                        // branch later compares with Licensor.AssociatedSerialNumber.
                        strPersistedSerialNumber = aes.DecryptString(strFileContents);
                    }
                }
            }


            if (canConnectToInternet)
            {
                //Test license key if it exists...Test against the persisted license key...
                if (canConnectToAmazonS3 && strPersistedLicenseKey.Length > 6)
                {
                    // With server access and a key longer than six characters, the key is looked
                    // up in the registration folder. A failed lookup deletes the persisted key,
                    // tells the user and fails at once, without opening the license window.
                    if (!await Licensor.GetObject(AppData.WhichAccount, AppData.AmazonRegistrationFolder, strPersistedLicenseKey))
                    {
                        //If the persisted license key is not valid, then delete it.
                        PersistedLicenseKey.Delete(AppData.WhichApp);
                        string strErrMessage1 = String.Format("The persisted license key {0} is not valid.", strPersistedLicenseKey);
                        await MyMessageBox.ShowSimple("INVALID LICENSE KEY", strErrMessage1, 500, 800);
                        return rcFalse;
                    }
                }
            }

            // A serial number shorter than ten characters, including an empty one, is treated as
            // no device attached. The user sees the USB troubleshooting text and registration
            // fails.
            if (Device.SerialNumber.Length < 10)
            {
                await MyMessageBox.ShowCouldNotConnect();
                return rcFalse;
            }

            // The order of this chain matters: the offline cases come first, then the
            // server-unavailable cases, then the online path. A locally valid key lets the app
            // start once without a connection, but the key is deleted, so the next start needs
            // one.
            if (!canConnectToInternet && !PersistedLicenseKey.IsValid(AppData.WhichApp, Device.SerialNumber))
            {
                await MyMessageBox.ShowSimple("NO INTERNET", String.Format("The application needs to register the license key with the license server in the clouds -- however, there is no Internet connection.\n\nPlease connect to the Internet and use your license key to register the application."), 500, 800);
                return rcFalse;
            }
            else if (!canConnectToInternet && PersistedLicenseKey.IsValid(AppData.WhichApp, Device.SerialNumber))
            {
                await MyMessageBox.ShowSimple("NO INTERNET", String.Format("The application needs to validate the S/N with the license server in the clouds -- however, there is no Internet connection.\n\nThe good news is the application will launch this time.  The bad news is that next time will require an Internet connection and that you re-enter the license key."), 500, 800);
                PersistedLicenseKey.Delete(AppData.WhichApp);
                return rcTrue;
            }
            else if (!canConnectToAmazonS3 && !PersistedLicenseKey.IsValid(AppData.WhichApp, Device.SerialNumber))
            {
                //What if the device is plugged in and a valid license key not found?
                await MyMessageBox.ShowSimple("NO SERVER", String.Format("The application needs to register the license key with the license server in the clouds -- however, the Amazon server is not currently available.\n\nPlease check again for access to the Amazon server and use your license key to register the application."), 500, 800);
                return rcFalse;
            }
            else if (!canConnectToAmazonS3 && PersistedLicenseKey.IsValid(AppData.WhichApp, Device.SerialNumber))
            {
                await MyMessageBox.ShowSimple("NO SERVER", String.Format("The application needs to validate the S/N with the license server in the clouds -- however, there is no Internet connection.\n\nThe good news is the application will launch this time.  The bad news is that next time will require an Internet connection and that you re-enter the license key."), 500, 800);
                PersistedLicenseKey.Delete(AppData.WhichApp);
                // Unlike the offline grace branch above, this one also sets RegistrationStatus to
                // 1 before returning success.
                AppData.RegistrationStatus = 1;
                return rcTrue;
            }
            else if (canConnectToInternet)
            {
                // Set when the server reports the key as deactivated. It blocks both the serial
                // comparison and the key deletion below, so the flow goes on to the license
                // window.
                bool isDeactivated = false;

                //Test license key if it exists...Test against the persisted license key...
                if (canConnectToAmazonS3 && strPersistedLicenseKey.Length > 6)
                {
                    if (await Licensor.IsDeactivated(AppData.WhichAccount, strPersistedLicenseKey))
                    {
                        //If the persisted license key is not valid, then delete it.
                        PersistedLicenseKey.Delete(AppData.WhichApp);
                        string strMessage = String.Format("The license key {0} has been deactivated.  Registration requires a valid license key.", strPersistedLicenseKey);
                        await MyMessageBox.ShowSimple("DEACTIVATED LICENSE", strMessage, 500, 800);
                        isDeactivated = true;
                    }
                }

                //Test the currently attached RF Explorer and see if its S/N is in the AmazonS3 database...

                if (!isDeactivated && canConnectToInternet && canConnectToAmazonS3 && (strPersistedLicenseKey.Length > 6) && (Licensor.AssociatedSerialNumber.Length > 6))
                {
                    //If the license key does not match, then MsgBox a user message.
                    if (!Licensor.AssociatedSerialNumber.Equals(strAttachedSerialNumber))
                    {
                        // Success needs three serial numbers to agree: Licensor's associated one,
                        // the attached device's, and the one decrypted from the LIC file. A
                        // mismatch with either shows the same message and falls through to the
                        // license window.
                        string messageText = String.Format("The serial number {0} for the attached device does not match with the license key {1}.  Each license key can be associated with only one RF Explorer S/N.", strAttachedSerialNumber, strPersistedLicenseKey);
                        await MyMessageBox.ShowSimple("S/N MISMATCH", messageText, 500, 800);
                    }
                    else if (!Licensor.AssociatedSerialNumber.Equals(strPersistedSerialNumber))
                    {
                        string messageText = String.Format("The serial number {0} for the attached device does not match with the license key {1}.  Each license key can be associated with only one RF Explorer S/N.", strAttachedSerialNumber, strPersistedLicenseKey);
                        await MyMessageBox.ShowSimple("S/N MISMATCH", messageText, 500, 800);
                    }
                    else
                    {
                        //Success!!!
                        AppData.RegistrationStatus = 1;
                        return rcTrue;
                    }
                }
                else if (!isDeactivated && canConnectToInternet)
                {
                    if (canConnectToAmazonS3 && strPersistedLicenseKey.Length > 6)
                    {
                        // Reached when the server is reachable and the key is longer than six
                        // characters, but Licensor's associated serial number is six characters or
                        // fewer. The persisted key is deleted before the user is asked to register
                        // again.
                        PersistedLicenseKey.Delete(AppData.WhichApp);
                    }
                }
            }

            // Every branch that did not return arrives here, and the user must now register
            // through the license window.
            if (splashScreen != null)
            {
                splashScreen.Hide();
            }

            LicenseWindow licenseWindow = new LicenseWindow()
            {
                DataContext = AppData.m_LicenseViewModel
            };
            AppData.m_LicenseWindow = licenseWindow;
            // The status is reset to -1 before the window is shown. The loop below polls once a
            // second and ends only when other code sets another value. A value of 1 gives success;
            // any other value gives failure.
            AppData.RegistrationStatus = -1;
            licenseWindow.Show();
            do
            {
                await Task.Delay(1000);
            } while (-1 == AppData.RegistrationStatus);

            if (1 == AppData.RegistrationStatus)
            {
                return rcTrue;
            }

            return rcFalse;
        }

        /// <summary>
        /// Asks Licensor to list the invalid-app-version folder for a name built from the version
        /// number; for example, version 2.1 is searched for as REMOTE-2.1. Any match rejects this
        /// version. With no internet or no server access the check passes, so an offline start is
        /// never blocked here.
        /// </summary>
        public static async Task<Foo> IsValidAppVersion(SplashScreen splashScreen)
        {
            Foo rcFalse = new Foo()
            {
                Result = false
            };
            Foo rcTrue = new Foo()
            {
                Result = true
            };

            string strInvalidVersionFolder = "invalid-app-version";
            bool canConnectToInternet = await Licensor.CanConnectToInternet();
            bool canConnectToAmazonS3 = await Licensor.CanAccessAmazonS3(AppData.WhichAccount);
            string strVersionNumber = String.Format("REMOTE-{0}", AppData.VersionNumber);
            if (canConnectToInternet && canConnectToAmazonS3)
            {
                Task<FileListResult> task = Licensor.ListBucketContentsAsync(AppData.WhichAccount, strInvalidVersionFolder, strVersionNumber);
                FileListResult flr = await task;
                // One entry is enough to reject the version; the entries themselves are not
                // inspected.
                if (flr.contents.Count >= 1)
                {
                    if (splashScreen != null)
                    {
                        // The splash screen is hidden before the warning is shown.
                        splashScreen.Hide();
                    }
                    //APP VERSION IS BAD...
                    string strURL = "https://downloads.example/remote-data/";
                    string strErrMessage1 = String.Format("This version of the application is no longer valid. Please download / install an updated version of the application by visiting the link below:\n\n{0}", strURL);
                    await MyMessageBox.ShowSimple("INVALID VERSION", strErrMessage1, 500, 800);
                    // This false result makes HandleRegistration close all windows and exit.
                    return rcFalse;
                }

                return rcTrue;
            }

            return rcTrue;
        }
    }
}
