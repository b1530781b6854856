/*
 * Drives an analog receive path built from several hardware units, through methods on five device
 * artifacts that an APCUManager hands out at run time. Init starts a background lookup that
 * fetches each artifact by type "apcu" and an ID, then stores the MethodInfo of each needed
 * method, matched by name. The public AP* methods later call those MethodInfo objects through
 * small wrappers that fill preallocated argument arrays and call Invoke. Sweep, heterodyne and
 * shelf-manager settings live in shared parameter blocks that the AP* methods update and then pass
 * to the devices. Which UART units receive a command is decided on every call by scanning mConfig,
 * so Init must have completed and mConfig must be set before any AP* method that sends commands.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using Gamma.KernelHelpers;
using System.Threading.Tasks;

using NLog;

namespace DALVIRA.HWManagers.APCUManager
{
    /// <summary>
    /// Is an artifact itself (type "apcu", ID "analog_path") and also a client of the other APCU
    /// artifacts. For each device group it keeps one IArtifact reference plus a MethodInfo and
    /// argument-array pair for every method it uses.
    /// </summary>
    public class AnalogPath: APCUsCommonRoutines, IArtifact
    {
        
        #region internal logger
        /// <summary>
        /// Per-class NLog logger created in the constructor; every catch block around a device
        /// invocation writes its error line here.
        /// </summary>
        private NLog.Logger Log { get; }
        #endregion internal logger

        #region IArtifact members
        /// <summary>
        /// Identity reported to the manager; the five device artifacts that privateInit requests
        /// share this Type but each has its own ID.
        /// </summary>
        public string Type { get { return "apcu"; } }
        public string ID { get { return "analog_path"; } }
        public string Parameter { get { return ""; } }

        public event EventHandler OnArtifactEvent;
        #endregion IArtifact members
        
        public cuInfoSPI[] CUATsInfos; 
        /// <summary>
        /// Selects the branch taken by the switches in APSetServiceMode, APSubspanSet and
        /// APSubspanNextFreq; only VerSPI has a case there, and this private field is never
        /// reassigned in this class, so those switches always run the SPI branch.
        /// </summary>
        private eAPCUVersion m_APCUVersion = eAPCUVersion.VerSPI;
        /// <summary>
        /// Current service mode: it starts as ServiceModeOff and is replaced by APSetServiceMode.
        /// While it is ServiceModeUARTOff, APSubspanSet, APSubspanNextFreq, APCalibrationSet and
        /// APSendHet return true early without contacting any device.
        /// </summary>
        private AnalogPath.eServiceMode mServiceModeState;
        public int mPresIndex, mHetIndex, mIFIndex, mSMIndex;
        public bool mPresExist, mHetExist, mIFExist, mSMExist;
        /// <summary>
        /// Upper bound of the per-unit loops in APSetServiceMode; nothing in this class assigns it,
        /// so it stays 0 unless outside code sets it.
        /// </summary>
        public int CUATsCount;
        /// <summary>
        /// Per-unit configuration scanned by APCalibrationSet, APSendHet, APIFSet, APGETT,
        /// APGETPMON and APGetCUATData. Each entry's Config is cast to sCUData, and its CUATType
        /// and CUATConnectType decide which UART artifact is called. It must be assigned before
        /// those methods run, because they read its Length.
        /// </summary>
        public VelleVo.DPParameters.ATConfigTeg[] mConfig;
        
        /// <summary>
        /// Manager passed to the constructor; privateInit uses the manager given to Init instead.
        /// </summary>
        private APCUManager m_Manager;

        // APCUs SPI common calls
        protected IArtifact m_AP_SpiCommonArtifact;
        /// <summary>
        /// Set by privateInit when the SPI common artifact exposes a method named "Mode", and null
        /// otherwise. The array next to each MethodInfo is allocated once in the constructor with
        /// the target's parameter count and is overwritten on every call.
        /// </summary>
        protected MethodInfo AP_SpiCommon_ModeMethInfo;
        protected object[] AP_SpiCommon_ModeArgs;
        protected MethodInfo AP_SpiCommon_NGSubspanSetMethInfo;
        protected object[] AP_SpiCommon_NGSubspanSetArgs;
        protected MethodInfo AP_SpiCommon_NGSubspanNextFreqMethInfo;
        protected object[] AP_SpiCommon_NGSubspanNextFreqArgs;
        /// <summary>
        /// The names matched for this field and the CuInfos one begin with "get_", which is how
        /// .NET names a property getter, so these two entries reach properties rather than ordinary
        /// methods.
        /// </summary>
        protected MethodInfo AP_SpiCommon_cuCountMethInfo;
        protected object[] AP_SpiCommon_cuCountArgs;
        protected MethodInfo AP_SpiCommon_getCuInfosMethInfo;
        protected object[] AP_SpiCommon_getCuInfosArgs;
        protected MethodInfo AP_SpiCommon_NGCalibrationDestinationSetMethInfo;
        protected object[] AP_SpiCommon_NGCalibrationDestinationSetArgs;

        // APu with presenter presents 
        protected IArtifact m_AP_UartPresArtifact;
        protected MethodInfo AP_UartPres_NGGETTMethInfo;
        protected object[] AP_UartPres_NGGETTArgs;
        protected MethodInfo AP_UartPres_NGGETPMONMethInfo;
        protected object[] AP_UartPres_NGGETPMONArgs;
        protected MethodInfo AP_UartPres_mCUATDataMethInfo;
        protected object[] AP_UartPres_mCUATDataArgs;

        // APu with presenter inter frequency
        protected IArtifact m_AP_UartIFArtifact;
        protected MethodInfo AP_UartIF_NGIFSetMethInfo;
        protected object[] AP_UartIF_NGIFSetArgs;
        protected MethodInfo AP_UartIF_NGGETTMethInfo;
        protected object[] AP_UartIF_NGGETTArgs;
        protected MethodInfo AP_UartIF_NGGETPMONMethInfo;
        protected object[] AP_UartIF_NGGETPMONArgs;
        protected MethodInfo AP_UartIF_mCUATDataMethInfo;
        protected object[] AP_UartIF_mCUATDataArgs;

        // APu with uhrf heterodyn
        protected IArtifact m_AP_UartHetArtifact;
        protected MethodInfo AP_UartHet_NGHetSendMethInfo;
        protected object[] AP_UartHet_NGHetSendArgs;
        protected MethodInfo AP_UartHet_NGGETTMethInfo;
        protected object[] AP_UartHet_NGGETTArgs;
        protected MethodInfo AP_UartHet_NGGETPMONMethInfo;
        protected object[] AP_UartHet_NGGETPMONArgs;
        protected MethodInfo AP_UartHet_mCUATDataMethInfo;
        protected object[] AP_UartHet_mCUATDataArgs;

        // APu with shelf manager
        protected IArtifact m_AP_UartShelfManagerArtifact;
        protected MethodInfo AP_UartShelfManager_NGCalibrationSourceSetMethInfo;
        protected object[] AP_UartShelfManager_NGCalibrationSourceSetArgs;
        protected MethodInfo AP_UartShelfManager_mCUATDataMethInfo;
        protected object[] AP_UartShelfManager_mCUATDataArgs;

        /// <summary>
        /// Only prepares state: every artifact reference and MethodInfo starts null, and nothing is
        /// looked up until Init runs. Because of this, any AP* method that invokes a device needs
        /// Init to have completed first.
        /// </summary>
        public AnalogPath(APCUManager pManager)
            : base()
        {
            Log = NLog.LogManager.GetCurrentClassLogger();
            m_Manager = pManager;

            // Connect to k2000.Manager common device APCUs_SPI_Common.
            m_AP_SpiCommonArtifact = null;
            AP_SpiCommon_ModeMethInfo = null;
            // The length matches the target's parameters: Mode takes the mode, the sweep
            // parameters and the IDP band table.
            AP_SpiCommon_ModeArgs = new object[3];
            AP_SpiCommon_NGSubspanSetMethInfo = null;
            AP_SpiCommon_NGSubspanSetArgs = new object[3];
            AP_SpiCommon_NGSubspanNextFreqMethInfo = null;
            AP_SpiCommon_NGSubspanNextFreqArgs = new object[3];
            AP_SpiCommon_cuCountMethInfo = null;
            // Zero length because the CuCount getter takes no arguments.
            AP_SpiCommon_cuCountArgs = new object[0];
            AP_SpiCommon_getCuInfosMethInfo = null;
            AP_SpiCommon_getCuInfosArgs = new object[1];
            AP_SpiCommon_NGCalibrationDestinationSetMethInfo = null;
            AP_SpiCommon_NGCalibrationDestinationSetArgs = new object[1];

            // Connect to k2000.Manager common device APCUs_UART_Presenter.
            m_AP_UartPresArtifact = null;
            AP_UartPres_NGGETTMethInfo = null;
            AP_UartPres_NGGETTArgs = new object[0];
            AP_UartPres_NGGETPMONMethInfo = null;
            AP_UartPres_NGGETPMONArgs = new object[0];
            AP_UartPres_mCUATDataMethInfo = null;
            AP_UartPres_mCUATDataArgs = new object[0];

            // Connect to k2000.Manager common device APCUs_UART_IF.
            m_AP_UartIFArtifact = null;
            AP_UartIF_NGIFSetMethInfo = null;
            AP_UartIF_NGIFSetArgs = new object[1];
            AP_UartIF_NGGETTMethInfo = null;
            AP_UartIF_NGGETTArgs = new object[0];
            AP_UartIF_NGGETPMONMethInfo = null;
            AP_UartIF_NGGETPMONArgs = new object[0];

            // Connect to k2000.Manager common device APCUs_UART_Het.
            m_AP_UartHetArtifact = null;
            AP_UartHet_NGHetSendMethInfo = null;
            // NGHetSend takes a command and a heterodyne parameter block; slot 1 is also read back
            // after the call.
            AP_UartHet_NGHetSendArgs = new object[2];
            AP_UartHet_NGGETTMethInfo = null;
            AP_UartHet_NGGETTArgs = new object[0];
            AP_UartHet_NGGETPMONMethInfo = null;
            AP_UartHet_NGGETPMONArgs = new object[0];

            // Connect to k2000.Manager common device APCUs_UART_SM.
            m_AP_UartShelfManagerArtifact = null;
            AP_UartShelfManager_NGCalibrationSourceSetMethInfo = null;
            AP_UartShelfManager_NGCalibrationSourceSetArgs = new object[1];

            // Устанавливаем в нормальный режим всё по-умолчанию.
            mServiceModeState = eServiceMode.ServiceModeOff;

            // Default shelf-manager state for normal operation. mCalLed4 is assigned twice and the
            // later LedGreen is the value that holds. These defaults stay local until
            // APCalibrationSet sends them.
            mSMParameters.mCalSpdt1 = eCalSpdt1.Spdt1On; // Генерируется в режиме поверки; normal: is no meaning
            mSMParameters.mCalSpdt2 = eCalSpdt2.Spdt2Off;
            mSMParameters.mCalLed1 = eCalLed.LedOff;
            mSMParameters.mCalLed4 = eCalLed.LedOff;
            mSMParameters.mCalLed3 = eCalLed.LedOff; // normal: – на этой рамке давление с блока непонятно куда.
            mSMParameters.mCalLed4 = eCalLed.LedGreen; // Генерируется ЭКМ в режиме поверки; normal: no signal
            mSMParameters.mCalLed5 = eCalLed.LedRed; // Входной сигнал на разъёме «RFIn» не коммутируется в режиме поверки; normal: – RFIn

            // Default heterodyne block. It reaches a device only through APSendHet, and APSendHet
            // first replaces it with the caller's block.
            mHetParameters.mHetThird = eHetThird.thirdOff;
            mHetParameters.mHetMix = eHetMix.mixInt; // Внутренний Mix.
            mHetParameters.mHetRefOut = eHetRefOut.refoutoff;
            mHetParameters.mHetRefOutFreq100 = eHetRefOutFreq100.refoutfreq10;
            mHetParameters.mHetEXTRefIn = eHetEXTRefIn.extrefinoff; // Внутренний сигнал REF с блока РПУ-10.
            mHetParameters.mHetEXTRefInFreq = 10;
            mHetParameters.mHetLockTime = 1000;
            mHetParameters.mHetPauseTime = 1;
            Log.Trace("ctor complete");
        }

        /// <summary>
        /// Before Init has been called it returns false without waiting. After that it blocks the
        /// caller until the stored init task finishes, then returns that task's result.
        /// </summary>
        [MethodMark]
        public bool IsInited { get { return initTask != null ? initTask.GetAwaiter().GetResult() : false; } }
        /// <summary>
        /// Holds the inner Task&lt;bool&gt; of privateInit and is never cleared, so an Init call
        /// that finds it set reuses the earlier result instead of connecting again.
        /// </summary>
        private Task<bool> initTask = null;

        /// <summary>
        /// Task.Factory.StartNew with an async lambda returns a Task&lt;Task&lt;bool&gt;&gt;. The
        /// first await unwraps it to privateInit's own task, and that inner task is what gets
        /// stored. A missing artifact does not throw; it is reported as false.
        /// </summary>
        [MethodMark]
        public async Task<bool> Init(APCUManager manager) //по команде из Master
        {
            if (initTask == null) //обязательно для аппликации 
            {
                //ожидаем выполнения внутреннего потока initTask
                initTask = await Task.Factory.StartNew(async () => await privateInit(manager));
            }
            // First and later callers all wait on the same stored task.
            return await initTask;
        }

        /// <summary>
        /// Requests the five artifacts one after another and, for each one returned, records the
        /// MethodInfo of every method whose name matches a case. Other names are ignored, and a
        /// name the artifact lacks leaves its field null. A null artifact sets the result to false,
        /// but the remaining artifacts are still requested. Example: if only the shelf-manager
        /// artifact is missing, the other four are wired and Init still returns false.
        /// </summary>
        private async Task<bool> privateInit(APCUManager manager)
        {
            bool isInited = true;

            ManagerRequestEventArgs args = new ManagerRequestEventArgs()
            {
                Type = "apcu",
                ID = "apcus_by_spi_common",
                Parameter = "",
            };
            // Get k2000.Manager common device APCUs_SPI_Common.
            m_AP_SpiCommonArtifact = await manager.OnAsyncManagerRequestArtifactDelegate(args);
            if (m_AP_SpiCommonArtifact != null)
            {
                ArtifactMethodsEventArgs methsArgs = new ArtifactMethodsEventArgs()
                {
                    Artifact = m_AP_SpiCommonArtifact,
                };
                // The manager supplies the artifact's MethodInfo array; the switch matches exact
                // method names, so a device method with a different name stays unbound without any
                // error.
                MethodInfo[] methods = manager.OnAsyncManagerRequestArtifactMethodsDelegate(methsArgs);
                foreach (var meth in methods)
                {
                    // Process each methods of the artifact
                    switch (meth.Name)
                    {
                        //Connect to methods for the artifact
                        case "Mode":
                            AP_SpiCommon_ModeMethInfo = meth;
                            break;
                        case "NGSubspanSet":
                            AP_SpiCommon_NGSubspanSetMethInfo = meth;
                            break;
                        case "NGSubspanNextFreq":
                            AP_SpiCommon_NGSubspanNextFreqMethInfo = meth;
                            break;
                        // Property getters appear in the array under "get_" plus the property
                        // name, which is why these cases use that form.
                        case "get_CuCount":
                            AP_SpiCommon_cuCountMethInfo = meth;
                            break;
                        case "get_CuInfos":
                            AP_SpiCommon_getCuInfosMethInfo = meth;
                            break;
                        case "NGCalibrationDestinationSet":
                            AP_SpiCommon_NGCalibrationDestinationSetMethInfo = meth;
                            break;
                    }
                }
            }
            else
            {
                isInited = false;
            }
            // APu with presenter presents 
            ManagerRequestEventArgs argsAT_UartPresents = new ManagerRequestEventArgs()
            {
                Type = "apcu",
                ID = "apcus_by_uart_pres",
                Parameter = "",
            };
            // Get k2000.Manager common device APCUs_UART_Presents
            m_AP_UartPresArtifact = await manager.OnAsyncManagerRequestArtifactDelegate(argsAT_UartPresents);
            if (m_AP_UartPresArtifact != null)
            {
                ArtifactMethodsEventArgs methsArgs = new ArtifactMethodsEventArgs()
                {
                    Artifact = m_AP_UartPresArtifact,
                };
                MethodInfo[] methods = manager.OnAsyncManagerRequestArtifactMethodsDelegate(methsArgs);
                foreach (var meth in methods)
                {
                    // Process each methods of the artifact
                    switch (meth.Name)
                    {
                        //Connect to methods for the artifact
                        case "NGGETT":
                            AP_UartPres_NGGETTMethInfo = meth;
                            break;
                        case "NGGETPMON":
                            AP_UartPres_NGGETPMONMethInfo = meth;
                            break;
                        case "get_CUATData":
                            AP_UartPres_mCUATDataMethInfo = meth;
                            break;
                    }
                }
            }
            else
            {
                isInited = false;
            }
            // APu with presenter inter frequency
            ManagerRequestEventArgs argsAT_UartIF = new ManagerRequestEventArgs()
            {
                Type = "apcu",
                ID = "apcus_by_uart_if",
                Parameter = "",
            };
            // Get k2000.Manager common device APCUs_UART_IF.
            m_AP_UartIFArtifact = await manager.OnAsyncManagerRequestArtifactDelegate(argsAT_UartIF);
            if (m_AP_UartIFArtifact != null)
            {
                ArtifactMethodsEventArgs methsArgs = new ArtifactMethodsEventArgs()
                {
                    Artifact = m_AP_UartIFArtifact,
                };
                MethodInfo[] methods = manager.OnAsyncManagerRequestArtifactMethodsDelegate(methsArgs);
                foreach (var meth in methods)
                {
                    // Process each methods of the artifact
                    switch (meth.Name)
                    {
                        //Connect to methods for the artifact
                        case "NGIFSet":
                            AP_UartIF_NGIFSetMethInfo = meth;
                            break;
                        case "NGGETT":
                            AP_UartIF_NGGETTMethInfo = meth;
                            break;
                        case "NGGETPMON":
                            AP_UartIF_NGGETPMONMethInfo = meth;
                            break;
                        case "get_CUATData":
                            AP_UartIF_mCUATDataMethInfo = meth;
                            break;
                    }
                }
            }
            else
            {
                isInited = false;
            }
            // APu with uhrf heterodyn
            ManagerRequestEventArgs argsAT_UartHet = new ManagerRequestEventArgs()
            {
                Type = "apcu",
                ID = "apcus_by_uart_het",
                Parameter = "",
            };
            // Get k2000.Manager common device APCUs_UART_Het.
            m_AP_UartHetArtifact = await manager.OnAsyncManagerRequestArtifactDelegate(argsAT_UartHet);
            if (m_AP_UartHetArtifact != null)
            {
                ArtifactMethodsEventArgs methsArgs = new ArtifactMethodsEventArgs()
                {
                    Artifact = m_AP_UartHetArtifact,
                };
                MethodInfo[] methods = manager.OnAsyncManagerRequestArtifactMethodsDelegate(methsArgs);
                foreach (var meth in methods)
                {
                    // Process each methods of the artifact
                    switch (meth.Name)
                    {
                        //Connect to methods for the artifact
                        case "NGHetSend":
                            AP_UartHet_NGHetSendMethInfo = meth;
                            break;
                        case "NGGETT":
                            AP_UartHet_NGGETTMethInfo = meth;
                            break;
                        case "NGGETPMON":
                            AP_UartHet_NGGETPMONMethInfo = meth;
                            break;
                        case "get_CUATData":
                            AP_UartHet_mCUATDataMethInfo = meth;
                            break;
                    }
                }
            }
            else
            {
                isInited = false;
            }
            // APu with shelf manager
            ManagerRequestEventArgs argsApcus_UartSM = new ManagerRequestEventArgs()
            {
                Type = "apcu",
                ID = "apcus_by_uart_sm",
                Parameter = "",
            };
            // Get k2000.Manager common device APCUs_UART_SM.
            m_AP_UartShelfManagerArtifact = await manager.OnAsyncManagerRequestArtifactDelegate(argsApcus_UartSM);
            if (m_AP_UartShelfManagerArtifact != null)
            {
                ArtifactMethodsEventArgs methsArgs = new ArtifactMethodsEventArgs()
                {
                    Artifact = m_AP_UartShelfManagerArtifact,
                };
                MethodInfo[] methods = manager.OnAsyncManagerRequestArtifactMethodsDelegate(methsArgs);
                foreach (var meth in methods)
                {
                    // Process each methods of the artifact
                    switch (meth.Name)
                    {
                        //Connect to methods for the artifact
                        case "NGCalibrationSourceSet":
                            AP_UartShelfManager_NGCalibrationSourceSetMethInfo = meth;
                            break;
                        case "get_CUATData":
                            AP_UartShelfManager_mCUATDataMethInfo = meth;
                            break;
                    }
                }
            }
            else
            {
                isInited = false;
            }

            // Task.FromResult is already complete, so this returns isInited without further
            // waiting.
            return await Task.FromResult(isInited);

        } //Init()
        #region method_wrappers

        /// <summary>
        /// Copies the sweep parameters into slot 0 of the shared argument array, calls
        /// NGCalibrationDestinationSet on the SPI common artifact and unboxes its bool result.
        /// </summary>
        private bool AP_SpiCommon_NGCalibrationDestinationSetWrapper(ref sSweepParameters pSweepParameters)
        {
            // False is returned when the invocation throws; the error is logged and not rethrown.
            bool lRetVal = false;
            AP_SpiCommon_NGCalibrationDestinationSetArgs[0] = pSweepParameters;
            try
            {
                lRetVal = (bool)AP_SpiCommon_NGCalibrationDestinationSetMethInfo.Invoke(m_AP_SpiCommonArtifact, AP_SpiCommon_NGCalibrationDestinationSetArgs);
            }
            catch (Exception)
            {
                Log.Error( GetType().Name + ": " + AP_SpiCommon_NGCalibrationDestinationSetMethInfo.Name + " execution error");

            }

            return lRetVal;
        }
        /// <summary>
        /// Passes the shelf-manager block to NGCalibrationSourceSet on the shelf-manager artifact
        /// and returns the device's bool result, or false when the invocation throws.
        /// </summary>
        private bool AP_UartShelfManager_NGCalibrationSourceSetWrapper( ref sSMParameters mSMParameters)
        {
            bool lRetVal = false;
            AP_UartShelfManager_NGCalibrationSourceSetArgs[0] = mSMParameters;
            try
            {
                lRetVal = (bool)AP_UartShelfManager_NGCalibrationSourceSetMethInfo.Invoke(m_AP_UartShelfManagerArtifact, AP_UartShelfManager_NGCalibrationSourceSetArgs);
            }
            catch (Exception)
            {
                Log.Error( GetType().Name + ": " + AP_UartShelfManager_NGCalibrationSourceSetMethInfo?.Name + " execution error");

            }

            return lRetVal;
        }

        /// <summary>
        /// Sends a heterodyne command together with the parameter block. The result is the device's
        /// bool, or false when the call throws.
        /// </summary>
        private bool AP_UartHet_NGHetSendWrapper(eHetCommand pHetCommand, ref sHetParameters mHetParameters)
        {
            bool lRetVal = false;
            AP_UartHet_NGHetSendArgs[0] = pHetCommand;
            AP_UartHet_NGHetSendArgs[1] = mHetParameters;
            try
            {
                lRetVal = (bool)AP_UartHet_NGHetSendMethInfo.Invoke(m_AP_UartHetArtifact, AP_UartHet_NGHetSendArgs);
                // MethodInfo.Invoke writes by-ref parameter results back into the argument array,
                // so reading slot 1 picks up whatever the device stored in the block. If Invoke
                // throws first, the caller's block is left as it was.
                mHetParameters = (sHetParameters)AP_UartHet_NGHetSendArgs[1];
            }
            catch (Exception)
            {
                Log.Error( GetType().Name + ": " + AP_UartHet_NGHetSendMethInfo.Name + " execution error");

            }

            return lRetVal;
        }

        /// <summary>
        /// Passes the current sweep parameters to NGIFSet on the IF artifact and returns its bool,
        /// or false when the call throws.
        /// </summary>
        private bool AP_UartIF_NGIFSetWrapper(ref sSweepParameters pSweepParameters)
        {
            bool lRetVal = false;
            AP_UartIF_NGIFSetArgs[0] = pSweepParameters;
            try
            {
                lRetVal = (bool)AP_UartIF_NGIFSetMethInfo.Invoke(m_AP_UartIFArtifact, AP_UartIF_NGIFSetArgs);
            }
            catch (Exception)
            {
                Log.Error( GetType().Name + ": " + AP_UartIF_NGIFSetMethInfo.Name + " execution error");

            }

            return lRetVal;
        }

        /// <summary>
        /// Calls Mode and returns its uint; the default of 1 is returned whenever the call throws.
        /// If no Mode method was bound, the null-conditional Invoke yields null, unboxing that to
        /// uint throws, and the exception is caught in the same way.
        /// </summary>
        private uint AP_SpiCommon_ModeWrapper(eCUATMode pMode, sSweepParameters pSweepParameters, sSweepIDPBand[] pSweepIDPsTable)
        {
            uint lRetVal = 1; // false;
            AP_SpiCommon_ModeArgs[0] = pMode;
            AP_SpiCommon_ModeArgs[1] = pSweepParameters;
            AP_SpiCommon_ModeArgs[2] = pSweepIDPsTable;
            try
            {
                lRetVal = (uint)AP_SpiCommon_ModeMethInfo?.Invoke(m_AP_SpiCommonArtifact, AP_SpiCommon_ModeArgs);
            }
            catch (Exception)
            {
                Log.Error( GetType().Name + ": " + AP_SpiCommon_ModeMethInfo?.Name + " execution error");

            }

            return lRetVal;
        }

        /// <summary>
        /// Sends the sweep parameters, the support parameters and the new-sweep flag (true unless
        /// the caller says otherwise) to NGSubspanSet.
        /// </summary>
        private bool AP_SpiCommon_NGSubspanSetWrapper(ref sSweepParameters pSweepParameters, ref sSweepSupportParameters pSweepSupportParameters, bool pNGNewStateSweep = true)
        {
            bool lRetVal = false;
            AP_SpiCommon_NGSubspanSetArgs[0] = pSweepParameters;
            AP_SpiCommon_NGSubspanSetArgs[1] = pSweepSupportParameters;
            AP_SpiCommon_NGSubspanSetArgs[2] = pNGNewStateSweep;
            try
            {
                lRetVal = (bool)AP_SpiCommon_NGSubspanSetMethInfo.Invoke(m_AP_SpiCommonArtifact, AP_SpiCommon_NGSubspanSetArgs);
            }
            catch (Exception)
            {
                Log.Error( GetType().Name + ": " + AP_SpiCommon_NGSubspanSetMethInfo.Name + " execution error");

            }

            return lRetVal;
        }

        /// <summary>
        /// Asks the SPI common artifact to step the subspan to its next frequency; by default no
        /// manual IDP is forced (flag false, value 0).
        /// </summary>
        private bool AP_SpiCommon_NGSubspanNextFreqWrapper(ref sSweepParameters pSweepParameters, bool pManualIDPSet = false, uint pManualIDPValue = 0)
        {
            bool lRetVal = false;
            AP_SpiCommon_NGSubspanNextFreqArgs[0] = pSweepParameters;
            AP_SpiCommon_NGSubspanNextFreqArgs[1] = pManualIDPSet;
            AP_SpiCommon_NGSubspanNextFreqArgs[2] = pManualIDPValue;
            try
            {
                lRetVal = (bool)AP_SpiCommon_NGSubspanNextFreqMethInfo.Invoke(m_AP_SpiCommonArtifact, AP_SpiCommon_NGSubspanNextFreqArgs);
            }
            catch (Exception)
            {
                Log.Error( GetType().Name + ": " + AP_SpiCommon_NGSubspanNextFreqMethInfo.Name + " execution error");

            }

            return lRetVal;
        }

        /// <summary>
        /// Reads CuCount through its getter; 1 is returned when the read throws.
        /// </summary>
        private int AP_SpiCommon_cuCountWrapper()
        {
            int lRetVal = 1;
            try
            {
                lRetVal = (int)AP_SpiCommon_cuCountMethInfo.Invoke(m_AP_SpiCommonArtifact, AP_SpiCommon_cuCountArgs);
            }
            catch (Exception)
            {
                Log.Error( GetType().Name + ": " + AP_SpiCommon_cuCountMethInfo.Name + " execution error");

            }

            return lRetVal;
        }

        /// <summary>
        /// Records the new mode before anything else, so the early-return checks in the other AP*
        /// methods see it at once.
        /// </summary>
        [MethodMark]
        public void APSetServiceMode(AnalogPath.eServiceMode pServiceMode)
        {

            mServiceModeState = pServiceMode;

            switch (pServiceMode)
            {

                case eServiceMode.ServiceModeOff:

                    for (int i = 0; i < CUATsCount; i++)
                    {
                        switch (m_APCUVersion)
                        {
                            case eAPCUVersion.VerSPI:
                                {
                                    break;
                                }
                        }
                    }
                    break;

                case eServiceMode.ServiceModeUARTOff:

                    for (int i = 0; i < CUATsCount; i++)
                    {
                        switch (m_APCUVersion)
                        {
                            case eAPCUVersion.VerSPI:
                                {
                                    break;
                                }
                        }
                    }
                    break;
            };
        }

        /// <summary>
        /// Returns true without calling any device.
        /// </summary>
        [MethodMark]
        public bool APStartupInit()
        {
            bool lRetVal = true;

            return lRetVal;
        }
        /// <summary>
        /// Called by APSubspanSet before every subspan is sent, so the rear IF flags follow the
        /// heterodyne choice. In auto mode exactly one of IF2_REAR and IF3_REAR ends true: for
        /// example, Het3On true gives IF2_REAR false and IF3_REAR true.
        /// </summary>
        public void UpdateIFRears(ref sSweepParameters pSweepParameters)
        {
            if (pSweepParameters.IFX_AutoMode) // automatically IF2 or IF RF
            {
                if (pSweepParameters.Het3On)
                {
                    pSweepParameters.IF2_REAR = false;
                    pSweepParameters.IF3_REAR = true;
                }
                else
                {
                    pSweepParameters.IF2_REAR = true;
                    pSweepParameters.IF3_REAR = false;
                }
            }
            // IFX_AutoMode=false remains unchanged

            // IF2_RFOut/IF3_RFOut/IFS_RFOut remains unchanged
        }
        /// <summary>
        /// Stores the subspan's start, step and count in the shared sweep parameters, refreshes the
        /// rear IF flags, then sends the whole block to NGSubspanSet. The result starts true and is
        /// ANDed with the wrapper's, so it is false only when the device returns false or the call
        /// throws. The stored block is what APSubspanNextFreq and APIFSet later send.
        /// </summary>
        [MethodMark]
        public bool APSubspanSet(UFP64 pNGSubspanStartFreq, UFP64 pNGSubspanFreqStep, uint pNGSubspanStepCount, bool pNGNewStateSweep = true)
        {
            bool lRetVal = true;
            // In UART-off service mode the subspan is not even stored: the method returns true
            // before mSweepParameters changes.
            if (mServiceModeState == AnalogPath.eServiceMode.ServiceModeUARTOff)
            {
                return lRetVal;
            }
            // Only the subspan fields are replaced; every other sweep setting, such as the test
            // flags from APCalibrationSet, is kept and sent along.
            mSweepParameters.NGSubspanStartFreq = pNGSubspanStartFreq;
            mSweepParameters.NGSubspanFreqStep = pNGSubspanFreqStep;
            mSweepParameters.NGSubspanStepCount = pNGSubspanStepCount;

            switch (m_APCUVersion)
            {
                case eAPCUVersion.VerSPI:
                    {
                        UpdateIFRears(ref mSweepParameters); //user defined 'pSweepParameters.IF_SET_FREQ'
                        lRetVal &= AP_SpiCommon_NGSubspanSetWrapper(ref mSweepParameters, ref mSweepSupportParameters, pNGNewStateSweep);
                        break;
                    }
            }

            return lRetVal;
        }

        /// <summary>
        /// Steps the subspan last set by APSubspanSet to its next frequency, passing the shared
        /// sweep parameters with no manual IDP.
        /// </summary>
        [MethodMark]
        public bool APSubspanNextFreq()
        {
            bool lRetVal = true;
            if (mServiceModeState == AnalogPath.eServiceMode.ServiceModeUARTOff)
            {
                return lRetVal;
            }
            switch (m_APCUVersion)
            {
                case eAPCUVersion.VerSPI:
                    {
                        lRetVal &= AP_SpiCommon_NGSubspanNextFreqWrapper(ref mSweepParameters);
                        break;
                    }
            }

            return lRetVal;
        }

        /// <summary>
        /// Builds the shelf-manager calibration state from two choices, sends it to every shelf
        /// manager reached over UART, then sets the presenter test flags in the sweep parameters.
        /// Those flags are only stored and reach a device the next time the sweep block is sent,
        /// for example by APSubspanSet or APIFSet. Example: CalGeneratorNoise with PhaseInputRFIn3
        /// gives Spdt2On, LED2 green, LED3 off, LED4 red, Spdt1Off and LED5 green, then PresTstIn
        /// off and PresTstOut on.
        /// </summary>
        [MethodMark]
        public bool APCalibrationSet(eCalGenerator pGenerator, ePhaseInput pPhaseInput)
        {
            bool lRetVal = true;
            if (mServiceModeState == AnalogPath.eServiceMode.ServiceModeUARTOff)
            {
                return lRetVal;
            }
            // Values outside the three handled cases, such as _CountCalGenerator, leave the
            // generator-related fields as they were.
            switch (pGenerator)
            {
                case eCalGenerator.CalGeneratorNone:
                    mSMParameters.mCalSpdt2 = eCalSpdt2.Spdt2Off; // нет генерации
                    mSMParameters.mCalLed4 = eCalLed.LedGreen;
                    mSMParameters.mCalLed3 = eCalLed.LedOff;
                    mSMParameters.mCalLed2 = eCalLed.LedOff;
                    break;
                case eCalGenerator.CalGeneratorMPR50:
                    mSMParameters.mCalSpdt2 = eCalSpdt2.Spdt2Off;
                    mSMParameters.mCalLed4 = eCalLed.LedGreen;
                    mSMParameters.mCalLed3 = eCalLed.LedGreen;
                    mSMParameters.mCalLed2 = eCalLed.LedOff;
                    break;
                case eCalGenerator.CalGeneratorNoise:
                    mSMParameters.mCalSpdt2 = eCalSpdt2.Spdt2On;
                    mSMParameters.mCalLed4 = eCalLed.LedRed;
                    mSMParameters.mCalLed3 = eCalLed.LedOff;
                    mSMParameters.mCalLed2 = eCalLed.LedGreen;
                    break;
            }
            // RFIn and RFIn2 set the same switch and LED here; they differ only in the test flags
            // set further down.
            switch (pPhaseInput)
            {
                case ePhaseInput.PhaseInputRFIn:
                    mSMParameters.mCalSpdt1 = eCalSpdt1.Spdt1On;
                    mSMParameters.mCalLed5 = eCalLed.LedRed;
                    break;
                case ePhaseInput.PhaseInputRFIn2:
                    mSMParameters.mCalSpdt1 = eCalSpdt1.Spdt1On;
                    mSMParameters.mCalLed5 = eCalLed.LedRed;
                    break;
                case ePhaseInput.PhaseInputRFIn3:
                    mSMParameters.mCalSpdt1 = eCalSpdt1.Spdt1Off;
                    mSMParameters.mCalLed5 = eCalLed.LedGreen;
                    break;
            }
            // One send per matching config entry, each to the same shelf-manager artifact with the
            // same block. The results are ANDed, so with no matching entry the result stays true.
            for (int i = 0; i < mConfig.Length; i++)  //  свежий фикс в OSP 3 
            {
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modShelfManager && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    lRetVal &= AP_UartShelfManager_NGCalibrationSourceSetWrapper(ref mSMParameters);
                }
            }

            switch (pPhaseInput)
            {
                case ePhaseInput.PhaseInputRFIn:
                    mSweepParameters.PresTstIn = ePresTstIn.tstinoff;
                    mSweepParameters.PresTstOut = ePresTstOut.tstoutoff;
                    break;
                case ePhaseInput.PhaseInputRFIn2:
                    mSweepParameters.PresTstIn = ePresTstIn.tstinon;
                    mSweepParameters.PresTstOut = ePresTstOut.tstoutoff;
                    break;
                case ePhaseInput.PhaseInputRFIn3:
                    mSweepParameters.PresTstIn = ePresTstIn.tstinoff;
                    mSweepParameters.PresTstOut = ePresTstOut.tstouton;
                    break;
            }

            return lRetVal;
        }

        [MethodMark]
        public bool APSendHet(eHetCommand pHetCommand, ref sHetParameters pHetParameters)
        {
            bool lRetVal = false;
            // The block is stored before the service-mode check, so in UART-off mode it still
            // replaces mHetParameters even though nothing is sent and true is returned.
            mHetParameters = pHetParameters;
            if (mServiceModeState == AnalogPath.eServiceMode.ServiceModeUARTOff)
            {
                return true;
            }
            // Results are ORed starting from false, so the method returns true if at least one
            // UART heterodyne entry accepted the command and false when mConfig has no such entry.
            // After each send the caller's block receives the values the device wrote back.
            for (int i = 0; i < mConfig.Length; i++)  //  свежий фикс в OSP 3 
            {
                if ((((sCUData)mConfig[i].Config).CUATType == eCUATType.modHet) && (((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART))
                {
                    lRetVal |= AP_UartHet_NGHetSendWrapper(pHetCommand, ref mHetParameters);
                    pHetParameters = mHetParameters;
                }
            }

            return lRetVal;
        }

        /// <summary>
        /// Sends the current sweep parameters to the IF artifact once per UART
        /// intermediate-frequency entry. No service-mode check is made here, and the result stays
        /// true when no entry matches.
        /// </summary>
        [MethodMark]
        public bool APIFSet()
        {
            bool lRetVal = true;

            for (int i = 0; i < mConfig.Length; i++)  //  свежий фикс в OSP 3 
            {
                if ((((sCUData)mConfig[i].Config).CUATType == eCUATType.modInfreq) && (((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART))
                {
                    lRetVal &= AP_UartIF_NGIFSetWrapper(ref mSweepParameters);
                }
            }
            return lRetVal;
        }

        /// <summary>
        /// For each config entry, calls NGGETT with no arguments on the UART artifact matching its
        /// type (presenter, IF or heterodyne). Results are ANDed, and an invocation that throws is
        /// logged and leaves the result unchanged, so only an explicit false from a device makes
        /// the method return false.
        /// </summary>
        [MethodMark]
        public bool APGETT()
        {
            bool lRetVal = true;
            // The three checks below test one entry's CUATType, so each entry reaches at most one
            // device.
            for (int i = 0; i < mConfig.Length; i++)  //  свежий фикс в OSP 3 
            {
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modPres && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        lRetVal &= (bool)AP_UartPres_NGGETTMethInfo.Invoke(m_AP_UartPresArtifact, AP_UartPres_NGGETTArgs);
                    }
                    catch (Exception)
                    {
                        Log.Error( GetType().Name + ": " + AP_UartPres_NGGETTMethInfo.Name + " execution error");

                    }

                }
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modInfreq && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        lRetVal &= (bool)AP_UartIF_NGGETTMethInfo.Invoke(m_AP_UartIFArtifact, AP_UartIF_NGGETTArgs);
                    }
                    catch (Exception)
                    {
                        Log.Error( GetType().Name + ": " + AP_UartIF_NGGETTMethInfo.Name + " execution error");

                    }
                }
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modHet && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        lRetVal &= (bool)AP_UartHet_NGGETTMethInfo.Invoke(m_AP_UartHetArtifact, AP_UartHet_NGGETTArgs);
                    }
                    catch (Exception)
                    {
                        Log.Error( GetType().Name + ": " + AP_UartHet_NGGETTMethInfo.Name + " execution error");

                    }
                }
            }

            return lRetVal;
        }

        /// <summary>
        /// Runs the same scan as APGETT but calls NGGETPMON; results are ANDed and thrown
        /// invocations are handled in the same way.
        /// </summary>
        [MethodMark]
        public bool APGETPMON()
        {
            bool lRetVal = true;
            for (int i = 0; i < mConfig.Length; i++)  //  свежий фикс в OSP 3 
            {
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modPres && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        lRetVal &= (bool)AP_UartPres_NGGETPMONMethInfo.Invoke(m_AP_UartPresArtifact, AP_UartPres_NGGETPMONArgs);
                    }
                    catch (Exception)
                    {
                        Log.Error( GetType().Name + ": " + AP_UartPres_NGGETPMONMethInfo.Name + " execution error");

                    }

                }
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modInfreq && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        lRetVal &= (bool)AP_UartIF_NGGETPMONMethInfo.Invoke(m_AP_UartIFArtifact, AP_UartIF_NGGETPMONArgs);
                    }
                    catch (Exception)
                    {
                        Log.Error( GetType().Name + ": " + AP_UartIF_NGGETPMONMethInfo.Name + " execution error");

                    }
                }
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modHet && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        lRetVal &= (bool)AP_UartHet_NGGETPMONMethInfo.Invoke(m_AP_UartHetArtifact, AP_UartHet_NGGETPMONArgs);
                    }
                    catch (Exception)
                    {
                        Log.Error(GetType().Name + ": " + AP_UartHet_NGGETPMONMethInfo.Name + " execution error");

                    }
                }
            }

            return lRetVal;
        }

        /// <summary>
        /// Collects one cCUATData per UART entry of presenter, IF, heterodyne or shelf-manager type
        /// by reading the CUATData property of that unit's artifact. A read that throws is logged
        /// and adds nothing, so the list can be shorter than the number of matching entries, and it
        /// is empty when none match. Two entries of the same type read the same artifact twice.
        /// </summary>
        [MethodMark]
        public List<cCUATData> APGetCUATData()
        {
            List<cCUATData> CUATSInfo = new List<cCUATData>();
            for (int i = 0; i < mConfig.Length; i++)  //  свежий фикс в OSP 3 
            {
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modPres && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        cCUATData CUATi = (cCUATData)AP_UartPres_mCUATDataMethInfo.Invoke(m_AP_UartPresArtifact, AP_UartPres_mCUATDataArgs);
                        CUATSInfo.Add(CUATi);
                    }
                    catch (Exception)
                    {
                        Log.Error( GetType().Name + ": " + AP_UartPres_mCUATDataMethInfo.Name + " execution error");

                    }

                }
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modInfreq && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        // The IF, heterodyne and shelf-manager argument arrays for this read are
                        // never allocated and stay null; MethodInfo.Invoke accepts null as the
                        // argument list for a method without parameters, which a property getter
                        // is.
                        cCUATData CUATi = (cCUATData)AP_UartIF_mCUATDataMethInfo.Invoke(m_AP_UartIFArtifact, AP_UartIF_mCUATDataArgs);
                        CUATSInfo.Add(CUATi);
                    }
                    catch (Exception)
                    {
                        Log.Error( GetType().Name + ": " + AP_UartIF_mCUATDataMethInfo.Name + " execution error");

                    }
                }
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modHet && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        cCUATData CUATi = (cCUATData)AP_UartHet_mCUATDataMethInfo.Invoke(m_AP_UartHetArtifact, AP_UartHet_mCUATDataArgs);
                        CUATSInfo.Add(CUATi);
                    }
                    catch (Exception)
                    {
                        Log.Error( GetType().Name + ": " + AP_UartHet_mCUATDataMethInfo.Name + " execution error");

                    }
                }
                if (((sCUData)mConfig[i].Config).CUATType == eCUATType.modShelfManager && ((sCUData)mConfig[i].Config).CUATConnectType == eCUATConnectType.modConnTypeUART)
                {
                    try
                    {
                        cCUATData CUATi = (cCUATData)AP_UartShelfManager_mCUATDataMethInfo.Invoke(m_AP_UartShelfManagerArtifact, AP_UartShelfManager_mCUATDataArgs);
                        CUATSInfo.Add(CUATi);
                    }
                    catch (Exception)
                    {
                        Log.Error( GetType().Name + ": " + AP_UartShelfManager_mCUATDataMethInfo.Name + " execution error");

                    }
                }
            }
            return CUATSInfo;
        }

        /// <summary>
        /// Interface generation of the APCUs; enum_count equals the number of real values, and only
        /// VerSPI is handled in this class.
        /// </summary>
        public enum eAPCUVersion
        {
            VerNone = 0,
            VerUART = 1,
            VerSPI = 2,
            enum_count = 3,
        }

        /// <summary>
        /// Calibration source chosen in APCalibrationSet; _CountCalGenerator equals the number of
        /// real sources and has no case there.
        /// </summary>
        public enum eCalGenerator
        {
            CalGeneratorNone = 0,
            CalGeneratorMPR50 = 1,
            CalGeneratorNoise = 2,
            _CountCalGenerator = 3,
        }

        /// <summary>
        /// RF input chosen in APCalibrationSet; each of the three values sets its own combination
        /// of Spdt1, LED5 and presenter test flags.
        /// </summary>
        public enum ePhaseInput
        {
            PhaseInputRFIn = 0,
            PhaseInputRFIn2 = 1,
            PhaseInputRFIn3 = 2,
            _CountPhaseInput = 3,
        }

        /// <summary>
        /// Modes stored by APSetServiceMode; only ServiceModeUARTOff changes behaviour, through the
        /// early returns in the sending methods.
        /// </summary>
        public enum eServiceMode
        {
            ServiceModeOff = 0,
            ServiceModeUARTOff = 1,
        }
    }
}
        #endregion method_wrappers
