/*
 * Defines the app's data and settings folders under the user's local application data directory
 * and creates both, if absent, through the static constructor the first time the class is touched.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace quant.Utils
{
    class DataStorage
    {
        public static readonly string BasePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\quant\\data"; // 数据保存路径
        public static readonly string SettingsPath = BasePath + "\\settings";  // 配置保存路径
        static DataStorage()
        {
            // 创建目录
            if (!Directory.Exists(BasePath))
            {
                Directory.CreateDirectory(BasePath);
            }
            if (!Directory.Exists(SettingsPath))
            {
                Directory.CreateDirectory(SettingsPath);
            }
        }
    }
}
