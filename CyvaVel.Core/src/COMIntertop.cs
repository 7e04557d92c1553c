/*
 * Parses a GUID string with the native ole32 CLSIDFromString and reports success as a bool,
 * leaving Guid.Empty on failure.
 */
using System;

namespace CyvaVel.Core
{
    /// <summary>
    /// COM接口
    /// </summary>
    public class COMIntertop
    {
        /// <summary>
        /// CharSet.Unicode marshals the string as UTF-16, which is the wide string form this native
        /// function takes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ole32.dll",
        EntryPoint    = "CLSIDFromString",
        ExactSpelling = true,
        CharSet       = System.Runtime.InteropServices.CharSet.Unicode,
        CallingConvention= System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int CLSIDFromString(string sz,
           out Guid clsid);

        public static bool TryStrToGuid(string s, out Guid value)
        {
            // Null or empty input returns false without making the native call.
            if (s == null || s == "")
            {
                value = Guid.Empty;
                return false;
            }

            int hr = CLSIDFromString(s, out value);
            // A non-negative HRESULT means success.
            if (hr >= 0)
                return true;

            value = Guid.Empty;
            return false;
        }
    }
}
