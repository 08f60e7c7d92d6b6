// Replacement for the maker's local licence files (part of its own Avalonia.Common library, which
// cannot be had): the folder and file names under the user's local application-data folder, and
// the LIC file that holds the device serial encrypted with AES.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Avalonia.Common
{
    public class PersistedLicenseKey
    {
        private static string Folder(string strApp)
        {
            string strFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), strApp);
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        private static string FileName(string strApp, string strSuffix) => Path.Combine(Folder(strApp), $"{strApp}.{strSuffix}");

        public static string ComposePersistedLicenseKeyFolderAndFiles(string strApp, ref string strFolder, ref string strLIC, ref string strINFO, ref string strDEBUG)
        {
            strFolder = Folder(strApp);
            strLIC = FileName(strApp, "LIC");
            strINFO = FileName(strApp, "INFO");
            strDEBUG = FileName(strApp, "DEBUG");
            return strFolder;
        }

        public static string ComposeScanDataFolderAndFiles(string strApp, ref string strFolder, ref string strDATA, ref string strSETTINGS, ref string strSTATS)
        {
            strFolder = Folder(strApp);
            strDATA = FileName(strApp, "DATA.csv");
            strSETTINGS = Path.Combine(strFolder, Path.GetFileName(strSETTINGS));
            strSTATS = FileName(strApp, "STATS.txt");
            return strFolder;
        }

        /// <summary>
        /// Writes the INFO file (the licence key) and the LIC file (the serial, encrypted).
        /// </summary>
        public static void CreateAndStore(string strApp, string strLicenseKey, string strSerialNumber)
        {
            Encryptor.ProductCode = strApp;
            CRijndael aes = new CRijndael(Encryptor.PassPhrase, Encryptor.SaltValue);
            File.WriteAllText(FileName(strApp, "INFO"), strLicenseKey + Environment.NewLine);
            File.WriteAllText(FileName(strApp, "LIC"), aes.EncryptString(strSerialNumber) + Environment.NewLine);
        }

        public static bool IsValid(string strApp, string strSerialNumber)
        {
            try
            {
                Encryptor.ProductCode = strApp;
                CRijndael aes = new CRijndael(Encryptor.PassPhrase, Encryptor.SaltValue);
                return aes.DecryptString(File.ReadAllText(FileName(strApp, "LIC")).Trim()) == strSerialNumber;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void Delete(string strApp)
        {
            File.Delete(FileName(strApp, "LIC"));
            File.Delete(FileName(strApp, "INFO"));
        }
    }

    public class Encryptor
    {
        public static string ProductCode = "";

        public static string PassPhrase => $"{ProductCode}.licence";

        public static string SaltValue => $"{ProductCode}.salt";
    }

    /// <summary>
    /// AES with a key and IV derived from the pass phrase and salt; text goes in and out as Base64.
    /// </summary>
    public class CRijndael
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public CRijndael(string strPassPhrase, string strSaltValue)
        {
            byte[] derived = Rfc2898DeriveBytes.Pbkdf2(strPassPhrase, Encoding.UTF8.GetBytes(strSaltValue), 10000, HashAlgorithmName.SHA256, 48);
            _key = derived[..32];
            _iv = derived[32..];
        }

        public string EncryptString(string strPlain)
        {
            using Aes aes = Aes.Create();
            aes.Key = _key;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(strPlain), _iv));
        }

        public string DecryptString(string strCipher)
        {
            using Aes aes = Aes.Create();
            aes.Key = _key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(strCipher), _iv));
        }
    }
}
