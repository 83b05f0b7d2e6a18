/*
 * Gives the tools folder under the user's local application data and creates it on first use of
 * the class, so later code can write into it.
 */
using System;

namespace quant.Utils
{
    class ToolsPath
    {
        public static readonly string BasePath;

        static ToolsPath()
        {
            BasePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\quant\\tools";
            if (!System.IO.Directory.Exists(BasePath))
            {
                System.IO.Directory.CreateDirectory(BasePath);
            }
        }
    }
}
