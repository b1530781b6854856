/*
 * Turns host-supplied hardware mapping into scheduler block settings, and packs block
 * configuration bytes into an emulated DDR image along with DMA descriptors. The two HW_Mapping
 * overloads take the mapping either as a JSON string (with an event-handler signature) or as a
 * tuple list. Both translate each numeric block Id through the same table into a static block
 * instance and mask values, then set the block's DEST and the mask bits. The Convert and Config
 * methods append data to the analog or digital region of DDR_Emulator and emit descriptors
 * addressed by last_block_address divided by 8. GetHWConfig rebuilds the whole image under a lock
 * and returns its bytes.
 */
using BelnoLin.BlocksConfigurator;
using BelnoLin.HostRepresentative;
using BelnoLin.SchedulerDataTypes;
using BelnoLin.SystemState;
using static BelnoLin.TopLevelSetupScript.PathProcessor;
using DALVIRA.SoftwareManager;
using DALVIRA.SoftwareManager.Abstractions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace BelnoLin.SchedulerAbstract
{
    /// <summary>
    /// Holds no state of its own: every method writes into the shared static blocks, DDR_Emulator
    /// and the Logger field below, and only GetHWConfig takes the lock.
    /// </summary>
    static public class CommonMethods
    {
        /// <summary>
        /// Класс для зависимости Scheduler Block и AXIS DEST.
        /// </summary>
        private class Schdeuler_Config
        {
            /// <summary>
            /// Список зависимостей.
            /// </summary>
            public List<BlockConfig> blockConfigs;
        }
        /// <summary>
        /// Класс для Scheduler Block.
        /// </summary>
        private class BlockConfig
        {
            /// <summary>
            /// Наименование Scheduler Block.
            /// </summary>
            public String Name;
            /// <summary>
            /// Scheduler Block Id.
            /// </summary>
            public int Id;
            /// <summary>
            /// AXI Stream Switch Dest.
            /// </summary>
            public int AXI_SW_Dest;
            /// <summary>
            /// Номер бита в маске EventMaskWaiting.
            /// </summary>
            public int EventMaskBit;
            /// <summary>
            /// Номер бита в маске TimeDelay.
            /// </summary>
            public int TimeDelayBit;
        }
        /// <summary>
        /// Метод для получения зависимости Scheduler Block и AXIS DEST.
        /// </summary>
        /// <param name="sender"> Отправитель события. </param>
        /// <param name="e"> Данные события. </param>
        static public void HostRepresentative_Get_HW_Mapping(object sender, String e)
        {
            // If the JSON has no blockConfigs property, the field stays null and the foreach
            // throws NullReferenceException before any block is changed.
            foreach (BlockConfig blockConfig in JsonConvert.DeserializeObject<Schdeuler_Config>(e).blockConfigs)
            {
                SchedulerBlocks.ISchedulerBlock schedulerBlock;
                // Both masks start at 0, so an Id whose case sets no mask still passes a zero mask
                // value to SetBlockBit when its bit number is not -1.
                SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks emMask = 0;
                SchedulerBlocks.TimeDelayAXIS.MaskBlocks tdMask = 0;

                // Maps the numeric Id to a block singleton; for example, Id 10 selects the VBW
                // block and is one of only two Ids (10 and 11) that also get a TimeDelay mask.
                switch (blockConfig.Id)
                {
                    case 0:
                        schedulerBlock = AnalogPointBlocks._INPUT_SWITCH;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.INPUT_SWITCH;
                        break;
                    case 1:
                        schedulerBlock = AnalogPointBlocks._FILT_CORR;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.FILT_CORR;
                        break;
                    case 2:
                        schedulerBlock = AnalogPointBlocks._NCO_HB_ANALOG;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.NCO_HB_ANALOG;
                        break;
                    case 3:
                        schedulerBlock = DigitalPointBlocks._NCO_HB_DIGITAL;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.NCO_HB_DIGITAL;
                        break;
                    case 4:
                        schedulerBlock = AnalogPointBlocks._INVERSE;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.INVERSE;
                        break;
                    case 5:
                        schedulerBlock = DigitalPointBlocks._WIN;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.WIN;
                        break;
                    case 6:
                        schedulerBlock = DigitalPointBlocks._FFT;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.FFT;
                        break;
                    case 7:
                        schedulerBlock = DigitalPointBlocks._TimePath;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.TIMEPATH;
                        break;
                    case 8:
                        schedulerBlock = DigitalPointBlocks._ABS;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.ABS;
                        break;
                    case 9:
                        schedulerBlock = AnalogPointBlocks._GAIN_HOST;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.GAIN_HOST;
                        break;
                    case 10:
                        schedulerBlock = DigitalPointBlocks._VBW;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.VBW;
                        tdMask = SchedulerBlocks.TimeDelayAXIS.MaskBlocks.VBW_TIME_DELAY;
                        break;
                    case 11:
                        schedulerBlock = DigitalPointBlocks._FFTCut;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.FFTCut;
                        tdMask = SchedulerBlocks.TimeDelayAXIS.MaskBlocks.FFTCut_TIME_DELAY;
                        break;
                    case 12:
                        schedulerBlock = DigitalPointBlocks._SEGM;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.SEGM;
                        break;
                    case 13:
                        schedulerBlock = DigitalPointBlocks._PIX_DET;
                        break;
                    case 14:
                        schedulerBlock = AnalogPointBlocks._AT_CONF;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.ATT_Config;
                        break;
                    case 15:
                        schedulerBlock = SchedulerBlocks._TimeDelayAXIS;
                        break;
                    case 16:
                        schedulerBlock = SchedulerBlocks._EventMaskWaitingAXIS;
                        break;
                    case 17:
                        schedulerBlock = SchedulerBlocks._AXI_MMTS_DMA;
                        break;
                    case 18:
                        schedulerBlock = AnalogPointBlocks._HOST_EVENT;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.HostEvent;
                        break;
                    case 19:
                        schedulerBlock = AnalogPointBlocks._OB_TEST;
                        break;
                    case 20:
                        schedulerBlock = SpanBlocks._DC_CORR;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.DC_Remove;
                        break;
                    case 21:
                        schedulerBlock = SchedulerBlocks._DUMMY;
                        break;
                    case 22:
                        schedulerBlock = SpanBlocks._FreqCounter;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.FrequencyCounter;
                        break;
                    // An unknown Id leaves the block null, so DEST is skipped, but its mask bits
                    // are still applied, with zero masks.
                    default:
                        schedulerBlock = null;
                        break;
                }

                // -1 means "no switch destination"; otherwise the int is cast to byte, which in
                // the default unchecked context keeps the low 8 bits (260 becomes 4).
                if (blockConfig.AXI_SW_Dest != -1 && null != schedulerBlock)
                    schedulerBlock.DEST = (byte)blockConfig.AXI_SW_Dest;

                // The bit number from the config picks the position, and emMask from the switch is
                // the value given to it; -1 leaves the EventMaskWaiting mask untouched.
                if (blockConfig.EventMaskBit != -1)
                    SchedulerBlocks._EventMaskWaitingAXIS.SetBlockBit(blockConfig.EventMaskBit, emMask);

                // tdMask is nonzero only for Ids 10 and 11; any other Id with a TimeDelayBit other
                // than -1 passes 0.
                if (blockConfig.TimeDelayBit != -1)
                    SchedulerBlocks._TimeDelayAXIS.SetBlockBit(blockConfig.TimeDelayBit, tdMask);
            }
        }
        /// <summary>
        /// Метод для получения зависимости Scheduler Block и AXIS DEST.
        /// </summary>
        /// <param name="e"> Список зависимостей. </param>
        static public void HostRepresentative_Get_HW_Mapping(List<(String BlockName, int BlockID, int AXI_SW_Dest, int EventMaskBit, int TimeDelayBitt)> e)
        {
            // Same mapping as the JSON overload, fed from tuples; the Id table here has to stay
            // identical to the one above, or the two input paths will configure the hardware
            // differently.
            foreach (var blockConfig in e)
            {
                int blockId = blockConfig.BlockID;
                int dest = blockConfig.AXI_SW_Dest;
                int eventMask = blockConfig.EventMaskBit;
                // The tuple element is named TimeDelayBitt; it plays the role of TimeDelayBit in
                // the JSON form.
                int timeDelay = blockConfig.TimeDelayBitt;

                SchedulerBlocks.ISchedulerBlock schedulerBlock;
                SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks emMask = 0;
                SchedulerBlocks.TimeDelayAXIS.MaskBlocks tdMask = 0;

                // Same Id table as the JSON overload: Ids 0–22 are known, and anything else yields
                // a null block with zero masks.
                switch (blockId)
                {
                    case 0:
                        schedulerBlock = AnalogPointBlocks._INPUT_SWITCH;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.INPUT_SWITCH;
                        break;
                    case 1:
                        schedulerBlock = AnalogPointBlocks._FILT_CORR;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.FILT_CORR;
                        break;
                    case 2:
                        schedulerBlock = AnalogPointBlocks._NCO_HB_ANALOG;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.NCO_HB_ANALOG;
                        break;
                    case 3:
                        schedulerBlock = DigitalPointBlocks._NCO_HB_DIGITAL;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.NCO_HB_DIGITAL;
                        break;
                    case 4:
                        schedulerBlock = AnalogPointBlocks._INVERSE;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.INVERSE;
                        break;
                    case 5:
                        schedulerBlock = DigitalPointBlocks._WIN;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.WIN;
                        break;
                    case 6:
                        schedulerBlock = DigitalPointBlocks._FFT;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.FFT;
                        break;
                    case 7:
                        schedulerBlock = DigitalPointBlocks._TimePath;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.TIMEPATH;
                        break;
                    case 8:
                        schedulerBlock = DigitalPointBlocks._ABS;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.ABS;
                        break;
                    case 9:
                        schedulerBlock = AnalogPointBlocks._GAIN_HOST;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.GAIN_HOST;
                        break;
                    case 10:
                        schedulerBlock = DigitalPointBlocks._VBW;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.VBW;
                        tdMask = SchedulerBlocks.TimeDelayAXIS.MaskBlocks.VBW_TIME_DELAY;
                        break;
                    case 11:
                        schedulerBlock = DigitalPointBlocks._FFTCut;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.FFTCut;
                        tdMask = SchedulerBlocks.TimeDelayAXIS.MaskBlocks.FFTCut_TIME_DELAY;
                        break;
                    case 12:
                        schedulerBlock = DigitalPointBlocks._SEGM;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.SEGM;
                        break;
                    case 13:
                        schedulerBlock = DigitalPointBlocks._PIX_DET;
                        break;
                    case 14:
                        schedulerBlock = AnalogPointBlocks._AT_CONF;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.ATT_Config;
                        break;
                    case 15:
                        schedulerBlock = SchedulerBlocks._TimeDelayAXIS;
                        break;
                    case 16:
                        schedulerBlock = SchedulerBlocks._EventMaskWaitingAXIS;
                        break;
                    case 17:
                        schedulerBlock = SchedulerBlocks._AXI_MMTS_DMA;
                        break;
                    case 18:
                        schedulerBlock = AnalogPointBlocks._HOST_EVENT;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.HostEvent;
                        break;
                    case 19:
                        schedulerBlock = AnalogPointBlocks._OB_TEST;
                        break;
                    case 20:
                        schedulerBlock = SpanBlocks._DC_CORR;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.DC_Remove;
                        break;
                    case 21:
                        schedulerBlock = SchedulerBlocks._DUMMY;
                        break;
                    case 22:
                        schedulerBlock = SpanBlocks._FreqCounter;
                        emMask = SchedulerBlocks.EventMaskWaitingAXIS.MaskBlocks.FrequencyCounter;
                        break;
                    default:
                        schedulerBlock = null;
                        break;
                }

                // Same -1 sentinel and byte truncation as in the JSON overload.
                if (dest != -1 && schedulerBlock != null)
                    schedulerBlock.DEST = (byte)dest;

                if (eventMask != -1)
                    SchedulerBlocks._EventMaskWaitingAXIS.SetBlockBit(eventMask, emMask);

                if (timeDelay != -1)
                    SchedulerBlocks._TimeDelayAXIS.SetBlockBit(timeDelay, tdMask);
            }
        }
        /// <summary>
        /// Метод для конвертации блока в формат L1 Scheduler.
        /// </summary>
        /// <typeparam name="T"> Тип блока. Должен реализовывать ISchedulerBlock. </typeparam>
        /// <param name="block"> Блок с параметрами. </param>
        static public void ConvertToSchedulerL1<T>(T block, bool dynLength = false) where T : SchedulerBlocks.ISchedulerBlock
        {
            // Serializes the block itself; the dynLength argument does not affect this path.
            byte[] tmp = block.GetBytes();
            // Appends to the analog point region; last_block_address is read after Add, so the
            // descriptor uses the address the emulator reports once this block has been added.
            DDR_Emulator._Analog_Point_Data.Add(tmp);

            // The descriptor carries address/8, the byte length of tmp, and the block's DEST as
            // the switch destination, with 1 as the final argument; RepetitiveConfig passes a
            // point count in that position.
            SchedulerBlocks._AXI_DMA.AXI_DMA_Desc((DDR_Emulator._Analog_Point_Data.last_block_address / 8), (uint)tmp.Length, (uint)block.DEST, Logger, 1);
        }
        /// <summary>
        /// Метод для конвертации блока в формат L1 Scheduler.
        /// </summary>
        /// <typeparam name="T"> Тип блока. Должен реализовывать ISchedulerBlock. </typeparam>
        /// <param name="block"> Блок с параметрами. </param>
        static public void ConvertToSchedulerL1<T>(T block, byte[] data) where T : SchedulerBlocks.ISchedulerBlock
        {
            // Writes caller-supplied bytes instead of block.GetBytes(); the block contributes only
            // its DEST.
            DDR_Emulator._Analog_Point_Data.Add(data);

            // Same descriptor layout as the other L1 overload, but the length comes from data, not
            // from the block.
            SchedulerBlocks._AXI_DMA.AXI_DMA_Desc((DDR_Emulator._Analog_Point_Data.last_block_address / 8), (uint)data.Length, (uint)block.DEST, Logger, 1);
        }
        /// <summary>
        /// Метод для конвертации блока в формат L2 Scheduler.
        /// </summary>
        /// <typeparam name="T"> Тип блока. Должен реализовывать ISchedulerBlock. </typeparam>
        /// <param name="block"> Блок с параметрами. </param>
        static public void ConvertToSchedulerL2<T>(T block, byte[] data = null) where T : SchedulerBlocks.ISchedulerBlock
        {
            // A null data argument falls back to the block's own serialization, so callers can
            // override the payload or let the block produce it.
            if (null == data)
                data = block.GetBytes();

            // L2 data goes to the digital point region, kept apart from the analog region that the
            // L1 methods use.
            DDR_Emulator._Digital_Point_Data.Add(data);

            // The MMTS DMA descriptor takes its arguments in the order destination, length,
            // address/8, unlike AXI_DMA_Desc, which puts the address first.
            SchedulerBlocks._AXI_MMTS_DMA.AXI_MMTS_DMA_Desc(block.DEST, (uint)data.Length,
                (DDR_Emulator._Digital_Point_Data.last_block_address / 8));
        }

        /// <summary>
        /// Метод для добавления в конфиг передаточных сегментов.
        /// </summary>
        /// <param name="a"> Кол-во сегментов. </param>
        /// <param name="total_points"> Общее кол-во точек. </param>
        static public void RepetitiveConfig(uint a, ulong total_points)
        {
            /*Вставляем секцию*/
            Logger.Log("Повторяющаяся секция:" + Environment.NewLine);
            // Builds one descriptor spanning the last a sections of (MMTS length + 128) units
            // each, starting a-1 sections before last_block_address/8. Example: length 384 and a =
            // 4 give sections of 512, a start 1536 below last/8, and a size of 2048. The final
            // argument is total_points - 2, an unsigned subtraction, so total_points must be at
            // least 2 or the value wraps to a huge count.
            SchedulerBlocks._AXI_DMA.AXI_DMA_Desc(
            DDR_Emulator._Analog_Point_Data.last_block_address / 8 -
            (SchedulerBlocks._AXI_MMTS_DMA.length + 128) * (a - 1),
            (SchedulerBlocks._AXI_MMTS_DMA.length + 128) * (a), (uint)SchedulerBlocks._AXI_MMTS_DMA.DEST,
            Logger, total_points - 2);
        }
        /// <summary>
        /// Метод для упаковки секции в Analog АРМ 
        /// </summary>
        static public void SingleConfig()
        {
            /*Вставляем секцию*/
            SchedulerBlocks._AXI_DMA.AXI_DMA_Desc(
            DDR_Emulator._Analog_Point_Data.last_block_address / 8,
            SchedulerBlocks._AXI_MMTS_DMA.length + 128, (uint)SchedulerBlocks._AXI_MMTS_DMA.DEST,
            Logger, 1);
        }
        /// <summary>
        /// Builds the complete hardware configuration image for a sweep. Sizes are predicted, the
        /// emulator is reset to those sizes, the blocks are configured, and the sweep is packed on
        /// a task; the call then returns the emulator bytes.
        /// </summary>
        static public byte[] GetHWConfig(double dc_gain, double[] adc16_gain, double[] adc12_gain, BelnoLin.HostRepresentative.HostRepresentative hostRepresentative, SystemState.SystemState state, SweepObject sweepObject, SignalSourceEnum SignalSource, BlocksConfigurator.BlocksConfigurator blocksConfigurator, SweepConfigurator sweepConfigurator, NLog.Logger Log, bool freqMarker)
        {
            // The DDR emulator, the scheduler blocks and the Logger are all shared static state,
            // so the lock keeps two builds from interleaving their writes into one image.
            lock (schedulerlocker)
            {
                // The prediction uses the full sweep list, the GUI NFFT and the sweep type of the
                // first sub-sweep, so subSweeps must not be empty.
                var sListPredictedSizes = AssistantStuff.PredictConfigSize(sweepObject.GetFullSweeplist(), state.GUI_o.NFFT, sweepObject.subSweeps[0].SweepType, freqMarker);
                // Item1, Item2 and Item3 are the data, analog config and digital config sizes, in
                // the order DDR_Configurator takes them below.
                ulong predictedDataByteSize = sListPredictedSizes.Item1;
                ulong predictedAnalogConfigSize = sListPredictedSizes.Item2;
                ulong predictedDigitalConfigSize = sListPredictedSizes.Item3;

                // Clearing before Reconfig ensures that no blocks from a previous build remain in
                // the image that is returned.
                DDR_Emulator.ClearDDR();
                DDR_Emulator.Reconfig(hostRepresentative.DDR_Configurator(predictedDataByteSize, predictedAnalogConfigSize, predictedDigitalConfigSize));

                Log.Info("Переконигурили DDR Emulator");

                // The sweep object and gains are handed over before BeginConfig, which runs after
                // both have been set.
                blocksConfigurator.SetSweepObject(sweepObject);
                blocksConfigurator.SetGain(dc_gain, adc16_gain, adc12_gain);
                blocksConfigurator.BeginConfig();

                // Signals the configurator's created handle before packing starts.
                sweepConfigurator.created.Set();
                // Created as a cold task and started explicitly below; the calling thread waits on
                // it while still holding the lock.
                var packer = new Task(() =>
                {
                    try
                    {
                        sweepConfigurator.CreateSweep(sweepObject.subSweeps);
                    }
                    catch (Exception e)
                    {
                        Log.Fatal("Ошибка таски упаковки! " + e.Message + e.StackTrace);
                        // Rethrows a bare Exception, so the original message and stack trace reach
                        // only the Fatal log entry, not the caller.
                        throw new Exception();
                    }
                });
                packer.Start();
                Log.Info("Ждем таски");

                // Blocks until packing finishes; if the task threw, GetResult rethrows that
                // exception here and the method returns nothing.
                packer.GetAwaiter().GetResult();
                Log.Info("Таска конфигов готова");
                // Returns the emulator image as filled by block configuration and sweep packing.
                return DDR_Emulator.GetBytes();
            }
        }
        static public bool testconfig = false;

        /// <summary>
        /// A single shared logger, passed into every AXI_DMA descriptor call in this class and
        /// written to directly by RepetitiveConfig.
        /// </summary>
        static public ChainLogger Logger = new ChainLogger();
        /// <summary>
        /// Private lock object, so only GetHWConfig in this class can take it.
        /// </summary>
        private static readonly object schedulerlocker = new object();


    }
}
