using System.Collections;

namespace DALVIRA.SWManagers.SCPI
{
    class CommandTask
    {
        
    }
    
    /// <summary>
    /// Private constructor and all-static members, so this state is shared across the process.
    /// </summary>
    class StatusSubsystem
    {
        private static byte stb;
        private static BitArray bitArray;

        public static byte STB => stb;

        private StatusSubsystem()
        {
            stb = 0x00;
            // new BitArray(int) takes a length, so stb = 0 gives an empty array.
            bitArray = new BitArray(stb);
        }

        #region SetMethods
        public static void SetErrorBit()
        {
            // Each setter changes bitArray only; STB stays 0x00.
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
