/*
 * Keeps an 8-bit status byte in a static BitArray. Each static Set method turns one bit on, and
 * STB packs the bits into a byte with index 0 as the lowest bit.
 */
using System.Collections;

namespace DALVIRA.SWManagers.SCPI
{
    class CommandTask
    {
        
    }
    
    class StatusSubsystem
    {
        /// <summary>
        /// Static and shared; no method here turns a bit off, so a bit stays set once raised.
        /// </summary>
        private static BitArray bitArray = new BitArray(8);

        public static byte STB
        {
            get
            {
                var bytes = new byte[1];
                // BitArray.CopyTo fills the byte from the lowest bit up, so SetErrorBit plus
                // SetDataReady give 4 + 16 = 20.
                bitArray.CopyTo(bytes, 0);
                return bytes[0];
            }
        }

        private StatusSubsystem()
        {
            // new BitArray(int) takes a length; one byte holds every status bit.
            bitArray = new BitArray(8);
        }

        #region SetMethods
        public static void SetErrorBit()
        {
            // Each setter changes bitArray only; STB is read from it.
            bitArray.Set(2, true);
        }
        
        public static void SetDataQuestionableSummary()
        {
            bitArray.Set(3, true);
        }

        public static void SetDataReady()
        {
            bitArray.Set(4, true);
        }

        public static void SetStandardEventSummary()
        {
            bitArray.Set(5, true);
        }

        public static void SetMasterSummaryStatus()
        {
            bitArray.Set(6, true);
        }

        public static void SetStandardOperationSummary()
        {
            bitArray.Set(7, true);
        }
        #endregion
    }
}
