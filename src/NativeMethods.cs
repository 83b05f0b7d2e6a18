/*
 * Splits a command line into argument strings through the shell32 CommandLineToArgvW call, copying
 * each native string into a managed string before LocalFree releases the native block. It also
 * declares a message-handler delegate type.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace quant
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        public static string[] CommandLineToArgvW(string cmdLine)
        {
            var argv = IntPtr.Zero;
            try {
                int numArgs;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                // A zero pointer means the call failed; the finally block still runs with argv
                // left at zero.
                if (argv == IntPtr.Zero) {
                    throw new Win32Exception();
                }
                var result = new string[numArgs];
                
                for (int i = 0; i < numArgs; i++) {
                    // argv is an array of pointers, so entry i sits at i times the pointer size;
                    // on 64-bit, entry 2 is at offset 16.
                    var currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            } finally {
                // The shell block is freed only after every string has been copied out of it.
                _LocalFree(argv);
            }
        }

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}
