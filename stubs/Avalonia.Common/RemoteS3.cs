// Replacement for the maker's cloud bucket (part of its own Avalonia.Common library, which cannot
// be had): a local folder named by the environment variable RFCOORDINATOR_BUCKET.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Avalonia.Common
{
    public class RemoteS3
    {
        /// <summary>
        /// Copies the bucket's object named like the settings file to that file; without a bucket
        /// folder or such an object, nothing is copied.
        /// </summary>
        public static Task DownloadSettings(Licensor.WhichAWSAccount account, string strFolder, string strFilename_SETTINGS)
        {
            string? strBucket = Environment.GetEnvironmentVariable("RFCOORDINATOR_BUCKET");
            if (!string.IsNullOrEmpty(strBucket))
            {
                string strObject = Path.Combine(strBucket, Path.GetFileName(strFilename_SETTINGS));
                if (File.Exists(strObject))
                    File.Copy(strObject, strFilename_SETTINGS, true);
            }
            return Task.CompletedTask;
        }
    }
}
