/*
 * Serves as an abstract registry of SCardCppDll instances keyed by a unique ID. Derived classes
 * fill SmartCardDLLs in Initialize, and GetSmartCardDll reads the registry under Guard.
 */
namespace GARRADEX.CardCAPICSP
{
    using System;
    using System.Collections.Generic;
    using TaltaRen;


    public abstract class SCardDllContainer
    {
        protected Dictionary<string, SCardCppDll> SmartCardDLLs;
        protected bool Is64Bit;
        public abstract int Initialize();

        protected object Guard = new object();

        public SCardDllContainer()
        {
            SmartCardDLLs = new Dictionary<string, SCardCppDll>();
            // The process bitness is captured once, at construction.
            Is64Bit = Utilities.Is64BitProcess;
        }

        /// <summary>
        /// An unknown ID returns null after a console line. A null ID makes ContainsKey throw
        /// ArgumentNullException, which propagates to the caller.
        /// </summary>
        public SCardCppDll GetSmartCardDll(string uniqueID)
        {
            lock (Guard)
            {
                if (SmartCardDLLs != null && SmartCardDLLs.ContainsKey(uniqueID))
                {
                    return SmartCardDLLs[uniqueID];
                }

                Console.WriteLine("TODO - LOGGING OF ERROR");

                return null;
            }
        }
    }
}
