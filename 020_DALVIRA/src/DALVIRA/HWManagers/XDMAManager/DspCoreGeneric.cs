/*
 * Base classes for DSP cores whose registers are mirrored in an unmanaged struct. DspCoreGeneric
 * pins that struct and reflects over the Dsp attributes on its fields to read the whole block,
 * write every field, write one named field, or handle the single control field. DSPIntrProcessing
 * adds one-time initialization that fetches the interrupt-read, interrupt-ack and two mux cores
 * from the manager. It also routes the data path by work mode and provides a polling wait. The
 * writes pass the attribute Offset both beside the node and beside the struct pointer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;
using System.Threading.Tasks;

namespace DALVIRA.HWManagers.XDMAManager
{
	public abstract class DspCoreGeneric<dspStruct>: IArtifact, ICoreSelector
		where dspStruct:unmanaged
	{
		/// <summary>
		/// Local mirror of the register block: reads fill it, and writes send parts of it to the
		/// device.
		/// </summary>
		protected dspStruct m_pDspRegisters;
		protected NodeParam nodeParam;
		protected Logger Log { get; set; }
		protected IDriverWrapper driver;

		public abstract string ID { get; }

		public string Type => "ipcores";

		public virtual string Parameter => "";

		public abstract string Bus { get; }
		public abstract string CoreName { get; }

		public abstract event EventHandler OnArtifactEvent;

		public virtual void SetNode(NodeParam param) 
		{
			nodeParam = param;
		}

		public DspCoreGeneric(IDriverWrapper driverWrapper)
		{
			driver = driverWrapper;

		}
		public abstract Task<bool> Init();
		public abstract Boolean IsInited { get; }
		public abstract Boolean ConfigureDspBlocks(MeasurementCycleSync Data);
		/// <summary>
		/// Fills the mirror with sizeof(DspRegisters) bytes read from offset 0.
		/// </summary>
		public unsafe void ReadDSPRegisters()
		{
			var attrSt = m_pDspRegisters.GetType()
				.GetCustomAttribute<DspNodeAttribute>();

			fixed (dspStruct* pDspRegisters = &m_pDspRegisters)
				driver.Read(nodeParam, 0, pDspRegisters, 0, sizeof(DspRegisters));
		}

		public unsafe void WriteDSPRegisters()
		{
			var attrSt = m_pDspRegisters.GetType()
				.GetCustomAttribute<DspNodeAttribute>();

			fixed (dspStruct* pDspRegisters = &m_pDspRegisters)
			{
				// Each field is checked in order: a control attribute is skipped, an array
				// attribute writes Size bytes, a plain register attribute writes 4 bytes, and
				// untagged fields are ignored. Both derived attributes inherit from
				// DspRegisterAttribute, so checking the base type first would match arrays too and
				// write only 4 bytes of them.
				foreach (var field in m_pDspRegisters.GetType().GetFields())
				{
					var attrs = new List<Attribute>(field.GetCustomAttributes());
					DspRegisterAttribute attr = attrs.Find((Attribute _Register)
						=> _Register is DspControlAttribute) as DspRegisterAttribute;
					if (attr is null)
					{
						attr = attrs.Find((Attribute _Register)
							=> _Register is DspArrayAttribute) as DspRegisterAttribute;
						if (attr is not null)
							driver.Write(nodeParam, (ulong)attr.Offset,
							pDspRegisters, (ulong)attr.Offset,
							(attr as DspArrayAttribute).Size);
						else
						{
							attr = attrs.Find((Attribute _Register)
							=> _Register is DspRegisterAttribute) as DspRegisterAttribute;
							if (attr is not null)
								driver.Write(nodeParam, (ulong)attr.Offset,
								pDspRegisters, (ulong)attr.Offset,
								sizeof(UInt32));
						}
					}
				}
			}
		}
		/// <summary>
		/// Finds the field by exact name, which is why callers pass nameof. A name that matches no
		/// field does nothing and logs nothing.
		/// </summary>
		public unsafe void WriteNamedDSPRegister(string _Name)
		{
			var attrSt = m_pDspRegisters.GetType()
				.GetCustomAttribute<DspNodeAttribute>();
			fixed (dspStruct* pDspRegisters = &m_pDspRegisters)
			{
				foreach (var field in m_pDspRegisters.GetType().GetFields())
				{
					if (field.Name == _Name)
					{
						var attrs = new List<Attribute>(field.GetCustomAttributes());
						DspRegisterAttribute attr = attrs.Find((Attribute _Register)
							=> _Register is DspControlAttribute) as DspRegisterAttribute;
						// The control register is refused here; only WriteDSPApStartState writes
						// it.
						if (attr is not null)
						{
							Log.Error("Acces failed. ApCtrl is managed by WriteDSPApStartState");

							return;
						}
						attr = attrs.Find((Attribute _Register)
							=> _Register is DspArrayAttribute) as DspRegisterAttribute;
						if (attr is not null)
						{
							driver.Write(nodeParam, (ulong)attr.Offset,
							pDspRegisters, (ulong)attr.Offset,
							(attr as DspArrayAttribute).Size);
							return;
						}
						attr = attrs.Find((Attribute _Register)
						=> _Register is DspRegisterAttribute) as DspRegisterAttribute;
						// A field with no register attribute is logged and not written.
						if (attr is null)
						{
							Log.Error("Выбранный регистр {0} не помечен соответсвующим аттрибутом", _Name);
							return;
						}

						driver.Write(nodeParam, (ulong)attr.Offset,
							pDspRegisters, (ulong)attr.Offset,
							sizeof(UInt32));
						return;
					}
				}
			}
			return;
		}

		/// <summary>
		/// Uses the first control-tagged field. It reads only that field's 4 bytes, then masks the
		/// value with StatusMask; with mask 0x4, a read value of 0x6 gives true. With no control
		/// field it logs and returns false.
		/// </summary>
		public unsafe Boolean CheckForDspReadyState()
		{
			var attrSt = m_pDspRegisters.GetType()
				.GetCustomAttribute<DspNodeAttribute>();
			fixed (dspStruct* pDspRegisters = &m_pDspRegisters)
			{
				foreach (var field in m_pDspRegisters.GetType().GetFields())
				{
					var attrs = new List<Attribute>(field.GetCustomAttributes());
					DspRegisterAttribute attr = attrs.Find((Attribute _Register)
						=> _Register is DspControlAttribute) as DspRegisterAttribute;
					if (attr is not null)
					{
						driver.Read(nodeParam, (ulong)attr.Offset,
							pDspRegisters, (ulong)attr.Offset,
							sizeof(UInt32));

						// GetValue boxes the current mirror, so it sees the value just read into
						// the pinned struct.
						return ((UInt32)field.GetValue(m_pDspRegisters) & (attr as DspControlAttribute).StatusMask) != 0;
					}					
				}
			}
			Log.Error("В структуре не найден контрольный регистр");
			return false;
		}

		/// <summary>
		/// Puts WriteCmd into the first control-tagged field and sends that field's 4 bytes.
		/// </summary>
		public unsafe void WriteDSPApStartState()
		{
			var attrSt = m_pDspRegisters.GetType()
				.GetCustomAttribute<DspNodeAttribute>();
			fixed (dspStruct* pDspRegisters = &(m_pDspRegisters))
			{
				foreach (var field in m_pDspRegisters.GetType().GetFields())
				{
					var attrs = new List<Attribute>(field.GetCustomAttributes());
					DspRegisterAttribute attr = attrs.Find((Attribute _Register)
						=> _Register is DspControlAttribute) as DspRegisterAttribute;
					if (attr is not null)
					{
						// The struct is boxed so reflection can set a field on it, then unboxed
						// back into the mirror. SetValue on the struct itself would change only a
						// copy. Because the mirror is assigned in place, the pinned pointer then
						// sees the new command.
						object oTmp = m_pDspRegisters;
						field.SetValue(oTmp, (attr as DspControlAttribute).WriteCmd);
						m_pDspRegisters = (dspStruct)oTmp;
						driver.Write(nodeParam, (ulong)attr.Offset,
							pDspRegisters, (ulong)attr.Offset,
							sizeof(UInt32));


						return;
					}					
				}
			}
			Log.Error("В структуре не найден контрольный регистр");
			return;
		}

		
	}
	
	public abstract class DSPIntrProcessing< dspType>: DspCoreGeneric<dspType>
		where dspType:unmanaged
	{
		/// <summary>
		/// Set only at the end of a successful privateInit; every public DSP operation checks it.
		/// </summary>
		protected Boolean m_bInitialized;
		protected Task<bool> initTask;
		protected IntrReadCore coreIntRead;
		protected IntrAckCore coreIntrAck;
		protected FTPCore ftpReg;
		protected FTPBackCore ftpBackReg;
		protected DspWorkMode m_CurrentMode;
		private Object m_DspModeSyncRoot;
		[MethodMark]
		public abstract Boolean IsDspBlocksReady();
		[MethodMark]
		public abstract Boolean StopDsp();
		[MethodMark]
		public abstract Int32 ExecuteStep();
		/// <summary>
		/// Reverses the order of 4-byte groups and keeps the bytes inside each group:
		/// 1,2,3,4,5,6,7,8 becomes 5,6,7,8,1,2,3,4. If the length is not a multiple of 4, the
		/// trailing bytes are lost and the front is padded with zeros: 1..6 becomes 0,0,1,2,3,4.
		/// </summary>
		protected Byte[] InvertLongSlice(Span<Byte> _Slice)
		{
			Span<Byte> span=new Byte[_Slice.Length];
			for (int i = 0; i < _Slice.Length / 4; i++)
			{
				var iSrc = _Slice.Slice(4 * i, 4);
				iSrc.CopyTo(span.Slice(_Slice.Length - (4 * i + 4)));
			}
			return span.ToArray();
		}
		public DspWorkMode CurrentDspMode
		{
			get => m_CurrentMode;
			// Setting the mode stores it and reprograms the multiplexers at once.
			internal set
			{
				m_CurrentMode = value;
				SwitchInternalDspMode(m_CurrentMode);
			}
		}
		protected Byte[] m_MinMax = new Byte[5 * 16];
		protected MinMaxDSP m_MMDSP = new MinMaxDSP();
		public DSPIntrProcessing( IDriverWrapper driverWrapper) : base(driverWrapper)
		{
			m_bInitialized = false;
			m_DspModeSyncRoot = new object();
		}

		public override async Task<bool> Init()
		{
			if (initTask==null)
				initTask = await Task.Factory.StartNew(async () => { return await privateInit(); });
			return await initTask;
		}
		/// <summary>
		/// Fills the mirror once, after all dependent cores are ready.
		/// </summary>
		unsafe void InitRead()
		{
			fixed (dspType* pDspRegisters = &m_pDspRegisters)
				driver.Read(nodeParam, 0, pDspRegisters, 0, sizeof(DspRegisters));
		}

		/// <summary>
		/// Requests the four cores one after another. It succeeds only if each one is found and
		/// reports IsInited; then it reads the registers and sets m_bInitialized. Otherwise the
		/// flag stays false and false is returned.
		/// </summary>
		protected virtual async Task<Boolean> privateInit()
		{
			var factory = new TaskFactory< IArtifact>();
			var chainTask = await factory.StartNew(()
				=> XDMAManager.Manager.RequestArtifact( "ipcores", "intr_read", ""));
			coreIntRead = chainTask as IntrReadCore;
			chainTask = await factory.StartNew(()
				=> XDMAManager.Manager.RequestArtifact( "ipcores", "intr_ack", ""));
			coreIntrAck = chainTask as IntrAckCore;
			chainTask = await factory.StartNew(()
				=> XDMAManager.Manager.RequestArtifact( "ipcores", "ftp", ""));
			ftpReg = chainTask as FTPCore;
			chainTask = await factory.StartNew(()
				=> XDMAManager.Manager.RequestArtifact( "ipcores", "ftp_back", ""));
			ftpBackReg = chainTask as FTPBackCore;

			Boolean bContinue = (coreIntRead != null) && (coreIntrAck != null) && (ftpReg != null) && (ftpBackReg != null);
			if (bContinue)
			{
				bContinue &= coreIntRead.IsInited && coreIntrAck.IsInited && ftpReg.IsInited && ftpBackReg.IsInited;
				if (bContinue)
				{
					InitRead();
					m_bInitialized = true;
				}
			}
			return bContinue;
		}
		[MethodMark]
		protected void SwitchDspOut(Boolean _bEnabled)
		{
		}
		[MethodMark]
		protected void SwitchInternalDspMode(DspWorkMode _Value)
		{
			// Serializes multiplexer reprogramming between callers. Time-path and FFT modes swap
			// ftpReg entries 0 and 1 between 0x80000000 and 0, and set ftpBackReg differently.
			// Undefined mode sets both ftpBackReg entries to 0x80000000 and leaves ftpReg as it
			// was. Any other value changes nothing.
			lock (m_DspModeSyncRoot)
			{
				switch (_Value)
				{
					case DspWorkMode.DspInTimePathMode:
						{
							ftpReg.SetMux(0, 0x80000000);
							ftpReg.SetMux(1, 0);
							ftpBackReg.SetMux(0, 0x00000001);
							ftpBackReg.SetMux(1, 0x80000000);
							
							ftpReg.WriteMux(2);
							ftpBackReg.WriteMux(2);
							ftpReg.WriteMuxControl();
							ftpBackReg.WriteMuxControl();
						}
                        break;
					case DspWorkMode.DspInFFTmode:
						{
							ftpReg.SetMux(0, 0x00000000);
							ftpReg.SetMux(1, 0x80000000);
							ftpBackReg.SetMux(0, 0x00000000);
							ftpBackReg.SetMux(1, 0x80000000);
							ftpReg.WriteMux(2);
							ftpBackReg.WriteMux(2);
							ftpReg.WriteMuxControl();
							ftpBackReg.WriteMuxControl();
						}
                        break;
					case DspWorkMode.DspUndefinedMode:
						{
							ftpBackReg.SetMux(0, 0x80000000);
							ftpBackReg.SetMux(1, 0x80000000);
							ftpBackReg.WriteMux(2);
							ftpBackReg.WriteMuxControl();
						}
                        break;
					default:
						break;
				}
			}
		}
		/// <summary>
		/// Busy-polls F without sleeping. The time is sampled before each check, so true means F
		/// held on a check whose sample was below iTimeoutMs (50,000 ms by default). Once the limit
		/// is reached, F is not called again and false is returned.
		/// </summary>
		protected Boolean WaitForHardwareState(Func<Boolean> F, Int32 iTimeoutMs = 50000)
		{
			Stopwatch timeMarker1 = Stopwatch.StartNew();
			Int64 counter;
			do counter = timeMarker1.ElapsedMilliseconds;
			while (counter < iTimeoutMs && !F());
			timeMarker1.Stop();
			return counter < iTimeoutMs;
		}

		[MethodMark]
		public Boolean ResetDsp()
		{
			if (!m_bInitialized)
				return false;
			SwitchDspOut(false);
			// Routes the path to undefined mode, which changes only the back multiplexer.
			SwitchInternalDspMode(DspWorkMode.DspUndefinedMode);
			return true;
		}
		[MethodMark]
		public Boolean StartDsp()
		{
			if (!m_bInitialized)
				return false;

			// Reapplies the routing of the stored mode, as set by CurrentDspMode or
			// ConfigureDspBlocks.
			SwitchInternalDspMode(CurrentDspMode);

			SwitchDspOut(true);
			return true;
		}
	}
}
