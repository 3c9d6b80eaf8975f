using System;
using System.Runtime.InteropServices;

namespace TaltaRen
{
    /// <summary>
    /// One element of a device information set (setupapi.h SP_DEVINFO_DATA).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVINFO_DATA
    {
        public int cbSize;
        public Guid ClassGuid;
        public uint DevInst;
        public UIntPtr Reserved;
    }

    /// <summary>
    /// The device registry properties (setupapi.h SPDRP_*) that HSSetupAPI reads, plus two custom
    /// entries, outside the SPDRP range, for the devnode status and problem number.
    /// </summary>
    public enum HSSetupDiGetDeviceRegistryPropertyEnum : uint
    {
        [StringValue("Device Description")]
        SPDRP_DEVICEDESC = 0x00000000,
        [StringValue("Hardware IDs")]
        SPDRP_HARDWAREID = 0x00000001,
        [StringValue("Compatible IDs")]
        SPDRP_COMPATIBLEIDS = 0x00000002,
        [StringValue("Service")]
        SPDRP_SERVICE = 0x00000004,
        [StringValue("Class")]
        SPDRP_CLASS = 0x00000007,
        [StringValue("Class GUID")]
        SPDRP_CLASSGUID = 0x00000008,
        [StringValue("Driver")]
        SPDRP_DRIVER = 0x00000009,
        [StringValue("Config Flags")]
        SPDRP_CONFIGFLAGS = 0x0000000A,
        [StringValue("Manufacturer")]
        SPDRP_MFG = 0x0000000B,
        [StringValue("Friendly Name")]
        SPDRP_FRIENDLYNAME = 0x0000000C,
        [StringValue("Location Information")]
        SPDRP_LOCATION_INFORMATION = 0x0000000D,
        [StringValue("Physical Device Object Name")]
        SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E,
        [StringValue("Capabilities")]
        SPDRP_CAPABILITIES = 0x0000000F,
        [StringValue("UI Number")]
        SPDRP_UI_NUMBER = 0x00000010,
        [StringValue("Upper Filters")]
        SPDRP_UPPERFILTERS = 0x00000011,
        [StringValue("Lower Filters")]
        SPDRP_LOWERFILTERS = 0x00000012,
        [StringValue("Bus Type GUID")]
        SPDRP_BUSTYPEGUID = 0x00000013,
        [StringValue("Legacy Bus Type")]
        SPDRP_LEGACYBUSTYPE = 0x00000014,
        [StringValue("Bus Number")]
        SPDRP_BUSNUMBER = 0x00000015,
        [StringValue("Enumerator Name")]
        SPDRP_ENUMERATOR_NAME = 0x00000016,
        [StringValue("Security")]
        SPDRP_SECURITY = 0x00000017,
        [StringValue("Security SDS")]
        SPDRP_SECURITY_SDS = 0x00000018,
        [StringValue("Device Type")]
        SPDRP_DEVTYPE = 0x00000019,
        [StringValue("Exclusive")]
        SPDRP_EXCLUSIVE = 0x0000001A,
        [StringValue("Characteristics")]
        SPDRP_CHARACTERISTICS = 0x0000001B,
        [StringValue("Address")]
        SPDRP_ADDRESS = 0x0000001C,
        [StringValue("UI Number Description Format")]
        SPDRP_UI_NUMBER_DESC_FORMAT = 0x0000001D,
        [StringValue("Device Power Data")]
        SPDRP_DEVICE_POWER_DATA = 0x0000001E,
        [StringValue("Removal Policy")]
        SPDRP_REMOVAL_POLICY = 0x0000001F,
        [StringValue("Removal Policy Hardware Default")]
        SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x00000020,
        [StringValue("Removal Policy Override")]
        SPDRP_REMOVAL_POLICY_OVERRIDE = 0x00000021,
        [StringValue("Install State")]
        SPDRP_INSTALL_STATE = 0x00000022,
        [StringValue("Location Paths")]
        SPDRP_LOCATION_PATHS = 0x00000023,
        [StringValue("Base Container ID")]
        SPDRP_BASE_CONTAINERID = 0x00000024,
        [StringValue("Status")]
        SPDRP_CUSTOM_STATUS = 0x00001000,
        [StringValue("Status Problems")]
        SPDRP_CUSTOM_STATUS_PROBLEMS = 0x00001001
    }

