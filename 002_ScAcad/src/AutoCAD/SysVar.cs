/*
 * Reads and writes AutoCAD system variables through the managed Application API, and environment
 * settings through P/Invoke into acedGetEnv and acedSetEnv exported by acad.exe. Every public
 * method catches exceptions and signals failure with null or false instead of throwing. Each
 * native function has two overloads, one taking a StringBuilder and one a string; GetEnv uses the
 * StringBuilder form as a buffer to fill, and SetEnv passes a plain string.
 */
using System;
using System.Runtime.InteropServices; // DllImport
using System.Security; // SuppressUnmanagedCodeSecurity
using System.Text;
using acApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace braraVia.AutoCAD
{
    public static class SysVar
    {
        /// <summary>
        /// Capacity in characters of the StringBuilder that receives an environment value in
        /// GetEnv.
        /// </summary>
        private const int maxResultLength = 1024;

        /// <summary>
        /// Cdecl with Unicode marshaling; a StringBuilder argument is passed as a writable buffer
        /// that the native function fills.
        /// </summary>
        [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl,
          CharSet = CharSet.Unicode, EntryPoint = "acedGetEnv"),
          SuppressUnmanagedCodeSecurity]
        static extern int acedGetEnv(string envName,
            StringBuilder strReturnValue);

        [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl,
          CharSet = CharSet.Unicode, EntryPoint = "acedGetEnv"),
          SuppressUnmanagedCodeSecurity]
        static extern int acedGetEnv(string envName,
            string strReturnValue);

        [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl,
          CharSet = CharSet.Unicode, EntryPoint = "acedSetEnv"),
          SuppressUnmanagedCodeSecurity]
        static extern int acedSetEnv(string envName,
            StringBuilder strNewValue);

        [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl,
          CharSet = CharSet.Unicode, EntryPoint = "acedSetEnv"),
          SuppressUnmanagedCodeSecurity]
        static extern int acedSetEnv(string envName,
            string strNewValue);

        public static
        object
        Get
        (
            string strVar
        )
        {
            object uRes = null;
            try
            {
                // Unknown names and any other failure give null, which callers cannot tell apart
                // from a variable whose value is null.
                uRes = acApp.GetSystemVariable(strVar);
            }
            catch
            {
            }
            return uRes;
        }

        public static
        string
        GetEnv
        (
          string strVar
        )
        {
            StringBuilder strRes = new StringBuilder(maxResultLength);
            bool iOk = false;
            try
            {
                // The native return code is not checked; success only means the call did not
                // throw, so a missing entry point gives null.
                acedGetEnv(strVar, strRes);
                iOk = true;
            }
            catch (System.Exception E)
            {
                string Error = E.Message;
            }

            return iOk ? strRes.ToString() : null;
        }

        public static
        bool
        Set
        (
            string strVar,
            object uValue
        )
        {
            bool iOk = true;
            try
            {
                // Returns false whenever SetSystemVariable throws, for any reason, and true
                // otherwise.
                acApp.SetSystemVariable(strVar, uValue);
            }
            catch (System.Exception E)
            {
                string Error = E.Message;
                iOk = false;
            }

            return iOk;
        }

        public static
        bool
        SetEnv
        (
          string strVar,
          string strVal
        )
        {
            bool iOk = false;
            try
            {
                // True only when the native call returns 5100; any other return code or an
                // exception gives false.
                iOk = acedSetEnv(strVar, strVal) == 5100;
            }
            catch (System.Exception E)
            {
                string Error = E.Message;
            }

            return iOk;
        }
    }
}
