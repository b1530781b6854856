/*
 * Drives the sweep group of units over the FPGA's AtConf channel. PackCommand turns one command
 * and the static sweep parameters into a page. PageSend passes each page, with the response and
 * CUATSR buffers, to bram_at_conf's Send. UnpackCommand reads the status block and data of a
 * response page into LastResponse. The channel artifact and its two methods are fetched from Ark
 * on the first send and kept, so Manager must be set before then.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.APCUManager.utils.ATConfProtocolPart;
using DALVIRA.HWManagers.Common;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DALVIRA.HWManagers.APCUManager
{
    /// <summary>
    /// Base of the units driven over the FPGA's AtConf command channel (xdma's ipcores/bram_at_conf).
    /// A command page is the request header (cuType, cmdCode, feedback, cmdTimeoutMs, data length)
    /// followed by the data; the response page is the status block (stepCount, cuType, currentMode,
    /// cmdCode, operationStatus, wakeDatasize) followed by the data; the CUATSR block is the unit
    /// count followed by one cuInfoSPI per unit (eCUATSROffset).
    /// </summary>
    public abstract class APCUsBySPI : APCUsCommonRoutines
    {
        /// <summary>Sizes of bram_at_conf's RESPONSE and CUATSR areas.</summary>
        protected const int ResponsePageSize = 0x1000, CUATSRSize = 0x400;

        /// <summary>
        /// The same two buffers serve every send; their sizes match the channel's RESPONSE and
        /// CUATSR areas.
        /// </summary>
        protected byte[] m_ResponsePage = new byte[ResponsePageSize];
        protected byte[] m_CUATSR = new byte[CUATSRSize];

        /// <summary>The last response page, unpacked.</summary>
        protected sCUATSpiProtocolResponse LastResponse;

        /// <summary>The manager whose two request delegates reach bram_at_conf through Ark.</summary>
        internal APCUManager Manager;
        /// <summary>
        /// Null until ConnectAtConf succeeds; after that, every PageSend reuses the channel with
        /// its Send and LastErrorCode getter.
        /// </summary>
        private IArtifact m_AtConf;
        private MethodInfo m_Send, m_LastErrorCode;

        public int CuCount
        {
            // Marked so this getter is among the methods Ark hands out for the artifact; the count
            // is a single byte, so 0 to 255.
            [MethodMark]
            get { return m_CUATSR[(int)eCUATSROffset.cuCount]; }
        }

        public cuInfoSPI[] CuInfos
        {
            [MethodMark]
            get
            {
                // Entries lie back to back from the cuInfo offset, entry i at cuInfo + i * the
                // size of the marshalled struct.
                int size = Marshal.SizeOf<cuInfoSPI>();
                // A count of zero gives an empty array.
                cuInfoSPI[] infos = new cuInfoSPI[CuCount];
                for (int i = 0; i < infos.Length; i++)
                    infos[i] = MemoryMarshal.Read<cuInfoSPI>(m_CUATSR.AsSpan((int)eCUATSROffset.cuInfo + i * size));
                return infos;
            }
        }

        /// <summary>
        /// Packs the command into one page, reading its values from the static sweep structures.
        /// </summary>
        protected void PackCommand(eCommandList pCommand, ref byte[][] pCommandData)
        {
            // The command's own data is written here first, so its length is known before the
            // header is written.
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            eCUATCmdCode code;
            // Each case picks the command code and writes its values little-endian, each in the
            // width of its field's type.
            switch (pCommand)
            {
                case eCommandList.clMode:
                    code = eCUATCmdCode.CMDCODE_MODE;
                    // The mode is cast to a single byte.
                    w.Write((byte)mSweepParameters.Mode);
                    w.Write(mSweepParameters.MechAtt);
                    break;
                case eCommandList.clNextfreq:
                    code = eCUATCmdCode.CMDCODE_FREQ;
                    w.Write(mSweepParameters.FreqStart);
                    w.Write(mSweepParameters.FreqStop);
                    w.Write(mSweepParameters.FreqStep);
                    break;
                case eCommandList.clStatus:
                    code = eCUATCmdCode.CMDCODE_GETSTATUS;
                    break;
                case eCommandList.clSetRearIO:
                    code = eCUATCmdCode.CMDCODE_SETREARIO;
                    w.Write(mSweepParameters.IF2_REAR);
                    w.Write(mSweepParameters.IF3_REAR);
                    break;
                case eCommandList.clGetRearIO:
                    code = eCUATCmdCode.CMDCODE_GETREARIO;
                    break;
                case eCommandList.clNGSpanInit:
                    code = eCUATCmdCode.CMDCODE_SWEEPINIT;
                    // The NG frequencies are written as their uintValue, four bytes each.
                    w.Write(mSweepSupportParameters.NGNextStartFreq.uintValue);
                    w.Write(mSweepSupportParameters.NGNextStopFreq.uintValue);
                    w.Write(mSweepSupportParameters.NGNextTemperatureIndex);
                    w.Write(mSweepSupportParameters.NGNextIDP);
                    w.Write(mSweepSupportParameters.NGNextLn4G);
                    w.Write(mSweepSupportParameters.NGNextLn40G);
                    w.Write(mSweepSupportParameters.NGNextYIG0);
                    w.Write(mSweepSupportParameters.NGNextYIG1);
                    w.Write(mSweepSupportParameters.NGFeedbackFlag);
                    break;
                case eCommandList.clNGSubspanSet:
                    code = eCUATCmdCode.CMDCODE_SUBSPAN_START;
                    w.Write(mSweepParameters.NGSubspanStartFreq.uintValue);
                    w.Write(mSweepParameters.NGSubspanFreqStep.uintValue);
                    w.Write(mSweepParameters.NGSubspanStepCount);
                    w.Write(mSweepParameters.NGNextFreqIndex);
                    w.Write(mSweepParameters.NGNextIDP);
                    break;
                case eCommandList.clNGSubspanNextFreq:
                    code = eCUATCmdCode.CMDCODE_SUBSPAN_POINT;
                    w.Write(mSweepParameters.NGSubspanStepCounter);
                    w.Write(mSweepParameters.NGNextFreqIndex);
                    w.Write(mSweepParameters.NGNextIDP);
                    break;
                case eCommandList.clNGSubspanGetState:
                    code = eCUATCmdCode.CMDCODE_SPAN_GETSTATUS;
                    break;
                default:
                    Log.Error("SPI:PackCommand: команда " + pCommand + " не поддерживается");
                    // An unsupported command leaves an empty page list, which PageSend answers
                    // with false.
                    pCommandData = new byte[0][];
                    return;
            }
            // The header is 8 bytes: unit type, command code and feedback mode one byte each, the
            // timeout four bytes and the data length one byte; the data follows it.
            MemoryStream page = new MemoryStream();
            BinaryWriter p = new BinaryWriter(page);
            // The sweep commands are addressed to the sweep group of units.
            p.Write((byte)eCUATType.modSweep);
            p.Write((byte)code);
            p.Write((byte)eSpiProtocolTransferMode.SpiProtocolTransferModeStatusAndData);
            // Command timeout of 1000 ms.
            p.Write((UInt32)1000);
            // The length is cast to one byte, so only its low eight bits are kept.
            p.Write((byte)data.Length);
            p.Write(data.ToArray());
            // Each command fits in a single page.
            pCommandData = new byte[][] { page.ToArray() };
        }

        /// <summary>
        /// Sends each page through bram_at_conf's Send; false when the channel can't be had, a send
        /// throws, or the channel reports an error code.
        /// </summary>
        protected bool PageSend(byte[][] pPages, ref byte[] pResponsePage, ref byte[] pCUATSR)
        {
            // The channel is fetched on first use; if that fails nothing is sent, and the next
            // call tries again because m_AtConf stays null.
            if (m_AtConf == null && !ConnectAtConf())
                return false;
            // An empty page list counts as failure.
            bool lRetVal = pPages.Length > 0;
            // Every page is sent even after one fails; the result is true only if all of them
            // succeed.
            foreach (byte[] lPage in pPages)
            {
                try
                {
                    m_Send.Invoke(m_AtConf, new object[] { lPage, pResponsePage, pCUATSR });
                    // The error code is read after each page and unboxed as uint; any other
                    // returned type throws into the catch below.
                    lRetVal &= (uint)m_LastErrorCode.Invoke(m_AtConf, null) == 0;
                }
                catch (Exception e)
                {
                    Log.Error(e, "SPI:PageSend: ошибка передачи страницы");
                    lRetVal = false;
                }
            }
            return lRetVal;
        }

        private bool ConnectAtConf()
        {
            // Blocks on Ark's task until the artifact arrives; a null Manager short-circuits the
            // whole chain to null.
            IArtifact lAtConf = Manager?.OnAsyncManagerRequestArtifactDelegate(new ManagerRequestEventArgs { Type = "ipcores", ID = "bram_at_conf", Parameter = "" }).GetAwaiter().GetResult();
            if (lAtConf == null)
            {
                Log.Error("SPI: канал AtConf (ipcores/bram_at_conf) недоступен");
                return false;
            }
            // Methods are matched by name; LastErrorCode is a property, so its getter's name is
            // the one matched.
            foreach (MethodInfo lMeth in Manager.OnAsyncManagerRequestArtifactMethodsDelegate(new ArtifactMethodsEventArgs { Artifact = lAtConf }))
            {
                if (lMeth.Name == "Send") m_Send = lMeth;
                if (lMeth.Name == "get_LastErrorCode") m_LastErrorCode = lMeth;
            }
            m_AtConf = lAtConf;
            return true;
        }

        /// <summary>
        /// Unpacks the response page; the returned step counter of a subspan point or state goes to
        /// NGSubspanStepReturnedCounter.
        /// </summary>
        protected void UnpackCommand(eCommandList pCommand, ref byte[] pResponsePage)
        {
            // The status block is 7 bytes: a two-byte stepCount, then cuType, currentMode,
            // cmdCode, operationStatus and wakeDatasize one byte each; wakeDatasize bytes of data
            // follow.
            BinaryReader r = new BinaryReader(new MemoryStream(pResponsePage));
            LastResponse.status.stepCount = r.ReadUInt16();
            LastResponse.status.cuType = (eCUATType)r.ReadByte();
            LastResponse.status.currentMode = r.ReadByte();
            LastResponse.status.cmdCode = (eCUATCmdCode)r.ReadByte();
            LastResponse.status.operationStatus = r.ReadByte();
            LastResponse.status.wakeDatasize = r.ReadByte();
            LastResponse.cmdCode = LastResponse.status.cmdCode;
            // At most 255 data bytes, which fit in the 0x1000-byte page after the 7-byte header.
            LastResponse.dataArray = r.ReadBytes(LastResponse.status.wakeDatasize);
            // Only the subspan point and state commands have their returned step counter copied
            // into the sweep parameters.
            if (pCommand == eCommandList.clNGSubspanNextFreq || pCommand == eCommandList.clNGSubspanGetState)
                mSweepParameters.NGSubspanStepReturnedCounter = LastResponse.status.stepCount;
        }
    }
}
