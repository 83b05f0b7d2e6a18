/*
 * Holds small shared helpers: recursive folder size, optionally computed on a background thread;
 * synchronous dispatch to the WPF UI thread; property get and set by name through reflection; and
 * brush creation from a colour string.
 */
using quant.ViewModels;
using System;
using System.IO;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace quant.Utils
{
    static class Utils
    {
        /// <summary>
        /// Sums file lengths in this folder and all its subfolders by recursion; a missing path
        /// counts as 0, while other IO errors propagate.
        /// </summary>
        public static long GetDirectoryBytes(string path)
        {
            if (!Directory.Exists(path))
            {
                return 0;
            }
            long size = 0;
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            FileInfo[] fileInfoList = directoryInfo.GetFiles();
            foreach (FileInfo fileInfo in fileInfoList)
            {
                size += fileInfo.Length;
            }
            DirectoryInfo[] childDirectoryInfoList = directoryInfo.GetDirectories();
            foreach (DirectoryInfo childDirectoryInfo in childDirectoryInfoList)
            {
                size += GetDirectoryBytes(childDirectoryInfo.FullName);
            }
            return size;
        }

        public static void GetDirectoryBytesAsync(string path, Action<long> callback)
        {
            // Without a callback the result would be lost, so no thread is started.
            if (callback == null)
            {
                return;
            }

            Thread thread = new Thread(() =>
            {
                // The callback runs on the new thread, not on the caller's.
                callback(GetDirectoryBytes(path));
            });
            thread.Start();
        }

        public static void ExecInMainThread(Action act)
        {
            // Dispatcher.Invoke blocks until the action has run on the UI thread.
            Application.Current.Dispatcher.Invoke(act);
        }

        public static void ExecInMainThread(Action<object[]> act, params object[] args)
        {
            // The array is wrapped, so the delegate receives it as its one argument instead of
            // having it spread across parameters; without a current application, nothing runs.
            Application.Current?.Dispatcher.Invoke(act, new object[] { args });
        }

        public static bool SetPropertyByName(object obj, string propertyName, object value)
        {
            try
            {
                // A missing property makes GetProperty return null, so the call throws, and this
                // is reported as false.
                obj.GetType().GetProperty(propertyName).SetValue(obj, value);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        public static object GetPropertyByName(object obj, string propertyName)
        {
            try
            {
                return obj.GetType().GetProperty(propertyName).GetValue(obj);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        public static Brush GetBrushFromString(string colorName)
        {
            // Accepts names such as Red or hex values such as #FF0000; an unrecognised string
            // makes the converter throw.
            return (SolidColorBrush)new BrushConverter().ConvertFromString(colorName);
        }
    }
}
