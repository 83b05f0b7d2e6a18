/*
 * Holds the application version as three numbers and their dotted string, here "2.1.0".
 */
using System;

namespace quant.Utils
{
    class Version
    {
        public static readonly int VersionFirst = 2; //大版本
        public static readonly int VersionSecond = 1;
        public static readonly int VersionThird = 0;
        public static readonly string VersionString = VersionFirst + "." + VersionSecond + "." + VersionThird;
    }
}
