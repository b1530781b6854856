/*
 * Runs line-based command and reply exchanges over one serial port, with a mutex so that only one
 * exchange uses the port at a time. The parameterless constructor creates the mutex, logger and
 * port and applies 115200 baud, 8 data bits, no parity, one stop bit, no handshake, 1000 ms
 * timeouts and a CRLF line end. The other constructor runs that one first and then replaces every
 * setting from the caller's struct. CUAT_queryData opens the port if it has to, writes the
 * command, polls until the reply ends in OK, and hands back the lines between the first line and
 * the OK.
 */
using System;
using System.Threading;
using System.Timers;
using System.IO.Ports;
using NLog;

namespace DALVIRA.HWManagers.APCUManager
{
    public class UARTsCommonRoutines
    {
        /// <summary>
        /// Neither constructor sets PortName, so the port opens under whatever name it holds when
        /// the first query runs.
        /// </summary>
        public SerialPort CUATSerialPort;
        /// <summary>
        /// Held for the whole of CUAT_queryData so that one caller's write and polling are not
        /// mixed with another's; being a Mutex, it must be released on the thread that took it.
        /// </summary>
        protected internal Mutex mPortMutex;

        public struct  sCUATsPortsCommonParams
        {
            public int       BaudRate;   //скорость передачи (бит/сек)
            public Parity    Parity;     //контроль четности.
            public int       DataBits;   //количество бит данных.
            public StopBits  StopBits;   //стоп-биты.
            public Handshake Handshake;  //управление потоком.
            public int       ReadTimeout;
            public int       WriteTimeout;
            public string    NewLine;    //признак конца команды
        }

        public UARTsCommonRoutines()
        {
            Log = LogManager.GetCurrentClassLogger();

            mPortMutex = new System.Threading.Mutex();

            CUATSerialPort = new SerialPort();

            // Every field is assigned before it is read, which is what makes this local struct
            // usable without new.
            sCUATsPortsCommonParams UpcuCommonPortParams;

            UpcuCommonPortParams.BaudRate = 115200;
            UpcuCommonPortParams.Parity = Parity.None;
            UpcuCommonPortParams.DataBits = 8;
            UpcuCommonPortParams.StopBits = StopBits.One;
            UpcuCommonPortParams.Handshake = Handshake.None;
            UpcuCommonPortParams.ReadTimeout = 1000;
            UpcuCommonPortParams.WriteTimeout = 1000;
            UpcuCommonPortParams.NewLine = "\r\n";

            CUATSerialPort.BaudRate = UpcuCommonPortParams.BaudRate;
            CUATSerialPort.Parity = UpcuCommonPortParams.Parity;
            CUATSerialPort.DataBits = UpcuCommonPortParams.DataBits;
            CUATSerialPort.StopBits = UpcuCommonPortParams.StopBits;
            CUATSerialPort.Handshake = UpcuCommonPortParams.Handshake;
            CUATSerialPort.ReadTimeout = UpcuCommonPortParams.ReadTimeout;
            CUATSerialPort.WriteTimeout = UpcuCommonPortParams.WriteTimeout;
            CUATSerialPort.NewLine = UpcuCommonPortParams.NewLine;
        }

