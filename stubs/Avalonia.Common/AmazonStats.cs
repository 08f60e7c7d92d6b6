// Plain stand-in for the maker's usage statistics (part of its own Avalonia.Common library, which
// cannot be had): a dated line in the STATS file stands for the results sent.
using System;
using System.IO;

namespace Avalonia.Common
{
    public class AmazonStats
    {
        public static string Filename_STATS = "";

        public static void WriteResults()
        {
            if (!string.IsNullOrEmpty(Filename_STATS))
                File.AppendAllText(Filename_STATS, $"{DateTime.Now:O} session ended{Environment.NewLine}");
        }
    }
}
