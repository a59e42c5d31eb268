using System.IO;

namespace WCClient.Code.Common
{
    public partial class FileHelper
    {
        /// <summary>The path of a file in a folder.</summary>
        public static string GetPath(string folder, string fileName)
        {
            return Path.Combine(folder, fileName);
        }
    }
}
