using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace quant
{
    /// <summary>
    /// 保证程序只运行一个实例。第一个实例持有以uniqueName命名的Mutex，并在命名管道上等待；
    /// 之后启动的实例把自己的命令行参数经管道交给第一个实例的ISingleInstanceApp.SignalExternalCommandLineArgs，然后退出。
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static string pipeName;

        /// <summary>
        /// 是第一个实例时返回true；否则把命令行参数交给第一个实例并返回false
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // 每个用户各有一个实例
            string applicationIdentifier = uniqueName + Environment.UserName;
            pipeName = applicationIdentifier + ":SingleInstanceChannel";

            bool firstInstance;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                new Thread(ListenForArgs) { IsBackground = true }.Start();
            }
            else
            {
                SignalFirstInstance(NativeMethods.CommandLineToArgvW(Environment.CommandLine));
            }
            return firstInstance;
        }

        /// <summary>
        /// 第一个实例退出时释放Mutex
        /// </summary>
        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(3000);
                    BinaryWriter writer = new BinaryWriter(client);
                    writer.Write(args.Count);
                    foreach (string arg in args)
                    {
                        writer.Write(arg);
                    }
                    writer.Flush();
                }
            }
            catch (TimeoutException) { }   // 第一个实例正在启动或退出，参数丢弃
            catch (IOException) { }
        }

        private static void ListenForArgs()
        {
            while (true)
            {
                List<string> args = new List<string>();
                using (NamedPipeServerStream server = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    try
                    {
                        BinaryReader reader = new BinaryReader(server);
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            args.Add(reader.ReadString());
                        }
                    }
                    catch (IOException)
                    {
                        continue;   // 对方中途断开
                    }
                }

                Application application = Application.Current;
                if (application != null)
                {
                    application.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ((TApplication)application).SignalExternalCommandLineArgs(args);
                    }));
                }
            }
        }
    }

    /// <summary>
    /// Windows消息（NativeMethods.MessageHandler的消息参数）
    /// </summary>
    public enum WM
    {
    }
}
