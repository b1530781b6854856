/*
 * Sends sweep-control commands over SPI and keeps the sweep settings they depend on. Each command
 * method first copies its arguments into the static fields APCUsCommonRoutines.mSweepParameters
 * and mSweepSupportParameters. It then builds pages with PackCommand and sends them with PageSend.
 * Only if the send succeeds does it pass m_ResponsePage to UnpackCommand. Because those fields are
 * static, every instance shares one set of sweep settings, and the last call to write them decides
 * what is there. The usual order is NGSubspanSet, which may call NGSpanInit once per band, and
 * then repeated NGSubspanNextFreq calls that step through the subspan.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using KernelHelpers = Gamma.KernelHelpers;

namespace DALVIRA.HWManagers.APCUManager
{
    /// <summary>
    /// Adds the sweep commands to the SPI transport inherited from APCUsBySPI, and reports itself
    /// as artifact "apcus_by_spi_common" of type "apcu".
    /// </summary>
    public class APCUsBySPICommon : APCUsBySPI, IArtifact
    {
        /// <summary>
        /// Тип артефакта
        /// </summary>
        public string Type => "apcu";
        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        public string ID => "apcus_by_spi_common";
        /// <summary>
        /// Параметр конфигурации
        /// </summary>
        public string Parameter => "";
        /// <summary>
        /// Событие артефакта
        /// </summary>
        public event EventHandler OnArtifactEvent;
        /// <summary>
        /// Добавления делегата для обработки события артефакта
        /// </summary>
        /// <param name="_Delegate"></param>
        public void AddArtifactEventDelegate(Action<object, EventArgs> _Delegate) { }

        /// <summary>
        /// Stores pSweepParameters in the shared static copy and sends clNextfreq. It returns false
        /// when PageSend fails, and in that case the response is not unpacked.
        /// </summary>
        [MethodMark()] //команда NextFreq - следующая частота
        public bool NextFreq(APCUsCommonRoutines.sSweepParameters pSweepParameters)
        {
            Boolean l_RetVal = true;
            byte[][] l_CommandData = new byte[0][];
            APCUsCommonRoutines.mSweepParameters = pSweepParameters;
            this.PackCommand(APCUsCommonRoutines.eCommandList.clNextfreq, ref l_CommandData);
            // l_RetVal starts true, so PageSend always runs; m_ResponsePage and m_CUATSR are
            // instance fields that each send overwrites.
            l_RetVal = l_RetVal && this.PageSend(l_CommandData, ref m_ResponsePage, ref m_CUATSR);
            if (!l_RetVal)
            {
                Log.Error("SPI:Mode: ошибка выполнения команды NextFreq.");
            }
            else
            {
                // The response is unpacked only after a successful send, so a failed send leaves
                // whatever an earlier unpack produced.
                this.UnpackCommand(APCUsCommonRoutines.eCommandList.clNextfreq, ref m_ResponsePage);
            }
            return l_RetVal;
        }
        /// <summary>
        /// Sends clMode using the shared sweep parameters with their Mode replaced by pMode.
        /// </summary>
        [MethodMark()] //команда Mode - подача питания
        public bool Mode(APCUsCommonRoutines.eCUATMode pMode, APCUsCommonRoutines.sSweepParameters pSweepParameters, APCUsCommonRoutines.sSweepIDPBand[] pSweepIDPsTable)
        {
            Boolean l_RetVal = true;
            byte[][] l_CommandData = new byte[0][];
            APCUsCommonRoutines.mSweepParameters = pSweepParameters;
            // Set after the whole structure is stored, so pMode takes precedence over any Mode
            // that pSweepParameters carried.
            APCUsCommonRoutines.mSweepParameters.Mode = pMode;
            this.PackCommand(APCUsCommonRoutines.eCommandList.clMode, ref l_CommandData);
            l_RetVal = l_RetVal && this.PageSend(l_CommandData, ref m_ResponsePage, ref m_CUATSR);
            if (!l_RetVal)
            {
                Log.Error("SPI:Mode: ошибка выполнения команды Mode.");
            }
            else
            {
                this.UnpackCommand(APCUsCommonRoutines.eCommandList.clMode, ref m_ResponsePage);
            }
            return l_RetVal;
        }
        /// <summary>
        /// Writes the flag into the caller's support parameters and the shared static copy; nothing
        /// is sent to the device here.
        /// </summary>
        [MethodMark()] //наведение обратной связи
        public void NGFeedbackFlag(ref APCUsCommonRoutines.sSweepSupportParameters pSweepSupportParameters, Byte pNGFeedbackFlag)
        {
            pSweepSupportParameters.NGFeedbackFlag = pNGFeedbackFlag;
            APCUsCommonRoutines.mSweepSupportParameters = pSweepSupportParameters;
        }
        /// <summary>
        /// Stores the temperature index and a zeroed step counter both in the caller's structures
        /// and in the shared copies, then sends clNGSpanInit. NGSubspanSet calls this once for each
        /// band it emits.
        /// </summary>
        [MethodMark()] //команда SpanInit - инициализация подшага
        public Boolean NGSpanInit(ref APCUsCommonRoutines.sSweepParameters pSweepParameters, ref APCUsCommonRoutines.sSweepSupportParameters pSweepSupportParameters, SByte pNGTemperatureIndex)
        {
            Boolean l_RetVal = true;
            byte[][] l_CommandData = new byte[0][];
            pSweepSupportParameters.NGTemperatureIndex = pNGTemperatureIndex;
            APCUsCommonRoutines.mSweepSupportParameters = pSweepSupportParameters;
            // After this reset, the first NGSubspanNextFreq call increments the counter to 1, so
            // it yields start plus one step, not the start frequency itself.
            pSweepParameters.NGSubspanStepCounter = 0;
            APCUsCommonRoutines.mSweepParameters = pSweepParameters;
            this.PackCommand(APCUsCommonRoutines.eCommandList.clNGSpanInit, ref l_CommandData);
            l_RetVal = l_RetVal && this.PageSend(l_CommandData, ref m_ResponsePage, ref m_CUATSR);
            if (!l_RetVal)
            {
                Log.Error("SPI:NGSpanInit: ошибка выполнения команды NGSpanInit.");
            }
            else
            {
                this.UnpackCommand(APCUsCommonRoutines.eCommandList.clNGSpanInit, ref m_ResponsePage);
            }
            return l_RetVal;
        }
        /// <summary>
        /// Derives the subspan stop frequency, resets the step pointer and picks the first
        /// frequency index and IDP. When pNGNewStateSweep is true it also rebuilds the band list
        /// and sends NGSpanInit for each band. Finally it sends clNGSubspanSet with the shared
        /// parameters.
        /// </summary>
        [MethodMark()] //команда NGSubspanSet - установка очередного подшага
        public Boolean NGSubspanSet(ref APCUsCommonRoutines.sSweepParameters pSweepParameters, ref APCUsCommonRoutines.sSweepSupportParameters pSweepSupportParameters, Boolean pNGNewStateSweep = true)
        {
            Boolean l_RetVal = true;
            byte[][] l_CommandData = new byte[0][];
            // The stop frequency is start plus NGSubspanStepCount steps, built by repeated
            // addition. For example, start 1e9, step 1e7 and count 5 give 1.05e9; a count of 0
            // leaves stop equal to start.
            pSweepParameters.NGSubspanStopFreq = pSweepParameters.NGSubspanStartFreq;
            for (UInt32 i = 0; i < pSweepParameters.NGSubspanStepCount; i++)
            {
                pSweepParameters.NGSubspanStopFreq += pSweepParameters.NGSubspanFreqStep;
            }
            //так как устанавливается новый шаг - обнуление указателей пакета
            pSweepParameters.NGSubspanStepCounter = 0;
            pSweepParameters.NGSubspanCurrentNextFreq = pSweepParameters.NGSubspanStartFreq;
            // Rounds to the nearest whole value, then integer-divides by 1e7. For example,
            // 1234567890.4 becomes 1234567890 and then index 123. A negative frequency makes
            // Convert.ToUInt64 throw OverflowException.
            UInt64 lCurrentNextFreqInteger = Convert.ToUInt64(Math.Round(pSweepParameters.NGSubspanCurrentNextFreq.doubleValue, 0));
            pSweepParameters.NGNextFreqIndex = Convert.ToUInt32(lCurrentNextFreqInteger / Convert.ToUInt64(1e+7));
            pSweepParameters.NGNextIDP = APCUsCommonRoutines.GetIDPByIntegerFreq(ref pSweepParameters, Convert.ToUInt64(lCurrentNextFreqInteger));
            if (pNGNewStateSweep) //перемена состава отсчетов пакета
            {
                //округление верхних частот подшагов
                for (int i = 0; i < pSweepParameters.SweepIDPsTable.Length; i++)
                {
                    // Rounds each table stop in place with CeilingFreq. Arrays are reference
                    // types, so any other holder of this SweepIDPsTable array sees the rounded
                    // values too.
                    pSweepParameters.SweepIDPsTable[i].FreqStop = KernelHelpers.KernelCommonElements.CeilingFreq(pSweepParameters.SweepIDPsTable[i].FreqStop);
                }
                // Gathers the band ends, each with its IDP; the list is sorted by frequency before
                // the bands are sent.
                List<APCUsCommonRoutines.sSweepIDPnoIndexedBand> l_InterpolatedSweepIDPsTable = new List<APCUsCommonRoutines.sSweepIDPnoIndexedBand>();
                // Seeds the previous-stop value with the rounded subspan start, so the first table
                // band begins there.
                pSweepSupportParameters.NGNextStopFreq.doubleValue = KernelHelpers.KernelCommonElements.CeilingFreq(pSweepParameters.NGSubspanStartFreq.doubleValue);
                for (int l_SweepIDPsTableItem = 0; l_SweepIDPsTableItem < pSweepParameters.SweepIDPsTable.Length; l_SweepIDPsTableItem++)
                {
                    // Entries whose FreqStop is 0 are skipped. For a single-step subspan starting
                    // below 3e7, the first such entry ends the whole scan instead.
                    if (pSweepParameters.SweepIDPsTable[l_SweepIDPsTableItem].FreqStop == 0)
                    {
                        if (pSweepParameters.NGSubspanStepCount == 1 && (double)pSweepParameters.NGSubspanStartFreq < 3e7)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    // Each band runs from the previous band's stop to this entry's rounded stop; a
                    // stop below its start is raised to the start.
                    pSweepSupportParameters.NGNextStartFreq.doubleValue = KernelHelpers.KernelCommonElements.CeilingFreq(pSweepSupportParameters.NGNextStopFreq.doubleValue);
                    pSweepSupportParameters.NGNextStopFreq.doubleValue = KernelHelpers.KernelCommonElements.CeilingFreq(pSweepParameters.SweepIDPsTable[l_SweepIDPsTableItem].FreqStop);
                    if (pSweepSupportParameters.NGNextStopFreq.doubleValue < pSweepSupportParameters.NGNextStartFreq.doubleValue)
                    {
                        pSweepSupportParameters.NGNextStopFreq.doubleValue = pSweepSupportParameters.NGNextStartFreq.doubleValue;
                    }
                    // The entry's IDPIndex selects the IDP from m_PresFilters.
                    pSweepSupportParameters.NGNextIDP = APCUsCommonRoutines.m_PresFilters[(int)pSweepParameters.SweepIDPsTable[l_SweepIDPsTableItem].IDPIndex].IDP;
                    double lStopFreqNextUp = KernelHelpers.KernelCommonElements.CeilingFreq(pSweepSupportParameters.NGNextStopFreq.doubleValue);
                    // Walks down from the band stop in 1e7 decrements while strictly above the
                    // band start. For example, start 1.00e9 and stop 1.03e9 check 1.03e9, 1.02e9
                    // and 1.01e9, but not 1.00e9.
                    while (lStopFreqNextUp > pSweepSupportParameters.NGNextStartFreq.doubleValue)
                    {
                        // 0xFCFFFFFF clears bits 24 and 25, so the IDP comparisons below ignore
                        // those two bits.
                        uint l_IDPMask = 0xFCFFFFFF;
                        uint l_RightIDP = pSweepSupportParameters.NGNextIDP & l_IDPMask;
                        // Only a grid frequency with no IF2 entry whose masked IDP equals the
                        // band's and whose freqHz exactly equals the frequency gets an extra
                        // point. The frequency match is an exact double equality.
                        if (APCUsCommonRoutines.m_IF2TableWP1.Where(l_IF2TableWP1 => ((l_IF2TableWP1.IDP & l_IDPMask) == l_RightIDP) && (l_IF2TableWP1.freqHz == lStopFreqNextUp)).Count() == 0)
                        {
                            // Candidates are the entries at that exact frequency whose masked IDP
                            // is not above the band's masked IDP.
                            APCUsCommonRoutines.sIFItemDataWP1[] l_IFTableNextUp = APCUsCommonRoutines.m_IF2TableWP1.Where(l_IF2TableWP1 => ((l_IF2TableWP1.IDP & l_IDPMask) <= l_RightIDP) && (l_IF2TableWP1.freqHz == lStopFreqNextUp)).ToArray();
                            // After sorting with CompareIFItemValueByIDPDesc, element 0 is the
                            // candidate that comparer orders first; if there is no candidate, no
                            // point is added.
                            Array.Sort(l_IFTableNextUp, APCUsCommonRoutines.CompareIFItemValueByIDPDesc);
                            if (l_IFTableNextUp.Length != 0)
                            {
                                APCUsCommonRoutines.sSweepIDPnoIndexedBand lNewElement = new APCUsCommonRoutines.sSweepIDPnoIndexedBand();
                                lNewElement.FreqStop = l_IFTableNextUp[0].freqHz;
                                lNewElement.IDP = l_IFTableNextUp[0].IDP;
                                l_InterpolatedSweepIDPsTable.Add(lNewElement);
                            }
                        }
                        lStopFreqNextUp -= 1e+7;
                    }
                    // Adds the band's own end point. Its IDP is then overridden by scanning the
                    // table from the end while entries' FreqStop is at least this stop. For
                    // example, with stops 1e9, 2e9 and 3e9 and a new stop of 2e9, index 2 and then
                    // index 1 are assigned, index 0 breaks the scan, and the IDP from index 1
                    // remains. If the last stop is below the new stop, the IDP is left unchanged.
                    APCUsCommonRoutines.sSweepIDPnoIndexedBand newElement = new APCUsCommonRoutines.sSweepIDPnoIndexedBand();
                    newElement.FreqStop = pSweepSupportParameters.NGNextStopFreq.doubleValue;
                    newElement.IDP = pSweepSupportParameters.NGNextIDP;
                    for (int l_ResultHavingIDPIndex = pSweepParameters.SweepIDPsTable.Length - 1; l_ResultHavingIDPIndex >= 0; l_ResultHavingIDPIndex--)
                    {
                        if (pSweepParameters.SweepIDPsTable[l_ResultHavingIDPIndex].FreqStop < newElement.FreqStop)
                        {
                            break;
                        }
                        newElement.IDP = APCUsCommonRoutines.m_PresFilters[(int)pSweepParameters.SweepIDPsTable[l_ResultHavingIDPIndex].IDPIndex].IDP;
                    }
                    l_InterpolatedSweepIDPsTable.Add(newElement);
                    pSweepSupportParameters.NGNextTemperatureIndex = pSweepSupportParameters.NGTemperatureIndex;
                    pSweepSupportParameters.NGNextIDP = APCUsCommonRoutines.m_PresFilters[(int)pSweepParameters.SweepIDPsTable[l_SweepIDPsTableItem].IDPIndex].IDP;
                }
                // Orders the collected points with CompareIFItemValueByFreqAsc; the loop below
                // derives each band's start from the previous point.
                l_InterpolatedSweepIDPsTable.Sort(APCUsCommonRoutines.CompareIFItemValueByFreqAsc);
                // Starting one 1e7 below the subspan start makes the first band start at
                // CeilingFreq of the subspan start.
                pSweepSupportParameters.NGNextStopFreq.doubleValue = pSweepParameters.NGSubspanStartFreq.doubleValue - 1e+7;
                for (int i = 0; i < l_InterpolatedSweepIDPsTable.Count(); i++)
                {
                    // Only points whose stop is above 3e7 become bands, and their start is clamped
                    // to at least 30e6.
                    if (l_InterpolatedSweepIDPsTable[i].FreqStop > 3e+7)//исключить начало 1
                    {
                        // Each band starts one 1e7 above the previous band's stop, rounded by
                        // CeilingFreq.
                        pSweepSupportParameters.NGNextStartFreq.doubleValue = KernelHelpers.KernelCommonElements.CeilingFreq(pSweepSupportParameters.NGNextStopFreq.doubleValue + 1e+7);
                        if (pSweepSupportParameters.NGNextStartFreq.doubleValue < 30e6)
                        {
                            pSweepSupportParameters.NGNextStartFreq.doubleValue = 30e6;
                        }
                        pSweepSupportParameters.NGNextStopFreq.doubleValue = l_InterpolatedSweepIDPsTable[i].FreqStop;
                        // Caps the stop at the subspan end (start plus count times step), then
                        // raises it to the start if it fell below.
                        if (pSweepSupportParameters.NGNextStopFreq.doubleValue > (double)pSweepParameters.NGSubspanStartFreq + (pSweepParameters.NGSubspanStepCount * (double)pSweepParameters.NGSubspanFreqStep))
                        {
                            pSweepSupportParameters.NGNextStopFreq.doubleValue = KernelHelpers.KernelCommonElements.CeilingFreq((double)pSweepParameters.NGSubspanStartFreq + (pSweepParameters.NGSubspanStepCount * (double)pSweepParameters.NGSubspanFreqStep));
                        }
                        if (pSweepSupportParameters.NGNextStopFreq.doubleValue < pSweepSupportParameters.NGNextStartFreq.doubleValue)
                        {
                            pSweepSupportParameters.NGNextStopFreq.doubleValue = pSweepSupportParameters.NGNextStartFreq.doubleValue;
                        }
                        pSweepSupportParameters.NGNextTemperatureIndex = pSweepSupportParameters.NGTemperatureIndex;
                        pSweepSupportParameters.NGNextIDP = l_InterpolatedSweepIDPsTable[i].IDP;
                        // The Ln4G, Ln40G, YIG0 and YIG1 settings are taken unchanged from the
                        // sweep parameters for every band.
                        pSweepSupportParameters.NGNextLn4G = pSweepParameters.Ln4G;
                        pSweepSupportParameters.NGNextLn40G = pSweepParameters.Ln40G;
                        pSweepSupportParameters.NGNextYIG0 = pSweepParameters.YIG0;
                        pSweepSupportParameters.NGNextYIG1 = pSweepParameters.YIG1;

                        Log.Debug("   NGSubspanSet: SpanInit:");
                        Log.Debug("NGNextStartFreq = " + pSweepSupportParameters.NGNextStartFreq.doubleValue.ToString());
                        Log.Debug("NGNextStopFreq = " + pSweepSupportParameters.NGNextStopFreq.doubleValue.ToString());
                        Log.Debug("NGNextIDP = " + pSweepSupportParameters.NGNextIDP.ToString() + " (hex: " + String.Format("{0:X8}", pSweepSupportParameters.NGNextIDP) + ")");
                        Log.Debug("NGNextLn4G = " + pSweepSupportParameters.NGNextLn4G.ToString());
                        Log.Debug("NGNextLn40G = " + pSweepSupportParameters.NGNextLn40G.ToString());

                        // Published before NGSpanInit is called. That call also zeroes
                        // pSweepParameters.NGSubspanStepCounter and republishes both structures,
                        // and its send overwrites m_ResponsePage.
                        APCUsCommonRoutines.mSweepSupportParameters = pSweepSupportParameters;
                        NGSpanInit(ref pSweepParameters, ref pSweepSupportParameters, pSweepSupportParameters.NGNextTemperatureIndex);
                    }
                }
            }
            // Publishes the final sweep state, with the step counter at 0 and the first index and
            // IDP, before packing clNGSubspanSet.
            APCUsCommonRoutines.mSweepParameters = pSweepParameters;
            this.PackCommand(APCUsCommonRoutines.eCommandList.clNGSubspanSet, ref l_CommandData);
            l_RetVal = l_RetVal && this.PageSend(l_CommandData, ref m_ResponsePage, ref m_CUATSR);
            if (!l_RetVal)
            {
                Log.Error("SPI:NGSubspanSet: ошибка выполнения команды NGSubspanSet.");
            }
            else
            {
                this.UnpackCommand(APCUsCommonRoutines.eCommandList.clNGSubspanSet, ref m_ResponsePage);
            }
            return l_RetVal;
        }
        /// <summary>
        /// Advances the step counter cyclically and recomputes the current frequency, index and IDP
        /// before sending clNGSubspanNextFreq. With a count of 4 the counter goes 0, 1, 2, 3, 0;
        /// with a count of 0 it stays at 0.
        /// </summary>
        [MethodMark()] //команда NGSubspanNextFreq - следующая частота
        public Boolean NGSubspanNextFreq(ref APCUsCommonRoutines.sSweepParameters pSweepParameters, Boolean pManualIDPSet = false, UInt32 pManualIDPValue = 0)
        {
            Boolean l_RetVal = true;
            byte[][] l_CommandData = new byte[0][];
            pSweepParameters.NGSubspanStepCounter++;
            if (pSweepParameters.NGSubspanStepCounter >= pSweepParameters.NGSubspanStepCount)
            {
                pSweepParameters.NGSubspanStepCounter = 0;
            }
            // The current frequency is rebuilt from the start each time as start plus counter
            // times step, by repeated addition.
            pSweepParameters.NGSubspanCurrentNextFreq = pSweepParameters.NGSubspanStartFreq;
            for (int i = 0; i < pSweepParameters.NGSubspanStepCounter; i++)
            {
                pSweepParameters.NGSubspanCurrentNextFreq += pSweepParameters.NGSubspanFreqStep;
            }
            // Uses the same rounding and 1e7 integer division as NGSubspanSet.
            UInt64 lCurrentNextFreqInteger = Convert.ToUInt64(Math.Round(pSweepParameters.NGSubspanCurrentNextFreq.doubleValue, 0));
            pSweepParameters.NGNextFreqIndex = Convert.ToUInt32(lCurrentNextFreqInteger / Convert.ToUInt64(1e+7));
            // When pManualIDPSet is true, pManualIDPValue is used as the IDP and the lookup by
            // frequency is bypassed.
            if (pManualIDPSet)
            {
                pSweepParameters.NGNextIDP = pManualIDPValue;
            }
            else
            {
                pSweepParameters.NGNextIDP = APCUsCommonRoutines.GetIDPByIntegerFreq(ref pSweepParameters, Convert.ToUInt64(lCurrentNextFreqInteger));
            }
            APCUsCommonRoutines.mSweepParameters = pSweepParameters;

            // The logged values come from the shared copy that was just stored, which is the state
            // this command packs.
            Log.Debug("       NGSubspanNextFreq:");
            Log.Debug("NGNextFreqIndex = " + APCUsCommonRoutines.mSweepParameters.NGNextFreqIndex.ToString());
            Log.Debug("NGNextIDP = " + APCUsCommonRoutines.mSweepParameters.NGNextIDP.ToString() + " (hex: " + String.Format("{0:X8}", APCUsCommonRoutines.mSweepParameters.NGNextIDP) + ")");
            Log.Debug("NGSubspanStopFreq = " + APCUsCommonRoutines.mSweepParameters.NGSubspanStopFreq.doubleValue.ToString() + " (uint: " + APCUsCommonRoutines.mSweepParameters.NGSubspanStopFreq.uintValue.ToString() + ")");
            Log.Debug("NGSubspanCurrentNextFreq = " + APCUsCommonRoutines.mSweepParameters.NGSubspanCurrentNextFreq.doubleValue.ToString() + " (uint: " + APCUsCommonRoutines.mSweepParameters.NGSubspanCurrentNextFreq.uintValue.ToString() + ")");
            Log.Debug("NGSubspanStepCounter = " + APCUsCommonRoutines.mSweepParameters.NGSubspanStepCounter.ToString());
            Log.Debug("NGSubspanStepReturnedCounter = " + APCUsCommonRoutines.mSweepParameters.NGSubspanStepReturnedCounter.ToString());

            this.PackCommand(APCUsCommonRoutines.eCommandList.clNGSubspanNextFreq, ref l_CommandData);
            l_RetVal = l_RetVal && this.PageSend(l_CommandData, ref m_ResponsePage, ref m_CUATSR);
            if (!l_RetVal)
            {
                Log.Error("SPI:Mode: ошибка выполнения команды NGSubspanNextFreq.");
            }
            else
            {
                this.UnpackCommand(APCUsCommonRoutines.eCommandList.clNGSubspanNextFreq, ref m_ResponsePage);
            }
            return l_RetVal;
        }
        /// <summary>
        /// Takes no inputs: it packs clNGSubspanGetState, sends it, and unpacks the reply only if
        /// the send succeeded.
        /// </summary>
        [MethodMark()] //команда NGSubspanGetState - получить состояние
        public Boolean NGSubspanGetState()
        {
            Boolean l_RetVal = true;
            byte[][] l_CommandData = new byte[0][];
            this.PackCommand(APCUsCommonRoutines.eCommandList.clNGSubspanGetState, ref l_CommandData);
            l_RetVal = l_RetVal && this.PageSend(l_CommandData, ref m_ResponsePage, ref m_CUATSR);
            if (!l_RetVal)
            {
                Log.Error("SPI:Mode: ошибка выполнения команды NGSubspanGetState.");
            }
            else
            {
                this.UnpackCommand(APCUsCommonRoutines.eCommandList.clNGSubspanGetState, ref m_ResponsePage);
            }
            return l_RetVal;
        }
        [MethodMark()] //команда NGCalibrationDestinationSet - установка направления калибровки 
        public Boolean NGCalibrationDestinationSet(ref APCUsCommonRoutines.sSweepParameters pParameters)
        {
            Boolean l_RetVal = true;
            return l_RetVal;
        }
    }
}
