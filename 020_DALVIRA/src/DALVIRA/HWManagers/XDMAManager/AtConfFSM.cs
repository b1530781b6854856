/*
 * Runs a command handshake with a BRAM-based core. Send copies the caller's bytes into
 * m_DataToSend, and TurnFSM walks the steps by writing control bits and busy-waiting on status
 * bits. The status is refreshed by the Receiver task, which passes m_StatusRegister to GetCommand
 * under m_ReceiverLock, but only while ReceiverStarted is set; Send sets that event for its whole
 * run. Init must start Receiver before Send, since in this class m_StatusRegister changes only
 * there. Response and CUATSR bytes are read from fixed offsets, and the nested bit-field
 * attributes pack and unpack the two register structs by reflection.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.HWManagers.XDMAManager
{
    public partial class AtConfFSM : AtConfBRAMCore, IArtifact, ICoreSelector
    {
        public byte[] buffer;
        /// <summary>
        /// Staging copy of the command. Send overwrites only its first _Buffer.Length bytes, so
        /// later bytes keep what an earlier, longer command left.
        /// </summary>
        private byte[] m_DataToSend;
        private byte[] m_DataResponse;
        private byte[] m_DataCUATSR;
        private DateTime m_Timer;
        private Task m_ReceiverTask;
        /// <summary>
        /// Current handshake step, with the 0x10 error bit ORed in when ERR_COMMAND was seen.
        /// Written by GetCurrentState and TurnFSM.
        /// </summary>
        private FSM_State m_State;
        private uint m_ErrorCode;
        /// <summary>
        /// Guards m_StatusRegister between the Receiver thread and the readers in GetCurrentState
        /// and the TurnFSM wait loops.
        /// </summary>
        private object m_ReceiverLock;
        private ControlRegister m_ControlRegister;
        private StatusRegister m_StatusRegister;

        public string Type => "ipcores";

        public string ID => "bram_at_conf";

        public string Parameter => "";

        public event EventHandler OnArtifactEvent;
        public string Bus => "m_axi";

        public string CoreName => "*io_bram_dma";

        public void SetNode(NodeParam param)
        {
            nodeParam = param;
        }


        /// <summary>
        /// Starts privateInit once. StartNew with an async lambda yields
        /// Task&lt;Task&lt;bool&gt;&gt;, and the await unwraps it, so initTask holds the inner task
        /// that every later call awaits again.
        /// </summary>
        public async Task<bool> Init()
        {
            if (initTask == null)
            {
                initTask = await Task<Task<bool>>.Factory.StartNew
                (
                    async () => { return await privateInit(); }
                );
            }

            return await initTask;
        }

        /// <summary>
        /// Before Init has run this returns false without blocking. Afterwards it blocks until
        /// privateInit has finished.
        /// </summary>
        public bool IsInited
        {
            get
            {
                if (initTask != null)
                {
                    return initTask.GetAwaiter().GetResult();
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Starts Receiver only when the driver is ready; otherwise it reports false and starts
        /// nothing. The null check stops repeated calls from starting a second Receiver.
        /// LongRunning asks the scheduler for a dedicated thread, because Receiver loops for as
        /// long as the driver stays initialised.
        /// </summary>
        private async Task<bool> privateInit()
        {
            bool LRes;
            if (driver.IsInitialized())
            {
                if (m_ReceiverTask == null)
                {
                    m_ReceiverTask = new Task<int>(Receiver, TaskCreationOptions.LongRunning);
                    m_ReceiverTask.Start();
                }
                LRes = true;
            }
            else
                LRes = false;

            return await Task.FromResult(LRes);
        }

        /// <summary>
        /// Values 0 to 2 are the handshake steps and 0x10 is a flag bit. For example,
        /// WaitForAckCommand | Errors gives 0x11, which is ErrorAckCommand.
        /// </summary>
        private enum FSM_State
        {
            WaitForCommand = 0,
            WaitForAckCommand = 1,
            WaitForAckStatus = 2,
            Errors = 0x10,
            ErrorAckCommand = 0x11,
            ErrorAckStatus = 0x12
        }

        private int BramSize
        {
            get;
        }

        /// <summary>
        /// Byte offsets in the core's space: SR at 0, CR at 4, DATA from 8 up to 4096, RESPONSE at
        /// 0x1000, and CUATSR at 0x1000 + 4096 = 0x2000, ending at 0x2400.
        /// </summary>
        public enum eFsmRegisterOffset
        {
            SR = 0x0,
            CR = SR + (int)eFsmRegisterSize.SR,
            DATA = CR + (int)eFsmRegisterSize.CR,
            RESPONSE = 0x1000,
            CUATSR = RESPONSE + (int)eFsmRegisterSize.RESPONSE
        }

        /// <summary>
        /// The five sizes add to 4 + 4 + 4088 + 4096 + 1024 = 9216 bytes, which equals the 0x2400
        /// end of CUATSR.
        /// </summary>
        public enum eFsmRegisterSize
        {
            SR = 4,
            CR = 4,
            DATA = 4088,
            RESPONSE = 4096,
            CUATSR = 0x400
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FsmRegisters
        {
            public uint SR;
            public uint CR;
        }

        private unsafe FsmRegisters* m_fsmRegisters = null;

        /// <summary>
        /// Gates Receiver's polling. It starts unsignalled, is set when Send begins talking to the
        /// core and is reset when Send finishes.
        /// </summary>
        private ManualResetEvent ReceiverStarted = new ManualResetEvent(false);


        [MethodMark()]
        public unsafe AtConfFSM(IDriverWrapper driverInterface) : base(driverInterface)
        {
            // With an uninitialised driver the constructor stops here, leaving the buffers, the
            // lock object and the register structs at their defaults.
            if (!driver.IsInitialized())
            {
                Log.Fatal("XDMA driver not Initialized");
                return;
            }

            m_ReceiverTask = null;

            BramSize = 0;
            // Adds every eFsmRegisterSize value into BramSize, which sizes the public buffer.
            foreach (int lSize in Enum.GetValues(typeof(eFsmRegisterSize)))
            {
                BramSize += lSize;
            }

            buffer = new byte[BramSize];

            m_StatusRegister = new StatusRegister();
            m_ControlRegister = new ControlRegister();
            m_ReceiverLock = new object();

            m_DataToSend = new byte[(int)eFsmRegisterSize.DATA];
            m_DataResponse = new byte[(int)eFsmRegisterSize.RESPONSE];
            m_DataCUATSR = new byte[(int)eFsmRegisterSize.CUATSR];

            // A new object assumes the core is idle. Send re-reads the real state before each
            // command.
            m_State = FSM_State.WaitForCommand;

            Log.Trace("ctor complete");
        }

        public uint LastErrorCode { [MethodMark()] get => m_ErrorCode; }

        /// <summary>
        /// Derives m_State from a locked snapshot of the status. All-zero means idle, and
        /// ACCMP_COMMAND takes priority over GET_COMMAND. If neither bit is set but another bit is
        /// nonzero, the previous step is kept. ERR_COMMAND then adds the error flag.
        /// </summary>
        private void GetCurrentState()
        {
            StatusRegister lStatus;
            lock (m_ReceiverLock)
                lStatus = m_StatusRegister;

            if (lStatus.register == 0x00)
                m_State = FSM_State.WaitForCommand;
            else if (lStatus.ACCMP_COMMAND != 0)
                m_State = FSM_State.WaitForAckStatus;
            else if (lStatus.GET_COMMAND != 0)
                m_State = FSM_State.WaitForAckCommand;

            if (lStatus.ERR_COMMAND != 0)
                m_State |= FSM_State.Errors;
        }

        /// <summary>
        /// Advances the handshake from m_State by recursion. Each step writes a control bit, spins
        /// until the status shows the next bit or ERR_COMMAND, sets the next state and calls
        /// itself, so one call from WaitForCommand runs all three steps. Trace: 0 sets SET_COMMAND
        /// and waits for GET_COMMAND; 1 sets ACK_COMMAND and waits for ACCMP_COMMAND; 2 sets
        /// ACK_STATUS, copies the data out and waits for an all-zero status. It returns true only
        /// after that last step, and false after error recovery or an unlisted state.
        /// </summary>
        private bool TurnFSM(byte[] _Responce, byte[] _CUATSR)
        {
            bool LRes;

            if ((m_State & FSM_State.Errors) != 0)
            {
                Log.Error($"Error detected at {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");

                lock (m_ReceiverLock)
                    m_ErrorCode = m_StatusRegister.ERR_CODE;
                Log.Error("Errorcode is " + m_ErrorCode);

                Console.ForegroundColor = ConsoleColor.DarkYellow;

                // Recovery sets ACK_STATUS, waits for the core to clear its whole status, then
                // zeroes the control register and reports false.
                m_ControlRegister.ACK_STATUS = 0x01;
                SetControlRegister(ref m_ControlRegister);

                LRes = false;
                while (LRes == false)
                {
                    lock (m_ReceiverLock)
                        LRes = m_StatusRegister.register == 0x00;
                    Task.Delay(0).GetAwaiter().GetResult();
                }
                Log.Error($"Reset complete at {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");
                m_ControlRegister.register = 0x00;
                SetControlRegister(ref m_ControlRegister);
                LRes = false;
            }
            else
            {
                m_ErrorCode = m_StatusRegister.ERR_CODE;
                switch (m_State)
                {
                    case FSM_State.WaitForCommand:   // 0  
                        // SetCommand receives the control bits together with the full DATA staging
                        // buffer, not just the caller's length.
                        m_ControlRegister.SET_COMMAND = 0x01;
                        Log.Trace($"Pre SET_COMMAND: {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");
                        SetCommand(ref m_ControlRegister, m_DataToSend);
                        Log.Trace($"SET_COMMAND: {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");

                        LRes = false;
                        DateTime t = DateTime.Now;
                        while (LRes == false)
                        {
                            lock (m_ReceiverLock)
                                LRes = m_StatusRegister.GET_COMMAND == 0x01 || m_StatusRegister.ERR_COMMAND == 0x01;
                            Task.Delay(0).GetAwaiter().GetResult();
                        }
                        Log.Trace($"GET_COMMAND in {(DateTime.Now - t).TotalMilliseconds.ToString()}ms");

                        m_State = FSM_State.WaitForAckCommand;

                        // An error seen during the wait sends the recursive call into the recovery
                        // branch instead of the next step.
                        if (m_StatusRegister.ERR_COMMAND == 0x01)
                            m_State |= FSM_State.Errors;
                        LRes = TurnFSM(_Responce, _CUATSR);
                        break;
                    case FSM_State.WaitForAckCommand:   // 1

                        // m_ControlRegister carries its bits from step to step, so SET_COMMAND is
                        // dropped in the same write that raises ACK_COMMAND.
                        m_ControlRegister.SET_COMMAND = 0x00;
                        m_ControlRegister.ACK_COMMAND = 0x01;
                        Log.Trace($"Pre ACK_COMMAND: {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");
                        SetControlRegister(ref m_ControlRegister);
                        Log.Trace($"ACK_COMMAND: {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");

                        LRes = false;
                        t = DateTime.Now;
                        while (LRes == false)
                        {
                            lock (m_ReceiverLock)
                                LRes = m_StatusRegister.ACCMP_COMMAND == 0x01 || m_StatusRegister.ERR_COMMAND == 0x01;
                            Task.Delay(0).GetAwaiter().GetResult();
                        }
                        Log.Trace($"ACCMP_COMMAND in {(DateTime.Now - t).TotalMilliseconds.ToString()}ms");

                        m_State = FSM_State.WaitForAckStatus;

                        if (m_StatusRegister.ERR_COMMAND == 0x01)
                            m_State |= FSM_State.Errors;

                        LRes = TurnFSM(_Responce, _CUATSR);
                        break;
                    case FSM_State.WaitForAckStatus:   // 2

                        m_ControlRegister.ACK_STATUS = 0x01;
                        Log.Trace($"Pre ACK_STATUS: {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");
                        SetControlRegister(ref m_ControlRegister);
                        Log.Trace($"ACK_STATUS: {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");

                        // The whole region is read, and then only the first Length bytes go to the
                        // caller. For example, a 16-byte array receives bytes 0 to 15 of the
                        // 4096-byte response. Send has already bounded both lengths, so the slices
                        // fit.
                        if (_Responce != null)
                        {
                            GetResponse();
                            new Span<byte>(m_DataResponse, 0, _Responce.Length).ToArray().CopyTo(_Responce, 0);
                        }

                        if (_CUATSR != null)
                        {
                            GetCUATSR();
                            new Span<byte>(m_DataCUATSR, 0, _CUATSR.Length).ToArray().CopyTo(_CUATSR, 0);
                        }

                        LRes = false;
                        t = DateTime.Now;
                        while (LRes == false)
                        {
                            lock (m_ReceiverLock)
                                LRes = m_StatusRegister.register == 0x00;
                            Task.Delay(1).GetAwaiter().GetResult();
                        }

                        Log.Trace($"Exitnull at {(DateTime.Now - t).TotalMilliseconds.ToString()}ms");

                        LRes = true;
                        m_State = FSM_State.WaitForCommand;

                        // Clearing the control register after the status reads zero leaves both
                        // sides idle, so the next Send finds WaitForCommand.
                        m_ControlRegister.register = 0x00;
                        SetControlRegister(ref m_ControlRegister);
                        break;
                    // Any other value ends the turn with false.
                    default:
                        LRes = false;
                        break;
                }
            }

            return LRes;
        }

        /// <summary>
        /// Send and ReadCUATSR both lock on the object, so they do not overlap. A null or
        /// over-4088-byte command, or an oversized response or CUATSR array, throws before any
        /// hardware access. An empty command passes.
        /// </summary>
        [MethodMark()]
        public void Send(byte[] _Buffer, byte[] _Responce = null, byte[] _CUATSR = null)
        {
            lock (this)
            {
                if (_Buffer == null || _Buffer.Length > (int)eFsmRegisterSize.DATA)
                {
                    Log.Error($"Размер буфера должен быть не более {(int)eFsmRegisterSize.DATA} байт");
                    throw new ArgumentOutOfRangeException();
                }

                if (_Responce != null && _Responce.Length > (int)eFsmRegisterSize.RESPONSE)
                {
                    Log.Error($"Размер буфера ответа должен быть не более {(int)eFsmRegisterSize.RESPONSE} байт");
                    throw new ArgumentOutOfRangeException();
                }

                if (_CUATSR != null && _CUATSR.Length > (int)eFsmRegisterSize.CUATSR)
                {
                    Log.Error($"Размер буфера данных телеметрии должен быть не более {(int)eFsmRegisterSize.CUATSR} байт");
                    throw new ArgumentOutOfRangeException();
                }

                // Receiver must be polling before the status is examined, so the event is set
                // first.
                ReceiverStarted.Set();

                GetCurrentState();

                // A core left mid-handshake or in error is first turned back to idle with no
                // output buffers. The outcome is only logged, and the new command is sent either
                // way.
                if (m_State != FSM_State.WaitForCommand)
                {
                    m_Timer = DateTime.Now;

                    Log.Warn($"Unnormal FSM-state detected. Need to turn...");

                    if (TurnFSM(null, null))
                        Log.Warn($"Turn complete at {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");
                    else
                        Log.Warn($"Turn failed at {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");
                }

                _Buffer.CopyTo(m_DataToSend, 0);
                m_Timer = DateTime.Now;
                Log.Trace("Initial SPI send: {0}", m_Timer.ToString("HH:mm:ss:FFF"));

                if (TurnFSM(_Responce, _CUATSR))
                    Log.Trace($"Pio complete at {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");
                else
                    Log.Trace($"Pio failed at {(DateTime.Now - m_Timer).TotalMilliseconds.ToString()}ms");

                // Stops Receiver's polling until the next Send.
                ReceiverStarted.Reset();
            }
        }

        /// <summary>
        /// Reads the CUATSR region without any handshake. A null array makes the call do nothing,
        /// and otherwise only the first Length bytes are copied.
        /// </summary>
        [MethodMark()]
        public void ReadCUATSR(byte[] _CUATSR = null)
        {
            lock (this)
            {
                if (_CUATSR != null && _CUATSR.Length > (int)eFsmRegisterSize.CUATSR)
                {
                    Log.Error($"Размер буфера данных телеметрии должен быть не более {(int)eFsmRegisterSize.CUATSR} байт");
                    throw new ArgumentOutOfRangeException();
                }

                if (_CUATSR != null)
                {
                    GetCUATSR();
                    new Span<byte>(m_DataCUATSR, 0, _CUATSR.Length).ToArray().CopyTo(_CUATSR, 0);
                }
            }
        }

        /// <summary>
        /// Loops until the driver reports uninitialised, then returns 0. WaitOne(0) does not block,
        /// so while the event is reset the loop keeps checking it without pausing.
        /// </summary>
        private int Receiver()
        {
            while (driver.IsInitialized())
            {
                if (ReceiverStarted.WaitOne(0))
                {
                    lock (m_ReceiverLock)
                        GetCommand(ref m_StatusRegister);
                    Thread.Sleep(0);
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads the whole 4096-byte region at 0x1000 into m_DataResponse. The result is always
        /// false and the callers ignore it.
        /// </summary>
        private unsafe bool GetResponse()
        {
            fixed (byte* LPointer = &m_DataResponse[0])
                driver.Read(nodeParam, 0, LPointer, (ulong)eFsmRegisterOffset.RESPONSE, (int)eFsmRegisterSize.RESPONSE);
            return false;
        }

        /// <summary>
        /// Reads the whole 1024-byte region at 0x2000 into m_DataCUATSR, returning false like
        /// GetResponse.
        /// </summary>
        private unsafe bool GetCUATSR()
        {
            fixed (byte* LPointer = &m_DataCUATSR[0])
                driver.Read(nodeParam, 0, LPointer, (ulong)eFsmRegisterOffset.CUATSR, (int)eFsmRegisterSize.CUATSR);
            return false;
        }

        /// <summary>
        /// Runs the three handshake steps directly through SetCommand and GetCommand with local
        /// registers, bypassing Receiver and m_State. Each step runs only if the previous
        /// GetCommand returned true, and the method returns true whatever happens.
        /// </summary>
        public bool Test1(byte[] commands)
        {
            ControlRegister lCRegister = new ControlRegister();
            lCRegister.register = 0x01;
            lCRegister.SET_COMMAND = 0x01;
            SetCommand(ref lCRegister, commands);

            StatusRegister lSRegister = new StatusRegister();
            lSRegister.register = 0x00;
            lSRegister.GET_COMMAND = 0x01;
            if (GetCommand(ref lSRegister))
            {
                lCRegister.register = 0x00;
                lCRegister.ACK_COMMAND = 0x01;
                SetCommand(ref lCRegister, commands);

                lSRegister.register = 0x00;
                lSRegister.ACCMP_COMMAND = 0x01;
                if (GetCommand(ref lSRegister))
                {
                    lCRegister.register = 0x00;
                    lCRegister.ACK_STATUS = 0x01;
                    SetCommand(ref lCRegister, commands);

                    lSRegister.register = 0x00;
                    GetCommandZero(ref lSRegister);
                }
            }
            return true;
        }

        // Структура регистров статуса
        [BitFieldNumberOfBits(64)]
        public struct StatusRegister
        {
            /// <summary>
            /// Layout: GET_COMMAND bit 0, ACCMP_COMMAND bit 1, ERR_COMMAND bit 2, ERR_CODE bits 3
            /// to 10, SPI status bits 11 to 14. Example: GET_COMMAND 1, ERR_COMMAND 1 and ERR_CODE
            /// 5 pack to 1 + 4 + 40 = 45.
            /// </summary>
            [BitFieldInfo(0, 1)]
            public uint GET_COMMAND;
            [BitFieldInfo(1, 1)]
            public uint ACCMP_COMMAND;
            [BitFieldInfo(2, 1)]
            public uint ERR_COMMAND;
            [BitFieldInfo(3, 8)]
            public uint ERR_CODE;
            [BitFieldInfo(11, 1)]
            public uint SPI0_STATUS;
            [BitFieldInfo(12, 1)]
            public uint SPI1_STATUS;
            [BitFieldInfo(13, 1)]
            public uint SPI2_STATUS;
            [BitFieldInfo(14, 1)]
            public uint SPI3_STATUS;

            /// <summary>
            /// Reading packs the fields into one value. Assigning replaces every field with the
            /// bits unpacked from the value.
            /// </summary>
            public uint register
            {
                get
                {
                    return BitFieldInfoAttribute.GetRegister(this);
                }
                set
                {
                    this = BitFieldInfoAttribute.SetRegister<StatusRegister>(value);
                }
            }
        }

        // Структура регистров управления
        [BitFieldNumberOfBits(64)]
        public struct ControlRegister
        {
            /// <summary>
            /// SET_COMMAND is bit 0, ACK_COMMAND bit 1 and ACK_STATUS bit 2, so assigning 0 to
            /// register clears all three.
            /// </summary>
            [BitFieldInfo(0, 1)]
            public uint SET_COMMAND;
            [BitFieldInfo(1, 1)]
            public uint ACK_COMMAND;
            [BitFieldInfo(2, 1)]
            public uint ACK_STATUS;

            public uint register
            {
                get
                {
                    return BitFieldInfoAttribute.GetRegister(this);
                }
                set
                {
                    this = BitFieldInfoAttribute.SetRegister<ControlRegister>(value);
                }
            }
        }

        #region Bit field
        /// <summary>
        /// Rejects counts outside 1 to 64 when the attribute is constructed. GetRegister and
        /// SetRegister do not read it.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
        public sealed class BitFieldNumberOfBitsAttribute : Attribute
        {
            public BitFieldNumberOfBitsAttribute(byte bitCount)
            {
                if (bitCount < 1 || bitCount > 64)
                {
                    throw new ArgumentOutOfRangeException("bitCount", bitCount, "The number of bits must be between 1 and 64.");
                }

                BitCount = bitCount;
            }

            public byte BitCount { get; private set; }
        }

        [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
        private sealed class BitfieldLengthAttribute : Attribute
        {
            private uint length;

            public BitfieldLengthAttribute(uint length)
            {
                this.length = length;
            }

            public uint Length
            {
                get { return length; }
            }
        }

        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
        public sealed class BitFieldInfoAttribute : Attribute
        {

            public BitFieldInfoAttribute(byte offset, byte length)
            {
                this.Offset = offset;
                this.Length = length;
            }

            public byte Offset { get; private set; }
            public byte Length { get; private set; }

            /// <summary>
            /// Builds the value by OR-ing each attributed field, masked to Length bits and shifted
            /// to Offset. Field order from GetFields therefore does not matter, and bits above
            /// Length are dropped. Example: ERR_CODE 0x1A5 with length 8 and offset 3 contributes
            /// 0xA5 &lt;&lt; 3 = 0x528. Every attributed field must be a uint for the unboxing
            /// cast.
            /// </summary>
            public static uint GetRegister<StructType>(StructType _BitStruct) where StructType : struct
            {
                uint LRegister = 0x00;

                // Make register from struct
                foreach (var LElement in typeof(StructType).GetFields())
                {
                    var LBitFieldInfoAttribute = LElement.GetCustomAttribute(typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;

                    if (LBitFieldInfoAttribute != null)
                    {
                        uint LMask = 0x00;

                        // Sets Length low bits, e.g. length 8 gives 0xFF.
                        for (byte i = 0; i < LBitFieldInfoAttribute.Length; i++)
                            LMask |= ((uint)0x01) << i;

                        uint LValue = (uint)LElement.GetValue(_BitStruct);

                        LRegister |= (LValue & LMask) << (int)LBitFieldInfoAttribute.Offset;
                    }
                }

                return LRegister;
            }

            public static TypeStruct SetRegister<TypeStruct>(uint value) where TypeStruct : struct
            {
                // Boxing the new struct lets FieldInfo.SetValue change this one stored copy; on an
                // unboxed struct variable it would change a temporary copy instead.
                object LResult = new TypeStruct();

                // Make struct from register
                foreach (var LElement in typeof(TypeStruct).GetFields())
                {
                    var LBitFieldInfoAttribute = LElement.GetCustomAttribute(typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;

                    if (LBitFieldInfoAttribute != null)
                    {
                        // Example: value 45 unpacks to GET_COMMAND 1, ACCMP_COMMAND 0, ERR_COMMAND
                        // 1 and ERR_CODE (45 >> 3) & 0xFF = 5.
                        uint LMask = ((uint)1 << LBitFieldInfoAttribute.Length) - 1;
                        var LreturnValue = Convert.ChangeType((value >> LBitFieldInfoAttribute.Offset) & LMask, LElement.FieldType);

                        LElement.SetValue(LResult, LreturnValue);
                    }
                }
                return (TypeStruct)LResult;
            }
        }
        #endregion
    }
}
