// Stand-in for the caller-info helpers of the maker's own Avalonia.Common library, which cannot be
// had; they work as the program's own Support.__FILE__ and __LINE__.
using System.Runtime.CompilerServices;

namespace Avalonia.Common
{
    public class S3Utils
    {
        public static int __LINE__([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }

        public static string __FILE__([CallerFilePath] string fileName = "")
        {
            return fileName;
        }
    }
}
