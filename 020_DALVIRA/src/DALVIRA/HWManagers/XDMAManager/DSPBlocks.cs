/*
 * Holds the settings for one measurement cycle, loads them into the DSP register block, and runs
 * single processing steps through an interrupt handshake. A caller fills a MeasurementCycleData,
 * sets bDspConfigurationChanged and passes it to ConfigureDspBlocks under its SyncRoot lock. The
 * values go into the register mirror, the path is routed to undefined mode, all registers are
 * written, the start command is issued, and the mode from dwDPMode is applied. ExecuteStep then
 * writes the NCO frequency word, starts the DSP, and waits for the low interrupt word to rise and
 * then fall. Every operation returns early until initialization has succeeded.
 */
using System;
using System.Diagnostics;
using System.Numerics;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using NLog;

namespace DALVIRA.HWManagers.XDMAManager
{
	public abstract class MeasurementCycleSync
	{
		/// <summary>
		/// ConfigureDspBlocks locks this object while it reads and clears the data, so writers that
		/// take the same lock do not interleave with it.
		/// </summary>
		public object SyncRoot { get; protected set; } = new Object();
	}

	public class MeasurementCycleData : MeasurementCycleSync
	{
		/// <summary>
		/// ConfigureDspBlocks reads and clears this flag. Registers are rewritten only when it was
		/// true.
		/// </summary>
		public bool bDspConfigurationChanged { get; set; }

		public uint dwSourceSelector { get; set; }	
		public uint dwEndPointSelector { get; set; }
		public uint dwDDS_ftw { get; set; }
		
		public uint dwFilterDecimation { get; set; }
		public uint dwReSamplingRate { get; set; }
		public uint dwFFTsize { get; set; }
		public uint dwDPMode { get; set; }
		public uint NCO_ftw { get; set; }
		public uint dwTwoStageProcessing { get; set; }
		public uint dwFFTwindowType { get; set; }
		public uint dwSkipBlocks { get; set; }
		public uint dwMeaningShift { get; set; }
		public uint dwRoundedMeaningShift { get; set; }
		public uint dwThresholdDetectorLevel { get; set; }
		public uint dwThresholdDetectorMemoryCounter { get; set; }
		public uint dwPointsFromDSP { get; set; }				
		public uint dwDspPointsToSkip { get; set; }
		public uint dwTestSelData { get; set; }
		public uint dwTestEnaData { get; set; }
		public uint dwAdcSelData { get; set; }						
		public uint dwAdc16Ort0Data { get; set; }
		public uint dwAdc16Ort1Data { get; set; }
		public uint dwAxisbramctrlData { get; set; }
		/// <summary>
		/// May be null, in which case ConfigureDspBlocks copies no filter coefficients.
		/// </summary>
		public UInt64[] dwFiltercoeff { get; set; }
		/// <summary>
		/// The corrector tables start with 128 entries each. The re and im tables are copied entry
		/// by entry into the register mirror.
		/// </summary>
		public uint[] dwLFiltercorrectorcoeffre { get; set; } = new UInt32[128];
		public uint[] dwLFiltercorrectorcoeffim { get; set; } = new UInt32[128];
		public uint[] dwLFiltercorrectorcoeffsum { get; set; } = new UInt32[128];
		public uint dwBypassCorrectorData { get; set; }
		public uint dwBypassFftData { get; set; }	
		public uint dwBypassWindData { get; set; }
		public uint dwBypassDown8Data { get; set; }
		public uint dwBypassAbsData { get; set; }
		public uint dwBypassF2Data { get; set; }
		public uint dwBypassFshiftData { get; set; }
		public uint dwBypassWidwBypassNcoPlusHbDatandData { get; set; }
		public uint dwBypassUp8Data { get; set; }
		public uint dwBypassTpData { get; set; }
		public uint dwBypassNcoPlusHbData { get; set; }
		public uint dwTpStepResp { get; set; }

	}


	public class DspBlocks : DSPIntrProcessing<DspRegisters>
	{
		private readonly Object m_SyncRoot = new Object();
		MeasurementCycleData lastData = new MeasurementCycleData();

		public override string ID => "dsp_confer";

		public override string Bus => "m_axi_lite";

		public override string CoreName => "faza_confer_a_0";

		public override event EventHandler OnArtifactEvent;

		public const Boolean m_DebugTimeInfo = false;
		/// <summary>
		/// Kept here until the next ExecuteStep copies it into the NCO register. It is set by
		/// ConfigureDspBlocks or SetNextDigitalFreq.
		/// </summary>
		private UInt32 m_NCO_ftw;
		private UInt32 m_dwTwoStageProcessing;
		private Boolean m_bInverse = false;
		private Task<bool> taskGetArtifacts;

