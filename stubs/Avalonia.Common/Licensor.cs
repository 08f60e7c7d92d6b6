// Stand-in for the maker's licence server (part of its own Avalonia.Common library, which cannot
// be had). The stand-in server answers, but knows no licence key and stores nothing, so every
// registration is refused.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Avalonia.Common
{
    public class FileListResult
    {
        public List<string> contents = new List<string>();
    }

    public class Licensor
    {
        public enum WhichAWSAccount
        {
            FastfetchPro_IoT_102
        }

        public static string AssociatedSerialNumber = "";
        public static string AssociatedLicenseKey = "";

        public static Task<bool> CanConnectToInternet() => Task.FromResult(true);

        public static Task<bool> CanAccessAmazonS3(WhichAWSAccount account) => Task.FromResult(true);

        public static Task<bool> GetObject(WhichAWSAccount account, string strFolder, string strObjectName) => Task.FromResult(false);

        public static Task<bool> IsDeactivated(WhichAWSAccount account, string strLicenseKey) => Task.FromResult(false);

        public static Task<bool> CreateObject(WhichAWSAccount account, string strFolder, string strObjectName) => Task.FromResult(false);

        public static Task<FileListResult> ListBucketContentsAsync(WhichAWSAccount account, string strFolder, string strPrefix) => Task.FromResult(new FileListResult());
    }
}
