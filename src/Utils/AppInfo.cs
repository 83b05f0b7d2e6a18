/*
 * Exposes a fixed application identifier as a static field.
 */
namespace quant.Utils
{
    class AppInfo
    {
        public static readonly string AppID = "quant.example";
    }
}
