using Microsoft.Win32;
using NLog;
using System;
using System.Linq;

namespace TaltaRen
{
    public static class RegistryUtilities
    {
        /// <summary>
        /// Get a value from the registry.
        /// </summary>
        /// <param name="hive">The registry hive of the value to get.</param>
        /// <param name="key">The registry path of the value to get.</param>
        /// <param name="valueName">The name of the registry value to get the value for.</param>
        /// <param name="defaultValue">The default result to return if the registry value does not exist.</param>
        /// <param name="outValue">The value retrieved from the registry if successful, defaultValue if it does not exist, otherwise null.</param>
        /// <returns>CommonReturnCode</returns>
        public static CommonReturnCode GetRegistryValue(RegistryHive hive, string key, string valueName, object defaultValue, out object outValue)
        {
            CommonReturnCode ret = CommonReturnCode.SUCCESS;
            object value = null;

            RegistryKey regKeyBase = null;
            RegistryKey rk = null;
            try
            {
                regKeyBase = RegistryKey.OpenRemoteBaseKey(hive, Environment.MachineName);

                if (regKeyBase != null)
                {
                    rk = regKeyBase.OpenSubKey(key);
                    if (rk != null)
                    {
                        foreach (var name in rk.GetValueNames())
                        {
                            if (name.Equals(valueName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                value = rk.GetValue(valueName, defaultValue);
                            }
                        }

                    }
                }
                if (value == null)
                {
                    ret = CommonReturnCode.NOT_FOUND;
                    value = defaultValue;
                }
            }
            catch (Exception ex)
            {
                value = null;
                string LogMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)ex).returnCode;
                    LogMsg = "Common Exception occurred - " + ex.Message;
                }
                else
                {
                    if (ret == CommonReturnCode.SUCCESS)
                    {
                        ret = CommonReturnCode.EXCEPTION;
                    }
                    LogMsg = "Exception occurred - " + ex.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(LogMsg);
            }
            finally
            {
                outValue = value;
                if (regKeyBase != null)
                {
                    regKeyBase.Close();
                }
                if (rk != null)
                {
                    rk.Close();
                }
            }
            return ret;
        }
    }
}
