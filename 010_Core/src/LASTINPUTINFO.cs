using System.Runtime.InteropServices;

namespace Core
{
    [StructLayout(LayoutKind.Sequential)]
    public struct LASTINPUTINFO
    {
        public uint CbSize;
        public uint DwTime;
    }
}
