/*
 * Drives the register side of the output-buffer core over the m_axi_lite bus by keeping a local
 * copy of its register block in OutputBufferRegister. Setters and Init only change that copy.
 * SetupOutputBuffer, also called by Enable and Disable, writes the five setup words to the device,
 * while the status properties and ReadDataCount refresh their fields from the device on each
 * access. SetNode must supply the node before any device access, and Init must run before SetAck.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using NLog;

namespace DALVIRA.HWManagers.XDMAManager.OutputBuffer
{
    public class Control : IArtifact, ICoreSelector
    {
        public const string IP_CORE_NAME = "*output_buffer*";
        public const string ARTEFACT_ID = "outputBufferControl";
        /// <summary>
        /// Byte offsets in the core's register block that match the packed struct below, where
        /// State sits at 0x14 and ReadDataCount at 0x18; ACK_OFFSET is the same position as
        /// WriteDataCount.
        /// </summary>
        private const UInt64 REG_OFFSET = 0x00;
        private const UInt64 READ_DATA_OFFSET = 0x18;
        private const UInt64 STATE_OFFSET = 0x14;
        private const UInt64 ACK_OFFSET = 0x1C;

        /// <summary>
        /// The 20 setup bytes cover Ctrl through HighLevel, and the 8 read-data bytes cover
        /// ReadDataCount and WriteDataCount.
        /// </summary>
        private const int SETUP_REG_SIZE = 20;
        private const int STATE_SIZE = 4;
        private const int READ_DATA_SIZE = 8;
        private readonly Wrapper.IDriverWrapper _driverWrapper;

        private OutputBufferRegister _outputBufferRegister;
        private NodeParam _nodeParam;
        private bool _ready;
        private uint[] registerBuffer;


        public event EventHandler OnArtifactEvent;
        public string Type => "ipcores";

        public string ID => ARTEFACT_ID;

        public string Parameter => "";

        public string Bus => "m_axi_lite";

        public string CoreName => IP_CORE_NAME;

        public bool IsInited => _ready;


        public bool Timer
        {
            [MethodMark]
            get
            {
                // Each status getter reads the State word from the device again; bits 4 down to 0
                // are timer, overflow, high level, low level and trigger.
                ReadState();
                return (_outputBufferRegister.State & 0b10000) != 0;
            }
        }
        public bool Overflow
        {
            [MethodMark]
            get
            {
                ReadState();
                return (_outputBufferRegister.State & 0b01000) != 0;
            }
        }
        public bool HighLevel
        {
            [MethodMark]
            get
            {
                ReadState();
                return (_outputBufferRegister.State & 0b00100) != 0;
            }
        }
        public bool LowLevel
        {
            [MethodMark]
            get
            {
                ReadState();
                return (_outputBufferRegister.State & 0b00010) != 0;
            }
        }
        public bool Trigger
        {
            [MethodMark]
            get
            {
                ReadState();
                return (_outputBufferRegister.State & 0b00001) != 0;
            }
        }

        public uint Status
        {
            [MethodMark]
            get
            {
                ReadState();
                return _outputBufferRegister.State;
            }
        }

        public void SetNode(NodeParam param)
        {
            _nodeParam = param;
            _ready = true;
        }

        /// <summary>
        /// инициализация предаточного буфера
        /// </summary>
        public Task<bool> Init()
        {
            // отключенр таймер
            _outputBufferRegister.Ctrl = 0b0;
            // Defaults are TimerValue 100,000,000, low level 1200 and high level 1201; nothing is
            // written to the device here.
            _outputBufferRegister.TriggerDelay = 0x0;
            _outputBufferRegister.TimerValue = 1000 * 100000;
            _outputBufferRegister.LowLevel = 1200;
            _outputBufferRegister.HighLevel = 1201;
            // SetAck writes through this one-word array, so Init must run before SetAck.
            registerBuffer = new uint[1];

            return Task.FromResult(true);
        }

        public Control(Wrapper.IDriverWrapper source)
        {
            _driverWrapper = source;
            
        }

        public unsafe void ReadState()
        {
            fixed (void* ptr = &_outputBufferRegister)
            {
                _driverWrapper.Read(_nodeParam, STATE_OFFSET , ptr, STATE_OFFSET, STATE_SIZE);
            }
        }

        /// <summary>
        /// With Pack = 1, the eight 4-byte fields take 32 bytes with no padding, so each field's
        /// position equals its register offset, from Ctrl at 0x00 to WriteDataCount at 0x1C.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct OutputBufferRegister
        {
            public uint Ctrl;
            public uint TriggerDelay;
            public uint TimerValue;
            public uint LowLevel;
            public uint HighLevel;
            public uint State;
            public int ReadDataCount;
            public uint WriteDataCount;
        }

        public int ReadDataCount
        {
            [MethodMark]
            get
            {
                UpdateDataCounters();
                return _outputBufferRegister.ReadDataCount;
            }
        }

        private unsafe void UpdateDataCounters()
        {
            fixed (void* ptr = &_outputBufferRegister)
            {
                // Refreshes both ReadDataCount and WriteDataCount in one 8-byte read.
                _driverWrapper.Read(_nodeParam, READ_DATA_OFFSET, ptr, READ_DATA_OFFSET, READ_DATA_SIZE);
            }
        }

        public unsafe void SetupOutputBuffer()
        {
            fixed (void* ptr = &_outputBufferRegister)
            {
                _driverWrapper.Write(_nodeParam, REG_OFFSET, ptr, REG_OFFSET, SETUP_REG_SIZE);
            }
        }
        public unsafe void SetAck()
        {
            // Writes a single zero word for ACK_OFFSET and leaves the cached struct untouched.
            registerBuffer[0] = 0;
            fixed (void* ptr = &registerBuffer[0])
            {
                _driverWrapper.Write(_nodeParam, REG_OFFSET , ptr, ACK_OFFSET, 4);
            }


        }

        public void Enable()
        {
            // Sets bit 3 of Ctrl; the write sends all five setup words, so pending level and timer
            // changes reach the device together.
            _outputBufferRegister.Ctrl = 0b1000;
            SetupOutputBuffer();
        }
        public void Disable()
        {
            _outputBufferRegister.Ctrl = 0b0000;
            SetupOutputBuffer();
        }

        public void SetLowLevel(uint value)
        {
            // Takes effect on the device only at the next SetupOutputBuffer, Enable or Disable.
            _outputBufferRegister.LowLevel = value;
        }

        public void SetHighLevel(uint value)
        {
            _outputBufferRegister.HighLevel = value;
        }

        public void SetTimerLevel(uint value)
        {
            _outputBufferRegister.TimerValue = value;
        }

    }
}
