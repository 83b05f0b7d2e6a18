using System.Collections.Generic;

namespace quant
{
    /// <summary>
    /// 实现此接口以接收来自Mutex随后实例的命令行参数(可参考SingleInstance.Register使用)
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// 接收来自新实例的命令行参数
        /// </summary>
        /// <param name="args">命令行参数</param>
        /// <returns>当接受该命令行参数且需要通知原实例做一些事情，可返回true(这一动作通常用于在原实例窗口激活)。否则可直接返回false。</returns>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
