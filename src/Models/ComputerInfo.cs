/*
 * Reads hardware identifiers through WMI and the network stack, caches each one in a static field,
 * and hashes the CPU and disk values into two MD5 fingerprints. GetFingerPrint and GetFingerPrint2
 * call GetCpuId and GetDiskId themselves, so no call order is needed. The MAC value is not part of
 * either fingerprint.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using System.Security.Cryptography;

namespace quant.Models
{
	internal class ComputerInfo
	{
		/// <summary>
		/// These identifier caches treat an empty value as not cached, so a failed or empty lookup
		/// is tried again on the next call.
		/// </summary>
		private static string _cpuId;
		private static string _macId;
		private static string _diskId;
		private static byte[] _fingerPrint;
		private static byte[] _fingerPrint2;
		
		public static string GetCpuId()
		{
			// 获取CPU序列号代码
			if (!string.IsNullOrEmpty(_cpuId)) {
				return _cpuId;
			}

			try {
				string cpu = string.Empty; //cpu序列号
				ManagementClass processorClass = new ManagementClass("win32_processor");
				ManagementObjectCollection processors = processorClass.GetInstances();
				// With several processors the loop overwrites cpu on each pass, so the ID of the
				// last instance enumerated is the one kept.
				foreach (ManagementObject mo in processors) {
					cpu = mo.Properties["processorID"].Value.ToString();
				}
				_cpuId = cpu;
				
				return _cpuId;
			} catch {
				return string.Empty;
			}
		}

		public static string GetMacId()
		{
			if (!string.IsNullOrEmpty(_macId)) {
				return _macId;
			}

			try {
				// The fastest interface that is up and is not loopback wins. If none qualifies,
				// First throws and the catch returns an empty string without caching it.
				_macId = NetworkInterface.GetAllNetworkInterfaces()   //获取所有网络接口  
					.OrderByDescending(ni => ni.Speed)    //按照速度排序  
					.Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
					.First().GetPhysicalAddress().ToString();
				return _macId;
			} catch {
				return string.Empty;
			}
		}

		public static string GetDiskId()
		{
			if (!string.IsNullOrEmpty(_diskId)) {
				return _diskId;
			}

			try {
				String disk = "";
				ManagementClass diskDriveClass = new ManagementClass("win32_diskdrive");
				ManagementObjectCollection diskDrives = diskDriveClass.GetInstances();
				foreach (ManagementObject mo in diskDrives) {
					// This reads the model property, not a serial number. Like the CPU lookup, it
					// keeps the value of the last drive enumerated.
					disk = mo.Properties["model"].Value.ToString();
				}

				_diskId = disk;

				return _diskId;
			} catch {
				return string.Empty;
			}
		}

		public static byte[] GetFingerPrint()
		{
			// Once computed, the 16-byte hash stays cached for the process even if the IDs came
			// back empty. Encoding.Default makes the hashed bytes depend on the system's default
			// encoding.
			if (_fingerPrint == null || _fingerPrint.Length == 0) {
				var rawId = GetCpuId() + "$$" + GetDiskId();
				//将字符串转换成字节数组
				byte[] buffer = Encoding.Default.GetBytes(rawId);
				//创建MD5对象实例化
				MD5 md5 = new MD5CryptoServiceProvider();
				//生成MD5哈希集。计算机指纹
				_fingerPrint = md5.ComputeHash(buffer);
			}

			// 指纹
			return _fingerPrint;
		}
		
		public static byte[] GetFingerPrint2()
		{
			if (_fingerPrint2 == null || _fingerPrint2.Length == 0) {
				// This uses the same inputs as GetFingerPrint, but in reverse order and with
				// another separator, so it gives a second, different 16-byte hash.
				var rawId = GetDiskId() + "##" + GetCpuId();
				//将字符串转换成字节数组
				byte[] buffer = Encoding.Default.GetBytes(rawId);
				//创建MD5对象实例化
				MD5 md5 = new MD5CryptoServiceProvider();
				//生成MD5哈希集。计算机指纹
				_fingerPrint2 = md5.ComputeHash(buffer);
			}

			// 指纹
			return _fingerPrint2;
		}
	}
}