        /// <summary>
        /// Every field is copied, so the caller has to fill all of them; SerialPort rejects a zero
        /// baud rate or a null NewLine, which is what a default struct would hold.
        /// </summary>
        public UARTsCommonRoutines(sCUATsPortsCommonParams CUATsPortsCommonParams) : this()
        {
            CUATSerialPort.BaudRate = CUATsPortsCommonParams.BaudRate;
            CUATSerialPort.Parity = CUATsPortsCommonParams.Parity;
            CUATSerialPort.DataBits = CUATsPortsCommonParams.DataBits;
            CUATSerialPort.StopBits = CUATsPortsCommonParams.StopBits;
            CUATSerialPort.Handshake = CUATsPortsCommonParams.Handshake;
            CUATSerialPort.ReadTimeout = CUATsPortsCommonParams.ReadTimeout;
            CUATSerialPort.WriteTimeout = CUATsPortsCommonParams.WriteTimeout;
            CUATSerialPort.NewLine = CUATsPortsCommonParams.NewLine;
        }
        Logger Log { get; }
        /// <summary>
        /// Returns true only when the reply carries OK as its last line, and only then is
        /// pDataRsesultArray filled; on every other path it is left null.
        /// </summary>
        public bool CUAT_queryData(string pCommand, out string[] pDataRsesultArray) 
        {
            bool lRetCode = false;
            string lDataRsesultString = "";
            pDataRsesultArray = null;
            mPortMutex.WaitOne();

            if (CUATSerialPort.IsOpen == false)
            {
                // Tries to open the port at most three times, logging each failure, and stops as
                // soon as the port reports open.
                int portOpenRetryCnt = 3;//обязательно повтор!
                while ((portOpenRetryCnt > 0) && (CUATSerialPort.IsOpen == false))
                {
                    try
                    {
                        CUATSerialPort.Open();
                    }
                    catch (Exception)
                    {
                        Log.Error("CUAT_queryData: COM-порт не открыт (COM: " + CUATSerialPort.PortName + ")");
                    }
                    portOpenRetryCnt--;
                }
            }
            if (CUATSerialPort.IsOpen)
            {
                try
                {
                    // Drains any bytes already waiting, so leftover text is not taken as part of
                    // this command's reply.
                    string lDataRsesultStringBefore = CUATSerialPort.ReadExisting();
                    CUATSerialPort.Write(pCommand);
                    Log.Debug("pCommand " + pCommand);
                }
                catch (Exception)
                {
                    Log.Error("CUAT_queryData: ошибка записи в COM-порт (COM: " + CUATSerialPort.PortName + ")");
                    lRetCode = false;
                }

                // Spins for 50 ms without sleeping, and while still holding the mutex, before the
                // first read.
                var t = DateTime.Now;
                while ((DateTime.Now - t).TotalMilliseconds < 50) { }

                int lOkPos = 0;
                t = DateTime.Now;
                // Keeps appending whatever has arrived for up to ReadTimeout ms (1000 by default).
                // The text is uppercased so that a lowercase ok also matches.
                while ((DateTime.Now - t).TotalMilliseconds < CUATSerialPort.ReadTimeout)
                {
                    lDataRsesultString += CUATSerialPort.ReadExisting();

                    lDataRsesultString = lDataRsesultString.ToUpper();
                    // The "*" prefix shifts every index up by one, so a reply that starts with
                    // CRLF OK CRLF gives 1 rather than 0 and still passes the > 0 test.
                    lOkPos = ("*" + lDataRsesultString).IndexOf("\r\nOK\r\n");
                    if (lOkPos > 0) break;
                }

                Log.Debug("lDataRsesultString " + lDataRsesultString);

                if (lOkPos > 0)
                {
                    // Example: "\r\n+X: 1\r\n\r\nOK\r\n" splits into "", "+X: 1", "", "OK", ""
                    // (length 5).
                    string[] lDataRsesultArray = lDataRsesultString.Split("\r\n");
                    if (lDataRsesultArray.Length > 0)
                    {
                        // In that example element 3 is "OK", so the result has 5 - 3 = 2 entries:
                        // "+X: 1" and "". The first element and the OK with the empty tail after
                        // it are dropped.
                        if (lDataRsesultArray[lDataRsesultArray.Length - 2].ToUpper() == "OK")
                        {
                            pDataRsesultArray = new string[lDataRsesultArray.Length - 3];

                            for (int cnt = 0; cnt < (lDataRsesultArray.Length - 3); cnt++)
                            {
                                pDataRsesultArray[cnt] = lDataRsesultArray[cnt + 1];
                            }

                            lRetCode = true;
                        }
                        else
                        {
                            Log.Error("CUAT_queryData: ошибка команды (OK не последний)");
                            lRetCode = false;
                        }
                    }
                    else
                    {
                        Log.Error("CUAT_queryData: lDataRsesultArray.Length = 0");
                        lRetCode = false;
                    }
                }
                else
                {
                    // Reached when the polling time ran out without the CRLF OK CRLF sequence
                    // arriving.
                    Log.Warn("CUAT_queryData: ошибка команды (OK не найден) (COM: " + CUATSerialPort.PortName + ")");
                    lRetCode = false;
                }
            }
            else
            {
                Log.Error("CUAT_queryData: COM-порт (COM: " + CUATSerialPort.PortName + ") закрыт");
                lRetCode = false;
            }

            mPortMutex.ReleaseMutex();
            
            return lRetCode;
        }
    }
}
