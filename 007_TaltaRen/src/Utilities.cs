using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using NLog;

namespace TaltaRen
{
    /// <summary>
    /// Small static helpers shared by the libraries: Win32 error codes and their texts, the name of
    /// the calling method, enum rendering and dynamic loading of native libraries.
    /// </summary>
    public static class Utilities
    {
        public const int INVALID_HANDLE_VALUE = -1;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// Name of the method that reads this property (imitates the C __FUNCTION__ macro).
        /// </summary>
        public static string __FUNCTION__
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new StackFrame(1).GetMethod()?.Name ?? string.Empty; }
        }

        public static bool Is64BitProcess
        {
            get { return Environment.Is64BitProcess; }
        }

        /// <summary>
        /// Last Win32 error set by a P/Invoke call declared with SetLastError = true.
        /// </summary>
        public static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// Returns the error code with its system text, as "(0x%08X) text".
        /// </summary>
        public static string GetLastErrorMessage(int errorCode)
        {
            return "(0x" + errorCode.ToString("X8") + ") " + new Win32Exception(errorCode).Message;
        }

        /// <summary>
        /// Renders an enum value by name; a [Flags] value lists every flag that is set.
        /// </summary>
        public static string enumerationToString<T>(T value) where T : Enum
        {
            return value.ToString();
        }

        public static string ByteArrayToHexString(byte[] value, string seperator = "")
        {
            return ConversionUtilities.ByteArrayToHexString(value, seperator);
        }

        public static string CommonErrorToString(CommonReturnCode code)
        {
            return CommonReturnCodeUtils.GetCommonReturnCodeAsString(code);
        }

        public static string ConvertToUnsecureString(SecureString secureString)
        {
            if (secureString == null)
            {
                return string.Empty;
            }

            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        /// <summary>
        /// Loads a native library; returns its module handle, or IntPtr.Zero on failure.
        /// </summary>
        public static IntPtr loadLibrary(string dllName)
        {
            if (string.IsNullOrWhiteSpace(dllName))
            {
                LogManager.GetCurrentClassLogger()?.Error(TaltaRenResources.INVALIDLIBRARYNAME);
                return IntPtr.Zero;
            }

            IntPtr hModule = LoadLibrary(dllName);
            if (hModule == IntPtr.Zero)
            {
                LogManager.GetCurrentClassLogger()?.Error(string.Format(TaltaRenResources.FAILEDTOLOADLIBRARY, GetLastErrorMessage(GetLastError())));
            }
            else
            {
                LogManager.GetCurrentClassLogger()?.Info(TaltaRenResources.LOADLIBRARYSUCCESS);
            }
            return hModule;
        }

        public static CommonReturnCode freeLibrary(IntPtr hModule)
        {
            if (hModule == IntPtr.Zero)
            {
                LogManager.GetCurrentClassLogger()?.Error(TaltaRenResources.LIBMODPTRINVALID);
                return CommonReturnCode.INVALID_ARG;
            }

            if (!FreeLibrary(hModule))
            {
                LogManager.GetCurrentClassLogger()?.Error(string.Format(TaltaRenResources.FAILEDTOUNLOADLIBRARY, GetLastErrorMessage(GetLastError())));
                return CommonReturnCode.FUNCTION_FAILED;
            }

            LogManager.GetCurrentClassLogger()?.Info(TaltaRenResources.UNLOADLIBRARYSUCCESS);
            return CommonReturnCode.SUCCESS;
        }

        /// <summary>
        /// Looks up an exported function of a loaded library and wraps it in a delegate of type T.
        /// </summary>
        public static CommonReturnCode mapDLLFuncPtrToDelegate<T>(IntPtr hModule, string methodName, ref T methodDelegate) where T : Delegate
        {
            if (hModule == IntPtr.Zero)
            {
                LogManager.GetCurrentClassLogger()?.Error(TaltaRenResources.LIBMODPTRINVALID);
                return CommonReturnCode.INVALID_ARG;
            }
            if (string.IsNullOrWhiteSpace(methodName))
            {
                LogManager.GetCurrentClassLogger()?.Error(TaltaRenResources.INVALIDMETHODNAME);
                return CommonReturnCode.INVALID_ARG;
            }

            IntPtr funcPtr = GetProcAddress(hModule, methodName);
            if (funcPtr == IntPtr.Zero)
            {
                LogManager.GetCurrentClassLogger()?.Error(string.Format(TaltaRenResources.FUNCPTRFAILED, GetLastErrorMessage(GetLastError())));
                LogManager.GetCurrentClassLogger()?.Error(string.Format(TaltaRenResources.FAILEDTOMAPMETHOD, methodName));
                return CommonReturnCode.FUNCTION_FAILED;
            }

            try
            {
                methodDelegate = (T)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(T));
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger()?.Error(string.Format(TaltaRenResources.PTRTODELEGATEMAPPINGFAILED, ex.Message));
                LogManager.GetCurrentClassLogger()?.Error(string.Format(TaltaRenResources.FAILEDTOMAPMETHOD, methodName));
                return CommonReturnCode.FUNCTION_FAILED;
            }
            return CommonReturnCode.SUCCESS;
        }
    }
}
