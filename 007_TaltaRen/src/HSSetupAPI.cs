/*
 * Finds the present devices that SetupAPI lists for a given Plug and Play device ID and reads a
 * fixed set of registry properties from each one into a dictionary keyed by
 * HSSetupDiGetDeviceRegistryPropertyEnum. GetPnPDevicePropertiesByDeviceID opens the device
 * information set and walks it by index. It hands each element to GetProperties, which visits
 * every enum value and picks a decoder by property kind: DWORD, string, multi-string, power data,
 * GUID, security descriptor or devnode status. All readers share one two-call pattern in
 * GetDeviceProperty: first ask for the size with an empty buffer, then allocate and read. Failures
 * are logged through NLog and reported as CommonReturnCode values rather than thrown, and
 * DumpProperties and DumpPropertiesToString render a filled dictionary by checking each value's
 * runtime type.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using NLog;

namespace TaltaRen
{
    /// <summary>
    /// Holds only static members, so it keeps no state between calls; each call owns the handles
    /// and unmanaged buffers it opens and releases them itself.
    /// </summary>
    public class HSSetupAPI
    {
        #region Public Methods

        /// <summary>
        /// Returns SUCCESS with the dictionary filled, or the code carried by a CommonException, or
        /// EXCEPTION for any other throw. A CommonException gives INVALID_ARG for a blank ID and
        /// INTERNAL_ERR when the set cannot be opened. properties stays null when no element is
        /// enumerated or nothing could be read. GetProperties builds a new dictionary on every
        /// call, so after several matching elements properties holds the last element's data and
        /// returnCode holds the last element's result.
        /// </summary>
        public static CommonReturnCode GetPnPDevicePropertiesByDeviceID(string PNPDeviceID, out Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object> properties)
        {
            IntPtr hwndParent = IntPtr.Zero;
            // DIGCF_ALLCLASSES drops the class filter and DIGCF_PRESENT keeps only devices that
            // are present now. With DIGCF_DEVICEINTERFACE set, SetupDiGetClassDevs accepts a
            // device instance ID as its enumerator argument, and that is how the caller's PnP ID
            // selects the device.
            int flags = HSWin32DeviceMgmt.DIGCF_DEVICEINTERFACE | HSWin32DeviceMgmt.DIGCF_ALLCLASSES | HSWin32DeviceMgmt.DIGCF_PRESENT;
            IntPtr devInfoSet = IntPtr.Zero;
            // Zero-based position in the set. It advances after every attempt, successful or not,
            // so a failing element is skipped rather than retried.
            int nIndex = 0;
            int error = 0;
            IntPtr PNPDeviceIDBuffer = IntPtr.Zero;
            CommonReturnCode returnCode = CommonReturnCode.SUCCESS;

            // Assigned before validation so the out parameter is defined even when the ID is
            // rejected; callers must check the return code before using it.
            properties = null;

            try
            {
                //arguments validation
                if (string.IsNullOrWhiteSpace(PNPDeviceID))
                {
                    throw new CommonException(TaltaRenResources.DEVICEIDARGINVALID, CommonReturnCode.INVALID_ARG);
                }

                // Copied to unmanaged memory because SetupDiGetClassDevs takes the enumerator as a
                // pointer; the block is released in the finally block even when a later step
                // throws.
                PNPDeviceIDBuffer = Marshal.StringToHGlobalAuto(PNPDeviceID);

                devInfoSet = HSWin32DeviceMgmt.SetupDiGetClassDevs(IntPtr.Zero, PNPDeviceIDBuffer, hwndParent, flags);

                // SetupDiGetClassDevs signals failure with INVALID_HANDLE_VALUE, and zero is
                // rejected too. The error code is read right after the failing call so that it
                // reflects that call.
                if (devInfoSet == IntPtr.Zero || devInfoSet == (IntPtr)Utilities.INVALID_HANDLE_VALUE)
                {
                    error = Utilities.GetLastError();
                    throw new CommonException(string.Format(TaltaRenResources.FAILEDTOGETDEVICEINFOLIST, Utilities.GetLastErrorMessage(error)), CommonReturnCode.INTERNAL_ERR);
                }
                SP_DEVINFO_DATA pDevInfo;

                // Ends only when SetupDiEnumDeviceInfo finds no element at nIndex
                // (ERROR_NO_MORE_ITEMS or a zero last error). Any other enumeration error logs a
                // warning and moves on to the next index.
                while (true)
                {
                    //
                    // enumerate info
                    //
                    pDevInfo = new SP_DEVINFO_DATA();
                    pDevInfo.ClassGuid = Guid.Empty;
                    pDevInfo.DevInst = 0;
                    pDevInfo.Reserved = (UIntPtr)0;
                    // cbSize must hold the marshalled size of SP_DEVINFO_DATA, which SetupAPI
                    // checks before it fills in ClassGuid and DevInst for the element at nIndex.
                    pDevInfo.cbSize = Marshal.SizeOf(pDevInfo);

                    // A return of 0 means failure. On success the filled SP_DEVINFO_DATA, whose
                    // DevInst identifies the element, is passed on to GetProperties.
                    if (HSWin32DeviceMgmt.SetupDiEnumDeviceInfo(devInfoSet, nIndex, ref pDevInfo) == 0)
                    {
                        error = Utilities.GetLastError();

                        // ERROR_NO_MORE_ITEMS is the normal end of the set. Example: with one
                        // matching device, index 0 succeeds and index 1 fails with this error, so
                        // the loop ends after a single GetProperties call.
                        if (error == HSWin32DeviceMgmt.ERROR_NO_MORE_ITEMS || error == 0)
                        {
                            break;
                        }
                        else
                        {
                            // Logged only as a warning, so one unreadable element does not fail
                            // the whole lookup, and returnCode keeps whatever value it already
                            // had.
                            LogManager.GetCurrentClassLogger()?.Warn(string.Format(TaltaRenResources.SETUPDIENUMDEVINFOFAILED, Utilities.__FUNCTION__, Utilities.GetLastErrorMessage(error)));
                            nIndex++; // device failed, but we still continue
                            continue;
                        }
                    }

                    else
                    {
                        // Assigns properties directly, which replaces any dictionary from an
                        // earlier element. A failure here is logged, but the loop still goes on to
                        // the next index.
                        returnCode = GetProperties(devInfoSet, pDevInfo, out properties);
                        if (returnCode != CommonReturnCode.SUCCESS)
                        {
                            LogManager.GetCurrentClassLogger()?.Error(string.Format(TaltaRenResources.GETPROPERTIESFAILED, Utilities.__FUNCTION__));
                        }

                        nIndex++;
                    }
                }
            }

            catch (Exception ex)
            {
                string errorMessage = string.Empty;
                // Exact type test: a subclass of CommonException falls into the generic branch and
                // reports EXCEPTION instead of its own code.
                if (ex.GetType() == typeof(CommonException))
                {
                    //case CommonException
                    returnCode = (ex as CommonException).returnCode;
                    errorMessage = "Common Exception occurred - " + ex.Message;
                }
                else
                {
                    //other cases
                    if (returnCode == CommonReturnCode.SUCCESS)
                    {
                        // Replaces only SUCCESS, so a failure code already set by a GetProperties
                        // call is kept rather than hidden behind EXCEPTION.
                        returnCode = CommonReturnCode.EXCEPTION;
                    }
                    errorMessage = "Exception occurred - " + ex.Message + ".";
                }
                LogManager.GetCurrentClassLogger()?.Error(errorMessage);
            }
            finally
            {
                // Runs on every path, including the early throws. Each release is guarded because
                // the set or the unmanaged ID string may never have been allocated.
                if (devInfoSet != IntPtr.Zero)
                {
                    HSWin32DeviceMgmt.SetupDiDestroyDeviceInfoList(devInfoSet);
                }

                if(PNPDeviceIDBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(PNPDeviceIDBuffer);
                }
            }

            return returnCode;
        }

        /// <summary>
        /// Reads the device instance ID with two calls. The first, with a null buffer and size 0,
        /// only reports requiredLength in characters including the terminating null. The second
        /// reads into a StringBuilder of that capacity. The method returns an empty string when the
        /// second call does not return 1 or when anything throws, so a caller cannot tell a failure
        /// from an empty ID.
        /// </summary>
        protected static string GetDeviceInstanceId(IntPtr DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData)
        {
            StringBuilder buffer = null;
            int requiredLength = 0;
            int bufferSize = 0;
            string returnStr = string.Empty;

            try
            {
                //how to dynamically decide the buffer size required, we set it to 0
                HSWin32DeviceMgmt.SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DeviceInfoData, buffer, bufferSize, ref requiredLength);

                //allocate a big enough string object buffer
                buffer = new StringBuilder(requiredLength);

                if (buffer != null)
                {
                    // The second call is told the buffer holds exactly the length the first call
                    // reported, so the ID and its terminator fit without truncation.
                    bufferSize = requiredLength;

                    //PnPAPI: SetupDiGetDeviceInstanceId returns a PnP id of the device.  Do not confuse this with the COM identifier known as a CLSID.  PnP ids (where these IDs would be a returned value) are a different breed of cat.
                    if (HSWin32DeviceMgmt.SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DeviceInfoData, buffer, bufferSize, ref requiredLength) == 1)
                    {
                        returnStr = buffer.ToString();
                    }
                    else
                    {
                        returnStr = string.Empty;
                    }
                }
            }

            catch (Exception ex)
            {
                returnStr = string.Empty;
                string errorMessage = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMessage);
            }

            return returnStr;
        }

        /// <summary>
        /// Reads the property through GetDeviceProperty and turns the raw bytes into text with the
        /// ToStringAuto extension. A missing property, a failed read or a conversion exception all
        /// give string.Empty.
        /// </summary>
        protected static string GetDevicePropertyString(IntPtr DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData, HSSetupDiGetDeviceRegistryPropertyEnum property)
        {
            byte[] buffer = null;
            string returnStr = string.Empty;


            try
            {
                buffer = GetDeviceProperty(DeviceInfoSet, DeviceInfoData, property);
                if (buffer != null)
                {
                    returnStr = buffer.ToStringAuto();
                }
            }

            catch (Exception ex)
            {
                returnStr = string.Empty;
                string errorMessage = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMessage);
            }

            return returnStr;
        }

        /// <summary>
        /// Builds a Guid from the raw property bytes. The Guid(byte[]) constructor requires exactly
        /// 16 bytes and throws otherwise, so a buffer of any other length ends in the catch and
        /// gives Guid.Empty, just as a missing property does.
        /// </summary>
        protected static Guid GetDevicePropertyGuid(IntPtr DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData, HSSetupDiGetDeviceRegistryPropertyEnum property)
        {
            byte[] buffer = null;
            Guid returnGuid = Guid.Empty;


            try
            {
                buffer = GetDeviceProperty(DeviceInfoSet, DeviceInfoData, property);

                if (buffer != null)
                {
                    returnGuid = new Guid(buffer);
                }
            }

            catch (Exception ex)
            {
                returnGuid = Guid.Empty;
                string errorMessage = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMessage);
            }

            return returnGuid;
        }

        /// <summary>
        /// Central reader behind every registry-property decoder. It returns the raw bytes, or null
        /// when the property is absent, empty or unreadable, or when an exception occurs. The
        /// registry data type reported by SetupAPI is received but not returned, so callers decode
        /// by property kind rather than by that type.
        /// </summary>
        protected static byte[] GetDeviceProperty(IntPtr DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData, HSSetupDiGetDeviceRegistryPropertyEnum property)
        {
            byte[] buffer = null;
            uint PropertyRegDataType;
            uint requiredLength = 0;
            uint bufferSize = 0;

            try
            {
                //how to dynamically decide the buffer size required, we set it to 0
                HSWin32DeviceMgmt.SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref DeviceInfoData, (uint)property, out PropertyRegDataType, buffer, bufferSize, out requiredLength);

                // The first call is expected to fail for lack of space, and only the size it
                // writes to requiredLength is used. Zero means the device has no value for this
                // property, so nothing is allocated and null is returned.
                if (requiredLength > 0)
                {
                    buffer = new byte[requiredLength];
                    for(int i = 0; i < requiredLength; i++)
                    {
                        buffer[i] = 0;
                    }

                    // The buffer is exactly requiredLength bytes and the same length is passed
                    // back, for example 4 for a DWORD property or 16 for a GUID.
                    bufferSize = requiredLength;

                    //try to get the property
                    if (!HSWin32DeviceMgmt.SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref DeviceInfoData, (uint)property, out PropertyRegDataType, buffer, bufferSize, out requiredLength))
                    {
                        // A failing second read discards the buffer, so callers never decode a
                        // partly written result.
                        buffer = null;
                    }
                }
                else
                {
                    buffer = null;
                }
            }

            catch (Exception ex)
            {
                buffer = null; //refer to MSDN, if we failed, the propertybuffer might be bad too, this is mentioned in C# code sample there SP_DEVINFO_DATA Info.enum
                string errorMessage = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMessage);
            }

            return buffer;
        }

        /// <summary>
        /// Fills a new dictionary with every property this element yields by walking all values of
        /// HSSetupDiGetDeviceRegistryPropertyEnum; enum values without a case are skipped. The
        /// dictionary is created only when the first entry is added, so it stays null if nothing is
        /// stored. Read failures for single properties are absorbed by the helpers. A throw here,
        /// such as Dictionary.Add meeting an existing key, ends the walk, leaves the partial
        /// dictionary in properties and returns EXCEPTION.
        /// </summary>
        private static CommonReturnCode GetProperties(IntPtr devInfoSet, SP_DEVINFO_DATA devInfoData, out Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object> properties)
        {
            string s = null;
            byte[] buffer = null;
            uint ul = 0;

            CommonReturnCode returnCode = CommonReturnCode.SUCCESS;

            properties = null;

            try
            {
                // Only a zero handle is rejected here; the caller has already turned away
                // INVALID_HANDLE_VALUE before enumerating.
                if (devInfoSet == IntPtr.Zero)
                {
                    throw new CommonException(TaltaRenResources.DEVINFOSETARGINVALID, CommonReturnCode.INVALID_ARG);
                }

                // Enum.GetValues returns the values sorted by their numeric value, so entries are
                // added to the dictionary in that order.
                foreach (HSSetupDiGetDeviceRegistryPropertyEnum property in Enum.GetValues(typeof(HSSetupDiGetDeviceRegistryPropertyEnum)))
                {
                    switch (property)
                    {
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_INSTALL_STATE:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_REMOVAL_POLICY_OVERRIDE:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_REMOVAL_POLICY_HW_DEFAULT:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_REMOVAL_POLICY:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_ADDRESS:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_CHARACTERISTICS:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_EXCLUSIVE:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_BUSNUMBER:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_LEGACYBUSTYPE:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_UI_NUMBER:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_CAPABILITIES:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_CONFIGFLAGS:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVTYPE:
                            {
                                // ul is reset for each property, so a missing DWORD property is
                                // stored as 0 rather than as the previous property's value. For
                                // these kinds the entry is always added, even when the read fails.
                                ul = 0;
                                buffer = GetDeviceProperty(devInfoSet, devInfoData, property);

                                if (buffer != null)
                                {
                                    ul = ConversionUtilities.byteArrayToUInt32(buffer);
                                }

                                //new dictionary object?
                                if (properties == null)
                                {
                                    properties = new Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object>();
                                }

                            
                                // Capabilities and install state are stored as their flag or enum
                                // types so the dump methods can print named values. The other
                                // DWORDs stay plain uint and are printed as numbers.
                                if(property == HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_CAPABILITIES)
                                {
                                    properties.Add(property, (SPDRP_CAPABILITIES)ul);
                                }
                                else if (property == HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_INSTALL_STATE)
                                {
                                    properties.Add(property, (CM_DRP_INSTALL_STATE)ul);
                                }
                                else
                                {
                                    properties.Add(property, ul);
                                }
                                break;
                            }
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_CLASS:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_CLASSGUID:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_DRIVER:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_MFG:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_FRIENDLYNAME:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_SERVICE:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_LOCATION_INFORMATION:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_PHYSICAL_DEVICE_OBJECT_NAME:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_ENUMERATOR_NAME:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_SECURITY_SDS:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_UI_NUMBER_DESC_FORMAT:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_BASE_CONTAINERID:
                            {
                                // String properties are always stored, as string.Empty when the
                                // device lacks them, so these keys are present for every element
                                // read. SPDRP_CLASSGUID is in this group and is therefore kept as
                                // text, not as a Guid.
                                s = GetDevicePropertyString(devInfoSet, devInfoData, property);

                                //new dictionary object?
                                if (properties == null)
                                {
                                    properties = new Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object>();
                                }

                                properties.Add(property, s);
                                break;
                            }
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_COMPATIBLEIDS:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_UPPERFILTERS:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_LOWERFILTERS:
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_LOCATION_PATHS:
                            {
                                // Multi-string properties such as hardware IDs arrive as
                                // REG_MULTI_SZ bytes and are split into a List<string>. The entry
                                // is added only when both the read and the split succeed, so these
                                // keys may be absent.
                                buffer = null;
                                buffer = GetDeviceProperty(devInfoSet, devInfoData, property);

                                if (buffer != null)
                                {
                                    //get an array of unicode strings
                                    List<string> list = ConversionUtilities.ASCIIByteArrayToArrayOfUnicodeStrings(buffer);

                                    if(list != null)
                                    {
                                        //new dictionary object?
                                        if (properties == null)
                                        {
                                            properties = new Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object>();
                                        }

                                        properties.Add(property, list);
                                    }
                                }
                                break;
                            }
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICE_POWER_DATA:
                            {
                                //CM_POWER_DATA
                                buffer = GetDeviceProperty(devInfoSet, devInfoData, property);
                                if (buffer != null)
                                {
                                    // The byte array is pinned so its address stays fixed while
                                    // PtrToStructure copies it into a CM_POWER_DATA value. The
                                    // finally block frees the pin even if the copy throws, and a
                                    // failure only logs a warning and leaves this key out.
                                    GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                                    try
                                    {
                                        CM_POWER_DATA powerData = (CM_POWER_DATA)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(CM_POWER_DATA));

                                        //new dictionary object?
                                        if (properties == null)
                                        {
                                            properties = new Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object>();
                                        }

                                        properties.Add(property, powerData);
                                    }

                                    catch (Exception ex)
                                    {
                                        string warningMessage = string.Format(TaltaRenResources.SPDRPDEVICEPDATAFAILED, Utilities.__FUNCTION__, ex.Message);
                                        LogManager.GetCurrentClassLogger()?.Warn(warningMessage);
                                    }
                                    finally
                                    {
                                        handle.Free();
                                    }
                                }
                                break;
                            }
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_BUSTYPEGUID:
                            {
                                //Guid
                                buffer = GetDeviceProperty(devInfoSet, devInfoData, property);
                                if (buffer != null)
                                {
                                    // Same pin-and-copy pattern as the power data, copying the
                                    // start of the buffer as a Guid structure; a failure logs a
                                    // warning and leaves the key out.
                                    GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                                    try
                                    {
                                        Guid guid = (Guid)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Guid));

                                        //new dictionary object?
                                        if (properties == null)
                                        {
                                            properties = new Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object>();
                                        }

                                        properties.Add(property, guid);
                                    }

                                    catch (Exception ex)
                                    {
                                        string warningMessage = string.Format(TaltaRenResources.SPDRBUSTYPEGUIDFAILED, Utilities.__FUNCTION__, ex.Message);
                                        LogManager.GetCurrentClassLogger()?.Warn(warningMessage);
                                    }
                                    finally
                                    {
                                        handle.Free();
                                    }

                                }
                                break;
                            }
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_SECURITY:
                            {
                                //SECURITY_DESCRIPTOR
                                buffer = GetDeviceProperty(devInfoSet, devInfoData, property);
                                if (buffer != null)
                                {
                                    GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                                    
                                    try
                                    {
                                        // Copies the start of the buffer into a
                                        // SECURITY_DESCRIPTOR structure; of its fields, the dump
                                        // methods print only Revision.
                                        SECURITY_DESCRIPTOR descriptor = (SECURITY_DESCRIPTOR)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(SECURITY_DESCRIPTOR));

                                        //new dictionary object?
                                        if (properties == null)
                                        {
                                            properties = new Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object>();
                                        }

                                        properties.Add(property, descriptor);
                                    }

                                    catch (Exception ex)
                                    {
                                        string warningMessage = string.Format(TaltaRenResources.SPDRSECFAILED, Utilities.__FUNCTION__, ex.Message);
                                        LogManager.GetCurrentClassLogger()?.Warn(warningMessage);
                                    }
                                    finally
                                    {
                                        handle.Free();
                                    }

                                }
                                break;
                            }
                        case HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_CUSTOM_STATUS:
                            {
                                //This is combination query - take both SPDRP_CUSTOM_STATUS and SPDRP_CUSTOM_STATUS_PROBLEMS under the SAME DN_nnn enumeration category
                                int status = 0;
                                int problem = 0;

                                // Status and problem come from the configuration manager by
                                // DevInst, not from the registry. The call's result is not
                                // checked, so both values are whatever the call leaves in status
                                // and problem, which start at 0.
                                HSWin32DeviceMgmt.CM_Get_DevNode_Status(ref status, ref problem, devInfoData.DevInst, 0);

                                //new dictionary object?
                                if (properties == null)
                                {
                                    properties = new Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object>();
                                }

                                properties.Add(property, (DNFLAGS)status);
                                // One case fills two keys. The problem is a CM_PROB_* number, not
                                // flags, so it is kept as a uint and the dump methods print the
                                // number itself.
                                properties.Add(HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_CUSTOM_STATUS_PROBLEMS, (uint)problem);

                                break;
                            }
                    }
                }
            }

            catch (Exception ex)
            {
                string errorMessage = string.Empty;
                // Same mapping as in GetPnPDevicePropertiesByDeviceID: an exact CommonException
                // keeps its own code, and anything else turns SUCCESS into EXCEPTION.
                if (ex.GetType() == typeof(CommonException))
                {
                    //case CommonException
                    returnCode = (ex as CommonException).returnCode;
                    errorMessage = "Common Exception occurred - " + ex.Message;
                }
                else
                {
                    //other cases
                    if (returnCode == CommonReturnCode.SUCCESS)
                    {
                        returnCode = CommonReturnCode.EXCEPTION;
                    }
                    errorMessage = "Exception occurred - " + ex.Message + ".";
                }
                LogManager.GetCurrentClassLogger()?.Error(errorMessage);
            }

            return returnCode;
        }


        /// <summary>
        /// Writes each entry to the console and picks the layout by the value's exact runtime type;
        /// a value of any other type is skipped without output. A null dictionary prints nothing.
        /// Any exception, such as a null value reaching GetType, stops the listing at that entry
        /// and is only logged.
        /// </summary>
        public static void DumpProperties(ref Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object> properties)
        {
            try
            {
                if (properties == null)
                {
                    return;
                }

                foreach (KeyValuePair<HSSetupDiGetDeviceRegistryPropertyEnum, object> pair in properties)
                {
                    //single item - strings
                    if(pair.Value.GetType() == typeof(string) || pair.Value.GetType() == typeof(uint) || pair.Value.GetType() == typeof(Guid))
                    {
                        Console.WriteLine(string.Format("{0} : {1}", pair.Key.ToStringValue(), pair.Value));
                    }
                    else if(pair.Value.GetType() == typeof(List<string>))
                    {
                        Console.WriteLine(pair.Key.ToStringValue() + " :");
                        List<string> list = (List<string>)pair.Value;
                        if(list != null)
                        {
                            foreach(string str in list)
                            {
                                Console.WriteLine("\t" + str);
                            }
                        }
                    }

                    else if (pair.Value.GetType() == typeof(CM_DRP_INSTALL_STATE))
                    {
                        // Enum and flag values go through Utilities.enumerationToString, so they
                        // appear as names rather than bare numbers.
                        Console.WriteLine(pair.Key.ToStringValue() + " : " + Utilities.enumerationToString<CM_DRP_INSTALL_STATE>((CM_DRP_INSTALL_STATE)pair.Value));
                    }

                    else if (pair.Value.GetType() == typeof(SPDRP_CAPABILITIES))
                    {
                        Console.WriteLine(pair.Key.ToStringValue() + " : ");
                        Console.WriteLine("\t" + Utilities.enumerationToString<SPDRP_CAPABILITIES>((SPDRP_CAPABILITIES)pair.Value));
                    }

                    else if (pair.Value.GetType() == typeof(SECURITY_DESCRIPTOR))
                    {
                        SECURITY_DESCRIPTOR securityDescriptor = (SECURITY_DESCRIPTOR)pair.Value;

                        Console.WriteLine(pair.Key.ToStringValue() + " :");
                        // Only Revision is printed, as an int, followed by a fixed notice; the
                        // remaining descriptor fields are not rendered.
                        Console.WriteLine(string.Format("\tRevision: {0}", (int)securityDescriptor.Revision));

                        Console.WriteLine(string.Format("\tWarning: Securitydescriptor output not fully supported"));
                    }
                    else if (pair.Value.GetType() == typeof(CM_POWER_DATA))
                    {
                        CM_POWER_DATA pwrData = (CM_POWER_DATA)pair.Value;

                        Console.WriteLine(pair.Key.ToStringValue() + " :");
                        Console.WriteLine(string.Format("\tCapabilities: {0}", pwrData.PD_Capabilities));
                        Console.WriteLine(string.Format("\tD1 Latency: {0}", pwrData.PD_D1Latency));
                        Console.WriteLine(string.Format("\tD2 Latency: {0}", pwrData.PD_D2Latency));
                        Console.WriteLine(string.Format("\tD3 Latency: {0}", pwrData.PD_D3Latency));
                        Console.WriteLine(string.Format("\tDeepest System Wake: {0}", pwrData.PD_DeepestSystemWake));
                        Console.WriteLine(string.Format("\tMost Recent Power State: {0}", pwrData.PD_MostRecentPowerState));

                        Console.WriteLine(string.Format("\tPower State Mapping: "));
                        // Lists the mapping element by element, one DEVICE_POWER_STATE per line,
                        // in array order.
                        foreach (DEVICE_POWER_STATE state in pwrData.PD_PowerStateMapping)
                        {
                            Console.WriteLine(string.Format("\t\t{0}", state));
                        }

                        Console.WriteLine(string.Format("\tSize: {0}", pwrData.PD_Size));

                    }
                    else if (pair.Value.GetType() == typeof(DNFLAGS))
                    {
                        // The status entry lands here; the problem number is a uint and is
                        // printed with the single values above.
                        Console.WriteLine(pair.Key.ToStringValue() + " : " + Utilities.enumerationToString<DNFLAGS>((DNFLAGS)pair.Value));
                    }
                }
            }

            catch (Exception ex)
            {
                string errorMessage = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMessage);
            }
        }

        /// <summary>
        /// Builds the same layout as DumpProperties into one string, with each line ending in "\n".
        /// A null dictionary, one with no entries of a known type, or any exception gives
        /// string.Empty. On an exception the builder is cleared first, so partial text is never
        /// returned.
        /// </summary>
        public static string DumpPropertiesToString(ref Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object> properties)
        {
            StringBuilder strBuilder = new StringBuilder();

            try
            {
                if (properties == null)
                {
                    return string.Empty;
                }

                foreach (KeyValuePair<HSSetupDiGetDeviceRegistryPropertyEnum, object> pair in properties)
                {
                    //single item - strings
                    if (pair.Value.GetType() == typeof(string) || pair.Value.GetType() == typeof(uint) || pair.Value.GetType() == typeof(Guid))
                    {
                        strBuilder.AppendFormat("{0} : {1}\n", pair.Key.ToStringValue(), pair.Value);
                    }
                    else if (pair.Value.GetType() == typeof(List<string>))
                    {
                        strBuilder.AppendFormat(pair.Key.ToStringValue() + " :\n");
                        List<string> list = (List<string>)pair.Value;
                        if (list != null)
                        {
                            foreach (string str in list)
                            {
                                strBuilder.Append("\t" + str + "\n");
                            }
                        }
                    }

                    else if (pair.Value.GetType() == typeof(CM_DRP_INSTALL_STATE))
                    {
                        strBuilder.AppendFormat(pair.Key.ToStringValue() + " : " + Utilities.enumerationToString<CM_DRP_INSTALL_STATE>((CM_DRP_INSTALL_STATE)pair.Value) + "\n");
                    }

                    else if (pair.Value.GetType() == typeof(SPDRP_CAPABILITIES))
                    {
                        strBuilder.AppendFormat(pair.Key.ToStringValue() + " :\n");
                        // Capabilities get their own indented line under the key, while install
                        // state and DNFLAGS stay on the key's line.
                        strBuilder.AppendFormat("\t" + Utilities.enumerationToString<SPDRP_CAPABILITIES>((SPDRP_CAPABILITIES)pair.Value) + "\n");
                    }

                    else if (pair.Value.GetType() == typeof(SECURITY_DESCRIPTOR))
                    {
                        SECURITY_DESCRIPTOR securityDescriptor = (SECURITY_DESCRIPTOR)pair.Value;

                        strBuilder.AppendFormat(pair.Key.ToStringValue() + " :\n");
                        strBuilder.AppendFormat(string.Format("\tRevision: {0}\n", (int)securityDescriptor.Revision));

                        strBuilder.AppendFormat(string.Format("\tWarning: Securitydescriptor output not fully supported\n"));
                    }
                    else if (pair.Value.GetType() == typeof(CM_POWER_DATA))
                    {
                        CM_POWER_DATA pwrData = (CM_POWER_DATA)pair.Value;

                        strBuilder.AppendFormat(pair.Key.ToStringValue() + " :\n");
                        strBuilder.AppendFormat(string.Format("\tCapabilities: {0}\n", pwrData.PD_Capabilities));
                        strBuilder.AppendFormat(string.Format("\tD1 Latency: {0}\n", pwrData.PD_D1Latency));
                        strBuilder.AppendFormat(string.Format("\tD2 Latency: {0}\n", pwrData.PD_D2Latency));
                        strBuilder.AppendFormat(string.Format("\tD3 Latency: {0}\n", pwrData.PD_D3Latency));
                        strBuilder.AppendFormat(string.Format("\tDeepest System Wake: {0}\n", pwrData.PD_DeepestSystemWake));
                        strBuilder.AppendFormat(string.Format("\tMost Recent Power State: {0}\n", pwrData.PD_MostRecentPowerState));

                        strBuilder.AppendFormat(string.Format("\tPower State Mapping:\n"));
                        // Same element-by-element listing as in DumpProperties, each state on its
                        // own double-indented line.
                        foreach (DEVICE_POWER_STATE state in pwrData.PD_PowerStateMapping)
                        {
                            strBuilder.AppendFormat(string.Format("\t\t{0}\n", state));
                        }

                        strBuilder.AppendFormat(string.Format("\tSize: {0}\n", pwrData.PD_Size));

                    }
                    else if (pair.Value.GetType() == typeof(DNFLAGS))
                    {
                        strBuilder.AppendFormat(pair.Key.ToStringValue() + " : " + Utilities.enumerationToString<DNFLAGS>((DNFLAGS)pair.Value) + "\n");
                    }
                }
            }

            catch (Exception ex)
            {
                strBuilder.Clear();
                string errorMessage = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMessage);
            }

            // Length 0 means no entry matched a known type or the builder was cleared after an
            // exception; both cases return string.Empty.
            if(strBuilder.Length > 0)
            {
                return strBuilder.ToString();
            }
            else
            {
                return string.Empty;
            }
        }


        #endregion Public Methods
    }
}