    /// <summary>
    /// Device capabilities (cfgmgr32.h CM_DEVCAP_*).
    /// </summary>
    [Flags]
    public enum SPDRP_CAPABILITIES : uint
    {
        CM_DEVCAP_LOCKSUPPORTED = 0x00000001,
        CM_DEVCAP_EJECTSUPPORTED = 0x00000002,
        CM_DEVCAP_REMOVABLE = 0x00000004,
        CM_DEVCAP_DOCKDEVICE = 0x00000008,
        CM_DEVCAP_UNIQUEID = 0x00000010,
        CM_DEVCAP_SILENTINSTALL = 0x00000020,
        CM_DEVCAP_RAWDEVICEOK = 0x00000040,
        CM_DEVCAP_SURPRISEREMOVALOK = 0x00000080,
        CM_DEVCAP_HARDWAREDISABLED = 0x00000100,
        CM_DEVCAP_NONDYNAMIC = 0x00000200,
        CM_DEVCAP_SECUREDEVICE = 0x00000400
    }

    /// <summary>
    /// Device install state (cfgmgr32.h CM_INSTALL_STATE_*).
    /// </summary>
    public enum CM_DRP_INSTALL_STATE : uint
    {
        CM_INSTALL_STATE_INSTALLED = 0,
        CM_INSTALL_STATE_NEEDS_REINSTALL = 1,
        CM_INSTALL_STATE_FAILED_INSTALL = 2,
        CM_INSTALL_STATE_FINISH_INSTALL = 3
    }

    public enum DEVICE_POWER_STATE
    {
        PowerDeviceUnspecified = 0,
        PowerDeviceD0,
        PowerDeviceD1,
        PowerDeviceD2,
        PowerDeviceD3,
        PowerDeviceMaximum
    }

    /// <summary>
    /// Device power data (cfgmgr32.h CM_POWER_DATA); PD_DeepestSystemWake is a SYSTEM_POWER_STATE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CM_POWER_DATA
    {
        public uint PD_Size;
        public DEVICE_POWER_STATE PD_MostRecentPowerState;
        public uint PD_Capabilities;
        public uint PD_D1Latency;
        public uint PD_D2Latency;
        public uint PD_D3Latency;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public DEVICE_POWER_STATE[] PD_PowerStateMapping;
        public uint PD_DeepestSystemWake;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_DESCRIPTOR
    {
        public byte Revision;
        public byte Sbz1;
        public ushort Control;
        public IntPtr Owner;
        public IntPtr Group;
        public IntPtr Sacl;
        public IntPtr Dacl;
    }

    /// <summary>
    /// Devnode status flags (cfg.h DN_*).
    /// </summary>
    [Flags]
    public enum DNFLAGS : uint
    {
        DN_ROOT_ENUMERATED = 0x00000001,
        DN_DRIVER_LOADED = 0x00000002,
        DN_ENUM_LOADED = 0x00000004,
        DN_STARTED = 0x00000008,
        DN_MANUAL = 0x00000010,
        DN_NEED_TO_ENUM = 0x00000020,
        DN_NOT_FIRST_TIME = 0x00000040,
        DN_HARDWARE_ENUM = 0x00000080,
        DN_LIAR = 0x00000100,
        DN_HAS_MARK = 0x00000200,
        DN_HAS_PROBLEM = 0x00000400,
        DN_FILTERED = 0x00000800,
        DN_MOVED = 0x00001000,
        DN_DISABLEABLE = 0x00002000,
        DN_REMOVABLE = 0x00004000,
        DN_PRIVATE_PROBLEM = 0x00008000,
        DN_MF_PARENT = 0x00010000,
        DN_MF_CHILD = 0x00020000,
        DN_WILL_BE_REMOVED = 0x00040000,
        DN_NOT_FIRST_TIMEE = 0x00080000,
        DN_STOP_FREE_RES = 0x00100000,
        DN_REBAL_CANDIDATE = 0x00200000,
        DN_BAD_PARTIAL = 0x00400000,
        DN_NT_ENUMERATOR = 0x00800000,
        DN_NT_DRIVER = 0x01000000,
        DN_NEEDS_LOCKING = 0x02000000,
        DN_ARM_WAKEUP = 0x04000000,
        DN_APM_ENUMERATOR = 0x08000000,
        DN_APM_DRIVER = 0x10000000,
        DN_SILENT_INSTALL = 0x20000000,
        DN_NO_SHOW_IN_DM = 0x40000000,
        DN_BOOT_LOG_PROB = 0x80000000
    }
}
