/*
 * Wraps the native StreamAudioPlayer.dll audio functions as an artifact the manager creates by
 * reflection and finds under Type "default_hw" and ID "SoundPlayer". The host calls Init with a
 * reader pointer and the audio format, then Start and Stop, which forward directly to the native
 * exports.
 */
using System;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using Dalvira = DALVIRA.Abstraction;

using System.Runtime.InteropServices;

namespace DALVIRA.HWManagers.PCDeviceManager
{
    public class SoundPlayer : IArtifact
    {
        /// <summary>
        /// These exports are bound on their first call, so a missing DLL only shows up when Init or
        /// Start runs.
        /// </summary>
        [DllImport("StreamAudioPlayer.dll")]
        public static extern char initAudioManager(IntPtr reader, UInt32 frequency, byte channels, byte depth, UInt32 blockCapacity);
        [DllImport("StreamAudioPlayer.dll")]
        public static extern void setFrequency(UInt32 frequency);
        [DllImport("StreamAudioPlayer.dll")]
        public static extern UInt32 getFrequency();
        [DllImport("StreamAudioPlayer.dll")]
        public static extern char playAudio();
        [DllImport("StreamAudioPlayer.dll")]
        public static extern char stopAudio();


        public const string ARTEFACT_ID = "SoundPlayer";
        public string Type { get { return "default_hw"; } }
        public string ID { get { return ARTEFACT_ID; } }
        public string Parameter { get { return ""; } }

        public event EventHandler OnArtifactEvent;
        private bool _ready = false;
        public bool Ready { get { return this._ready; } }

        [MethodMark]
        public void Init(IntPtr bufferReader, UInt32 frequency, byte channels, byte depth, UInt32 blockCapacity)
        {
            initAudioManager(bufferReader, frequency, channels, depth, blockCapacity);
            // Ready becomes true once the native call returns, and nothing sets it back to false,
            // Stop included.
            this._ready = true;
        }

        [MethodMark]
        public void Start()
        {
            playAudio();
        }

        [MethodMark]
        public void Stop()
        {
            stopAudio();
        }


    }
}