		public Boolean IsInitialized => taskGetArtifacts.GetAwaiter().GetResult();

		public DspBlocks(Wrapper.IDriverWrapper driverWrapper) : base(driverWrapper)
		{
			Log = LogManager.GetCurrentClassLogger();
			Log.Trace("ctor complete");
		}

		/// <summary>
		/// Clearing the flag makes every later gated operation return early.
		/// </summary>
		public void Finalizer(Boolean bForced)
		{
			m_bInitialized = false;
		}

		public MeasurementCycleData LastConfiguredData
		{
			get => lastData;
		}

		public override Boolean ConfigureDspBlocks(MeasurementCycleSync inData)
		{
			// Before initialization the call reports true without touching the hardware.
			if (!m_bInitialized)
				return true;

			// Input of any other MeasurementCycleSync type is rejected with false.
			if (inData is not MeasurementCycleData _Data)
				return false;
			
			lock (_Data.SyncRoot)
			{
				// Returns the flag as it was before clearing, so the caller learns whether the
				// hardware was reprogrammed. Data with no pending change returns false and writes
				// nothing.
				Boolean bReturnChanged = _Data.bDspConfigurationChanged;
				if (_Data.bDspConfigurationChanged)
				{
					_Data.bDspConfigurationChanged = false;
					m_pDspRegisters.LTestNcopincData = _Data.dwDDS_ftw;
					
					m_pDspRegisters.LTestSelData = _Data.dwTestSelData;
					m_pDspRegisters.LTestEnaData = _Data.dwTestEnaData;
					m_pDspRegisters.LAdcSelData = _Data.dwAdcSelData;
					m_pDspRegisters.LAdc16Ort0Data = _Data.dwAdc16Ort0Data;
					m_pDspRegisters.LAdc16Ort1Data = _Data.dwAdc16Ort1Data;
					m_pDspRegisters.LAxisbramctrlData = _Data.dwAxisbramctrlData;
					m_pDspRegisters.LFilterdecimationData = _Data.dwFilterDecimation;
					m_pDspRegisters.LFilterfarrowData = _Data.dwReSamplingRate;
					m_pDspRegisters.LWindowlenghtData = _Data.dwFFTsize;
					m_pDspRegisters.LWindowwtypeData = _Data.dwFFTwindowType;
					unsafe 
					{
						fixed (UInt64* _Mas = m_pDspRegisters.LFiltercoeff)
						{
							// The loop follows the source length, and a null array copies nothing.
							for (Int32 i = 0; i < (_Data.dwFiltercoeff?.Length ?? 0); i++)
								_Mas[i] = _Data.dwFiltercoeff[i];
						}

						fixed (UInt32* _Mas = m_pDspRegisters.LFiltercorrectorcoeffre)
						{
							for (Int32 i = 0; i < _Data.dwLFiltercorrectorcoeffre.Length; i++)
								_Mas[i] = _Data.dwLFiltercorrectorcoeffre[i];
						}
						fixed (UInt32* _Mas = m_pDspRegisters.LFiltercorrectorcoeffim)
						{
							for (Int32 i = 0; i < _Data.dwLFiltercorrectorcoeffim.Length; i++)
								_Mas[i] = _Data.dwLFiltercorrectorcoeffim[i];
						}
					}
					m_pDspRegisters.LBypassCorrectorData = _Data.dwBypassCorrectorData;
					m_pDspRegisters.LBypassFftData = _Data.dwBypassFftData;
					m_pDspRegisters.LBypassWindData = _Data.dwBypassWindData;					
					m_pDspRegisters.LBypassAbsData = _Data.dwBypassAbsData;
					m_pDspRegisters.LBypassDown8Data = _Data.dwBypassDown8Data;
					m_pDspRegisters.LBypassF2Data = _Data.dwBypassF2Data;
					m_pDspRegisters.LBypassFshiftData = _Data.dwBypassFshiftData;
					m_pDspRegisters.LBypassNcoPlusHbData = _Data.dwBypassNcoPlusHbData;
					m_pDspRegisters.LBypassTpData = _Data.dwBypassTpData;
					m_pDspRegisters.LBypassUp8Data = _Data.dwBypassUp8Data;
					m_dwTwoStageProcessing = _Data.dwTwoStageProcessing;
					m_NCO_ftw = _Data.NCO_ftw;
					
					m_pDspRegisters.LTpStepRespData = _Data.dwTpStepResp;
					// The path is routed to undefined mode before the register block is written.
					// m_CurrentMode is set here directly because SwitchInternalDspMode does not
					// store the mode.
					SwitchInternalDspMode(DspWorkMode.DspUndefinedMode);
					m_CurrentMode = DspWorkMode.DspUndefinedMode;
					// Order: write every non-control register first, then issue the start command
					// through the control register.
					WriteDSPRegisters();
					WriteDSPApStartState();
					// dwDPMode 0 selects FFT mode and any other value selects time-path mode. The
					// setter also reprograms the multiplexers.
					CurrentDspMode = (_Data.dwDPMode == 0) ? DspWorkMode.DspInFFTmode : DspWorkMode.DspInTimePathMode;
				}
				return bReturnChanged;
			}
		}
		/// <summary>
		/// Only stored; the new word reaches the hardware at the next ExecuteStep.
		/// </summary>
		public void SetNextDigitalFreq(UInt32 _NCOFTW)
		{
			m_NCO_ftw = _NCOFTW;
		}
		/// <summary>
		/// Updates only this one register at once, without rewriting the whole block.
		/// </summary>
		public void SetFCBypas(UInt32 _FCBypass)
		{
			m_pDspRegisters.LBypassCorrectorData	 = _FCBypass;
			WriteNamedDSPRegister(nameof(m_pDspRegisters.LBypassCorrectorData));
		}

