using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace TaltaRen
{
    /// <summary>
    /// Reference: Ready to use class to manipulate unmanged memory from Microsoft (https://msdn.microsoft.com/en-us/library/system.runtime.interopservices.marshal(v=vs.110).aspx)
    /// </summary>
    public static class UnmanagedMemoryUtils
    {
        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count); // do not change IntPtr to nint (since .net standard used in this shared lib)

        /// <summary>
        /// Allocate memory for a module
        /// </summary>
        /// <param name="size">size of the memory to be allocated</param>
        /// <returns>a pointer to the first byte of the memory - that means use this pointer as the handle for this allocated memory</returns>
        public static IntPtr AllocateMemory(int size) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var memoryBlock = IntPtr.Zero;  // do not change IntPtr to nint (since .net standard used in this shared lib)
            try
            {
                if (size <= 0)
                {
                    throw new CommonException(TaltaRenResources.SIZELESSTHANOREQUALZERO, CommonReturnCode.INVALID_SIZE);
                }

                memoryBlock = Marshal.AllocHGlobal(size);
                WriteToMemoryBlock(memoryBlock, size, new byte[size]); // clear the memory

            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
                memoryBlock = IntPtr.Zero;   // do not change IntPtr to nint (since .net standard used in this shared lib)
            }

            return memoryBlock;
        }

        /// <summary>
        /// Free an allocated memory, must allocated via AllocMemoryBlock
        /// </summary>
        /// <param name="memoryBlock">the memory block (must allocated via AllocMemoryBlock)</param>
        public static void FreeMemory(ref IntPtr memoryBlock) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            try
            {
                if (memoryBlock != IntPtr.Zero)  // do not change IntPtr to nint (since .net standard used in this shared lib)
                {
                    Marshal.FreeHGlobal(memoryBlock);
                    memoryBlock = IntPtr.Zero;  // do not change IntPtr to nint (since .net standard used in this shared lib)
                }
            }
            catch (Exception e)
            {
                var error = "Exception occurred - " + e.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(error);
            }
        }

        /// <summary>
        /// Free the memory at the memory block
        /// </summary>
        /// <param name="memoryBlock">pointer to the memory block to be freed</param>
        public static void FreeMemory(IntPtr memoryBlock) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            try
            {
                if (memoryBlock != IntPtr.Zero) // do not change IntPtr to nint (since .net standard used in this shared lib)
                {
                    Marshal.FreeHGlobal(memoryBlock);
                }
            }
            catch (Exception e)
            {
                var error = "Exception occurred - " + e.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(error);
            }
        }

        /// <summary>
        /// Get the size of a struct type, evaluated by Marshal
        /// </summary>
        /// <param name="structureType">struct type</param>
        /// <returns>size of struct in bytes</returns>
        public static int SizeOfType(Type structureType)
        {
            var ret = 0;

            try
            {
                if (structureType == null)
                {
                    throw new CommonException(TaltaRenResources.INVALIDSTRUCTTYPEARG, CommonReturnCode.INVALID_ARG);
                }

                ret = Marshal.SizeOf(structureType);
            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
                ret = -1;
            }

            return ret;
        }

        /// <summary>
        /// Write content (byte[]) to the memory block
        /// </summary>
        /// <param name="memoryBlock">memory block obtained via AllocMemoryBlock</param>
        /// <param name="allocdSize">memory size when allocated by AllocMemoryBlock</param>
        /// <param name="content">content to be written to the memory block</param>
        /// <returns>true if succeed, otherwise return false</returns>
        public static bool WriteToMemoryBlock(IntPtr memoryBlock, int allocdSize, byte[] content) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = false;

            try
            {
                if (memoryBlock == IntPtr.Zero || content == null) // do not change IntPtr to nint (since .net standard used in this shared lib)
                {
                    throw new CommonException(CommonReturnCode.INVALID_ARG);
                }

                if (allocdSize < content.Length)
                {
                    throw new CommonException(string.Format(TaltaRenResources.NOTENOUGHMEMSPACEFORCONTENT,
                                                            allocdSize,
                                                            content.Length),
                                              CommonReturnCode.NOT_ENOUGH_ALLOCD_MEM);
                }

                Marshal.Copy(content,
                             0,
                             memoryBlock,
                             content.Length);

                ret = true;
            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Write content (object) to the memory block
        /// </summary>
        /// <param name="memoryBlock">memory block obtained via AllocMemoryBlock</param>
        /// <param name="allocdSize">memory size when allocated by AllocMemoryBlock</param>
        /// <param name="structure">structure content to be written to the memory block</param>
        /// <returns>true if succeed, otherwise return false</returns>
        public static bool WriteToMemoryBlock(IntPtr memoryBlock, int allocdSize, object structure) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = false;

            try
            {
                if (memoryBlock == IntPtr.Zero || structure == null) // do not change IntPtr to nint (since .net standard used in this shared lib)
                {
                    throw new CommonException(CommonReturnCode.INVALID_ARG);
                }

                if (allocdSize < SizeOfType(structure.GetType()))
                {
                    throw new CommonException(string.Format(TaltaRenResources.NOTENOUGHMEMSPACEFORCONTENT,
                                                            allocdSize,
                                                            SizeOfType(structure.GetType())),
                                              CommonReturnCode.NOT_ENOUGH_ALLOCD_MEM);
                }

                Marshal.StructureToPtr(structure,
                                        memoryBlock,
                                        false);

                ret = true;
            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Read the content of memory block and read it as byte array
        /// </summary>
        /// <param name="memoryBlock">memory block obtained via AllocMemoryBlock</param>
        /// <param name="size">size memory in bytes needed to be fetched from the memory block</param>
        /// <returns>the memory content</returns>
        public static byte[] ReadMemoryBlock(IntPtr memoryBlock, int size) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            byte[] ret = null;

            try
            {
                if (memoryBlock == IntPtr.Zero) // do not change IntPtr to nint (since .net standard used in this shared lib)
                {
                    throw new CommonException(TaltaRenResources.INVALIDMEMBLOCK, CommonReturnCode.INVALID_ARG);
                }
                if (size < 0)
                {
                    throw new CommonException(TaltaRenResources.SIZELESSTHANOREQUALZERO, CommonReturnCode.INVALID_SIZE);
                }

                var data = new byte[size];
                Marshal.Copy(memoryBlock,
                                data,
                                0,
                                size);

                ret = data;
            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Read the content of memory block and read it as object
        /// </summary>
        /// <param name="memoryBlock">memory block obtained via AllocMemoryBlock</param>
        /// <param name="structureType">type of structure to read from memory block</param>
        /// <returns>the structure or null</returns>
        public static object ReadMemoryBlock(IntPtr memoryBlock, Type structureType) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            object ret = null;

            try
            {
                if (memoryBlock == IntPtr.Zero) // do not change IntPtr to nint (since .net standard used in this shared lib)
                {
                    throw new CommonException(TaltaRenResources.INVALIDMEMBLOCK, CommonReturnCode.INVALID_ARG);
                }
                if (structureType == null)
                {
                    throw new CommonException(TaltaRenResources.INVALIDSTRUCTTYPE, CommonReturnCode.INVALID_ARG);
                }

                ret = Marshal.PtrToStructure(memoryBlock,
                                                structureType);
            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Read the content of memory block and read it as object
        /// </summary>
        /// <param name="memoryBlock">memory block obtained via AllocMemoryBlock</param>
        /// <param name="structure">structure object to be filled with the content found in memory block</param>
        /// <returns>true if succeed, otherwise return false</returns>
        public static bool ReadMemoryBlock(IntPtr memoryBlock, object structure) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = false;

            try
            {
                if (memoryBlock == IntPtr.Zero) // do not change IntPtr to nint (since .net standard used in this shared lib)
                {
                    throw new CommonException(TaltaRenResources.INVALIDMEMBLOCK, CommonReturnCode.INVALID_ARG);
                }
                if (structure == null)
                {
                    throw new CommonException(TaltaRenResources.INVALIDSTRUCTOBJ, CommonReturnCode.INVALID_ARG);
                }


                Marshal.PtrToStructure(memoryBlock,
                                        structure);

                ret = true;
            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// convert a C pointer type of string to array of strings assume that the string is separated by every NULL / '\0' character
        /// </summary>
        /// <param name="managedPtr">a C pointer type of string to convert</param>
        /// <param name="ptrArraySize">number of pointer variables to be performed (negative value indicates that this value is not used)</param>
        /// <param name="outStrings">the resulted array of strings</param>
        /// <returns>status of execution</returns>
        public static CommonReturnCode IntPtrOfCPtrPtrToStringArray(IntPtr managedPtr, int ptrArraySize, out List<string> outStrings) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = CommonReturnCode.SUCCESS;
            var unmanagedPtr = IntPtr.Zero;     // do not change IntPtr to nint (since .net standard used in this shared lib)
            var stop = false;
            uint i = 0;
            string deviceStr = null;

            outStrings = null;

            try
            {
                if (managedPtr == IntPtr.Zero)   // do not change IntPtr to nint (since .net standard used in this shared lib)
                {

                    throw new CommonException(TaltaRenResources.INTPTRINVALID, CommonReturnCode.INVALID_MEM);
                }
                if (ptrArraySize == 0)
                {
                    throw new CommonException(TaltaRenResources.SIZELESSTHANOREQUALZERO, CommonReturnCode.INVALID_SIZE);
                }

                do
                {
                    if (Environment.Is64BitProcess)
                    {
                        unmanagedPtr = new IntPtr(Marshal.ReadInt64(new IntPtr(managedPtr.ToInt64() + (i * IntPtr.Size))));
                    }
                    else
                    {
                        unmanagedPtr = new IntPtr(Marshal.ReadInt32(new IntPtr(managedPtr.ToInt32() + (i * IntPtr.Size))));
                    }
                    deviceStr = Marshal.PtrToStringAnsi(unmanagedPtr);

                    if (deviceStr != null)
                    {
                        if (outStrings == null)
                        {
                            outStrings = new List<string>();
                        }
                        outStrings.Add(deviceStr);
                    }
                    i++;

                    if ((deviceStr == null) || ((ptrArraySize > -1) && (i >= ptrArraySize)))
                    {
                        stop = true;
                    }
                } while (!stop);
            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
                if (outStrings != null)
                {
                    outStrings.Clear();
                }
                outStrings = null;
            }

            return ret;
        }

        public static CommonReturnCode IntPtrToString(IntPtr memPtr, out string outString) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = CommonReturnCode.SUCCESS;
            var resp = string.Empty;

            try
            {
                resp = Marshal.PtrToStringAnsi(memPtr);
            }
            catch (Exception e)
            {
                string error;
                resp = string.Empty;
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
            }
            finally
            {
                outString = resp;
            }

            return ret;
        }

        public static CommonReturnCode IntPtrToString(IntPtr memPtr, int memSz, out string outString) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = CommonReturnCode.SUCCESS;
            var resp = string.Empty;

            try
            {
                resp = Marshal.PtrToStringAnsi(memPtr, memSz);
            }
            catch (Exception e)
            {
                string error;
                resp = string.Empty;
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
            }
            finally
            {
                outString = resp;
            }

            return ret;
        }

        /// <summary>
        /// Convert a byte array to pointer IntPtr
        /// </summary>
        /// <param name="inData"></param>
        /// <param name="inDataSz"></param>
        /// <param name="outMemPtr"></param>
        /// <returns></returns>
        public static CommonReturnCode ByteArrayToIntPtr(byte[] inData, int inDataSz, ref IntPtr outMemPtr) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = CommonReturnCode.SUCCESS;
            var resp = IntPtr.Zero;     // do not change IntPtr to nint (since .net standard used in this shared lib)

            try
            {
                if (inData == null || inData.Length == 0)
                {
                    throw new CommonException("InData is invalid", CommonReturnCode.INVALID_ARG);
                }
                if (inDataSz == 0 || inDataSz > inData.Length)
                {
                    throw new CommonException("InData size is invalid", CommonReturnCode.INVALID_ARG);
                }

                resp = Marshal.AllocHGlobal(inDataSz);
                Marshal.Copy(inData, 0, resp, inDataSz);
            }
            catch (Exception e)
            {
                string error;
                resp = IntPtr.Zero;     // do not change IntPtr to nint (since .net standard used in this shared lib)
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
            }
            finally
            {
                outMemPtr = resp;
            }

            return ret;
        }

        /// <summary>
        /// Convert byte array to IntPtr
        /// </summary>
        /// <param name="inData"></param>
        /// <returns></returns>
        public static IntPtr ByteArrayToIntPtr(byte[] inData, int inDataSz) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var resp = IntPtr.Zero;     // do not change IntPtr to nint (since .net standard used in this shared lib)
            var ret = ByteArrayToIntPtr(inData, inDataSz, ref resp);

            return resp;
        }

        /// <summary>
        /// Convert IntPtr to byte array
        /// </summary>
        /// <param name="memPtr"></param>
        /// <param name="outByteArray"></param>
        /// <returns></returns>
        public static CommonReturnCode IntPtrToByteArray(IntPtr memPtr, int memSz, out byte[] outByteArray) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = CommonReturnCode.SUCCESS;
            var resp = new byte[] { };

            outByteArray = null;

            try
            {
                if (memPtr == IntPtr.Zero) // do not change IntPtr to nint (since .net standard used in this shared lib)
                {
                    throw new CommonException("IntPtr is invalid", CommonReturnCode.INVALID_ARG);
                }
                if (memSz == 0)
                {
                    throw new CommonException("Memory size is invalid", CommonReturnCode.INVALID_ARG);
                }

                resp = new Byte[memSz];
                Marshal.Copy(memPtr, resp, 0, memSz);
            }
            catch (Exception e)
            {
                string error;
                resp = null;
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
            }
            finally
            {
                outByteArray = resp;
            }

            return ret;
        }

        /// <summary>
        /// Convert IntPtr to byte array
        /// </summary>
        /// <param name="memPtr"></param>
        /// <returns></returns>
        public static byte[] IntPtrToByteArray(IntPtr memPtr, int memSz) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            byte[] resp = null;
            var ret = IntPtrToByteArray(memPtr, memSz, out resp);

            return resp;
        }

        /// <summary>
        /// Convert a structure to IntPtr
        /// REMEMBER: need to free memory
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="inStruct"></param>
        /// <param name="outPtr"></param>
        /// <returns></returns>
        public static CommonReturnCode StructureToIntPtr<T>(T inStruct, ref IntPtr outPtr) where T : struct // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = CommonReturnCode.SUCCESS;
            var resp = IntPtr.Zero; // do not change IntPtr to nint (since .net standard used in this shared lib)

            try
            {
                // init resp
                resp = Marshal.AllocHGlobal(Marshal.SizeOf(inStruct)); // resp size = size of response

                // copy inStruct to resp
                Marshal.StructureToPtr(
                    inStruct,                   // struct data
                    resp,                       // resp buffer
                    false);                     // do not free previous data in resp buffer

            }
            catch (Exception e)
            {
                string error;
                resp = IntPtr.Zero;
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
            }
            finally
            {
                outPtr = resp;  // output pointer of resp
            }

            return ret;
        }

        /// <summary>
        /// Convert a structure to IntPtr
        /// REMEMBER: need to free memory
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="inStruct"></param>
        /// <returns></returns>
        public static IntPtr StructureToIntPtr<T>(T inStruct) where T : struct // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var resp = IntPtr.Zero;     // do not change IntPtr to nint (since .net standard used in this shared lib)
            var ret = StructureToIntPtr(inStruct, ref resp);

            return resp;
        }

        /// <summary>
        /// convert structure object to byte array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="outData"></param>
        /// <returns></returns>
        public static CommonReturnCode StructureToByteArray<T>(T inStruct, out byte[] outData) where T : struct // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = CommonReturnCode.SUCCESS;
            var resp = new byte[] { };
            var respPt = IntPtr.Zero;   // do not change IntPtr to nint (since .net standard used in this shared lib)

            try
            {
                var structSz = Marshal.SizeOf(inStruct);
                resp = new byte[structSz];
                respPt = Marshal.AllocHGlobal(structSz);
                Marshal.StructureToPtr(inStruct, respPt, false);
                Marshal.Copy(respPt, resp, 0, structSz);
            }
            catch (Exception e)
            {
                string error;
                resp = null;
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
            }
            finally
            {
                if (respPt != IntPtr.Zero)  // do not change IntPtr to nint (since .net standard used in this shared lib)
                {
                    Marshal.FreeHGlobal(respPt);
                }

                outData = resp;
            }

            return ret;
        }

        /// <summary>
        /// byte array to T object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="outResp"></param>
        /// <returns></returns>
        public static CommonReturnCode ByteArrayToStructure<T>(byte[] data, out T outResp) where T : struct
        {
            var ret = CommonReturnCode.SUCCESS;
            GCHandle? handle = null;
            var resp = new T();

            try
            {
                handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                IntPtr? rawData = handle?.AddrOfPinnedObject();
                resp = (T)Marshal.PtrToStructure(rawData.Value, typeof(T));
            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
            }
            finally
            {
                outResp = resp;
                if (handle != null && handle.HasValue)
                {
                    handle?.Free();
                }
            }

            return ret;
        }

        /// <summary>
        /// Convert Array to IntPtr
        /// REMEMBER: need to free memory
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="itemArray"></param>
        /// <param name="outPtr"></param>
        /// <returns></returns>
        public static CommonReturnCode ArrayToIntPtr<T>(T[] itemArray, out IntPtr outPtr) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = CommonReturnCode.SUCCESS;
            var memPtr = IntPtr.Zero; // do not change IntPtr to nint (since .net standard used in this shared lib)

            try
            {
                var basePtr = AllocateMemory(Marshal.SizeOf(typeof(T)) * itemArray.Length);  // do not change IntPtr to nint (since .net standard used in this shared lib)

                // Copy the array to unmanaged memory.
                var pointer = new IntPtr(basePtr.ToInt64());  // do not change IntPtr to nint (since .net standard used in this shared lib)
                var numBytesToCopy = Marshal.SizeOf(typeof(T));
                for (var i = 0; i < itemArray.Length; i++)
                {
                    Marshal.StructureToPtr(itemArray[i], pointer, false);
                    pointer = new IntPtr(pointer.ToInt64() + numBytesToCopy);
                }

                memPtr = basePtr;
            }
            catch (Exception e)
            {
                string error;
                memPtr = IntPtr.Zero;
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
            }
            finally
            {
                outPtr = memPtr;
            }

            return ret;
        }

        /// <summary>
        /// Convert Array to IntPtr
        /// REMEMBER: need to free memory
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="itemArray"></param>
        /// <param name="outPtr"></param>
        /// <returns></returns>
        public static IntPtr ArrayToIntPtr<T>(T[] itemArray) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var outPtr = IntPtr.Zero;  // do not change IntPtr to nint (since .net standard used in this shared lib)
            var ret = ArrayToIntPtr(itemArray, out outPtr);

            return outPtr;
        }

        /// <summary>
        /// Convert an array at unmanaged memory to managed memory (array)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="unmanagedArray"></param>
        /// <param name="length"></param>
        /// <param name="outArray"></param>
        /// <returns></returns>
        public static CommonReturnCode IntPtrToArray<T>(IntPtr unmanagedArray, int length, out T[] outArray) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = CommonReturnCode.SUCCESS;
            var outRes = default(T[]);
            try
            {
                var size = Marshal.SizeOf(typeof(T));
                outRes = new T[length];

                for (var i = 0; i < length; i++)
                {
                    var ins = new IntPtr(unmanagedArray.ToInt64() + (i * size));
                    outRes[i] = Marshal.PtrToStructure<T>(ins);
                }
            }
            catch (Exception e)
            {
                string error;
                if (e.GetType() == typeof(CommonException))
                {
                    ret = ((CommonException)e).returnCode;
                    error = "Common Exception occurred - " + e.Message;
                }
                else
                {
                    if (ret == 0) // no error code (exception raised by system, not by this library) -> mask error code with general exception value
                    {
                        ret = CommonReturnCode.EXCEPTION; // general exception
                    }
                    error = "Exception occurred - " + e.Message + ".";
                }

                LogManager.GetCurrentClassLogger()?.Error(error);
            }
            finally
            {
                outArray = outRes;
            }

            return ret;
        }

        /// <summary>
        /// Convert an array at unmanaged memory to managed memory (array)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="unmanagedArray"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static T[] IntPtrToArray<T>(IntPtr itemArray, int length) // do not change IntPtr to nint (since .net standard used in this shared lib)
        {
            var ret = IntPtrToArray(itemArray, length, out T[] outRes);

            return outRes;
        }


    }
}
