// Replacement for the maker's FTP helper (part of its own Avalonia.Common library, which cannot be
// had): hands on to FluentFTP, with an anonymous login, on the chosen host.
using System;
using System.Threading.Tasks;
using FluentFTP;

namespace Avalonia.Common
{
    public class MyFTP
    {
        public static string MY_FTP_HOSTNAME = "";

        private static async Task<AsyncFtpClient> ConnectTo(string strHostname)
        {
            var client = new AsyncFtpClient(strHostname, "anonymous", "anonymous");
            client.Config.ConnectTimeout = 5000;
            await client.Connect();
            return client;
        }

        /// <summary>
        /// False for a null or empty host name, else whether an FTP server answers there.
        /// </summary>
        public static async Task<bool> IsValidHostname(string strHostname)
        {
            if (string.IsNullOrEmpty(strHostname))
                return false;
            try
            {
                using var client = await ConnectTo(strHostname);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<bool> DoesFileExist(string strRemotePath)
        {
            using var client = await ConnectTo(MY_FTP_HOSTNAME);
            return await client.FileExists(strRemotePath);
        }

        public static async Task DeleteFile(string strRemotePath)
        {
            using var client = await ConnectTo(MY_FTP_HOSTNAME);
            await client.DeleteFile(strRemotePath);
        }

        public static async Task UploadFileAsync(string strLocalPath, string strRemotePath)
        {
            using var client = await ConnectTo(MY_FTP_HOSTNAME);
            await client.UploadFile(strLocalPath, strRemotePath);
        }
    }
}