		/// <summary>
		/// False until Init has been called; after that it blocks on the init task.
		/// </summary>
		public override Boolean IsInited => initTask?.GetAwaiter().GetResult()??false;
		[MethodMark]
		public override Boolean IsDspBlocksReady()
		{
			if (!m_bInitialized)
				return false;

			ReadDSPRegisters();
			// Refreshes the whole mirror from the device and tests bit 2 of ApCtrl. For example,
			// 0x6 gives true and 0x1 gives false.
			return ((m_pDspRegisters.ApCtrl & 0x4) != 0);
		}
		[MethodMark]
		public override Boolean StopDsp()
		{
			if (!m_bInitialized)
				return false;

			// Writes 0 to the reset register, then issues the start command through the control
			// register.
			m_pDspRegisters.LDspResetAllData = 0;
			WriteNamedDSPRegister(nameof(m_pDspRegisters.LDspResetAllData));
			WriteDSPApStartState();
			return true;
		}
		public Boolean IsInversed { get => m_bInverse; set { m_bInverse = value; } }

		[MethodMark]
        public override Int32 ExecuteStep()
        {
			if (!m_bInitialized)
				return -1;

			if (IsInversed)
			{
				// The NCO word and bit 5 (value 32) of the reset register are set in the mirror.
				// The reset register is sent before the frequency word.
				m_pDspRegisters.LNcoftwData = this.m_NCO_ftw;
				m_pDspRegisters.LDspResetAllData = 1 << 5;
				WriteNamedDSPRegister(nameof(m_pDspRegisters.LDspResetAllData));
				WriteNamedDSPRegister(nameof(m_pDspRegisters.LNcoftwData));
			}
			else
			{
				m_pDspRegisters.LNcoftwData = this.m_NCO_ftw;
				m_pDspRegisters.LDspResetAllData = 1 << 5;
				WriteNamedDSPRegister(nameof(m_pDspRegisters.LDspResetAllData));
				WriteNamedDSPRegister(nameof(m_pDspRegisters.LNcoftwData));
			}
			// The acknowledge core is written with zero before the start. After the rise it is
			// written with all ones in the low word.
			coreIntrAck.SetIntr(0, 0);
			StartDsp();
			WriteDSPApStartState();
			// The first wait polls the low interrupt word until it is nonzero. It gives -3 if the
			// default 50,000 ms runs out.
			Int32 iReturn = WaitForHardwareState(() =>
			{
				coreIntRead.GetIntr(out UInt32 l, out UInt32 h);
				return l != 0;
			}) ? 0 : -3;
			coreIntrAck.SetIntr(0xFFFFFFFF, 0x00000000);
			// The second wait runs only after a rise and polls until the low word is zero again,
			// else -102. Results: 0 success, -1 not initialized, -3 no rise, -102 no fall.
			if (iReturn == 0)
				iReturn = WaitForHardwareState(() =>
			{
				coreIntRead.GetIntr(out UInt32 l, out UInt32 h);
				return l == 0;
			}) ? 0 : -102;
			return iReturn;
		}
	}
}
