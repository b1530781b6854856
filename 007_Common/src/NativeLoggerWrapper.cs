/*
 * Forwards log messages from the native StreamAudioPlayer library to NLog, with a shared instance
 * exposed through Instance. The constructor gets the logger and binds a delegate to Log. Init
 * passes that delegate to the native SetLogger export, so native code can call back with a level
 * byte and a text. Log then maps the byte onto the matching NLog method.
 */
using System;
using System.Runtime.InteropServices;

using NLog;

public class NativeLoggerWrapper : IDisposable
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void Callback(byte level, string text);

    [DllImport("StreamAudioPlayer.dll", EntryPoint = "SetLogger")]
    private static extern void SetLogger(Callback fn); 

    private Logger _logger;
    
    /// <summary>
    /// Holding the delegate in a field keeps it referenced, so the garbage collector cannot reclaim
    /// it while native code may still call it.
    /// </summary>
    private Callback _method;
    
    private static NativeLoggerWrapper _instance = new NativeLoggerWrapper();

    public static NativeLoggerWrapper Instance
    {
        get { return _instance; }
    }
    
    public void Init()
    {
        SetLogger(_method);
    
        Log((byte)LogLevel.Info, "NativeLoggerWrapper inited");
    }

    public void Log(byte level, string text)
    {
        // Level bytes follow LogLevel order, from 0 for Trace to 5 for Fatal; any other value
        // matches no case, and the message is dropped silently.
        switch ((LogLevel)level)
        {
            case LogLevel.Trace:
                _logger.Trace(text);
                break;
            case LogLevel.Debug:
                _logger.Debug(text);
                break;
            case LogLevel.Info:
                _logger.Info(text);
                break;
            case LogLevel.Warn:
                _logger.Warn(text);
                break;
            case LogLevel.Error:
                _logger.Error(text);
                break;
            case LogLevel.Fatal:
                _logger.Fatal(text);
                break;
        }
    }
    
    public enum LogLevel
    {
        /// <summary>
        /// Trace logging level.
        /// </summary>
        Trace,

        /// <summary>
        /// Debug logging level.
        /// </summary>
        Debug,

        /// <summary>
        /// Info logging level.
        /// </summary>
        Info,

        /// <summary>
        /// Warn logging level.
        /// </summary>
        Warn,

        /// <summary>
        /// Error logging level.
        /// </summary>
        Error,

        /// <summary>
        /// Fatal logging level.
        /// </summary>
        Fatal
    }
    
    public NativeLoggerWrapper()
    {
        _logger = LogManager.GetCurrentClassLogger();
        _method = Log;
    }
    
    public void Dispose()
    {
    }
}
