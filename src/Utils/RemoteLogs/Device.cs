/*
 * Gives each install a stable device id: a GUID read from a hidden file under the local
 * application data folder, or generated and saved there on first run. It also records the full OS
 * name and a fixed device type. The static constructor sets all three once, before the class is
 * first used.
 */
using Microsoft.VisualBasic.Devices;
using System;
using System.IO;

namespace quant.Utils.RemoteLogs
{
    class Device
    {
        public static readonly string DeviceId = null;
        public static readonly string OS = null;
        public static readonly string DeviceType = null;

        private static readonly string deviceIdFileName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\quant\\device_id.dat";

        static Device()
        {
            if (File.Exists(deviceIdFileName))
            {
                DeviceId = File.ReadAllText(deviceIdFileName);
            }
            else
            {
                DeviceId = Guid.NewGuid().ToString();
                // If the write fails, the new id is still used for this run, but the next run
                // generates a different one because no file exists.
                try
                {
                    File.WriteAllText(deviceIdFileName, DeviceId);
                    File.SetAttributes(deviceIdFileName, File.GetAttributes(deviceIdFileName) | FileAttributes.Hidden);
                }
                catch(Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            OS = new ComputerInfo().OSFullName;
            DeviceType = "windows";
        }
    }
}
