using System;

namespace quant.Utils
{
    class Cache
    {
        public static readonly string DownloadPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\quant\\download"; // 下载路径
        public static readonly string ImagePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\quant\\images";  // 图片缓存路径
        static Cache()
        {
            // 创建目录
            if (!System.IO.Directory.Exists(DownloadPath))
            {
                System.IO.Directory.CreateDirectory(DownloadPath);
            }
            if (!System.IO.Directory.Exists(ImagePath))
            {
                System.IO.Directory.CreateDirectory(ImagePath);
            }
        }
    }
}
