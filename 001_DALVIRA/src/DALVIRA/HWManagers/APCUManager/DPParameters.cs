using DALVIRA.Abstraction;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelleVo.DPParameters;
using static DALVIRA.HWManagers.APCUManager.APCUsCommonRoutines;

namespace DALVIRA.HWManagers.APCUManager
{
    /// <summary>
    /// Device parameters of the analog path, read from DPParameters.json beside this assembly: the
    /// coefficient files of each temperature range, the current range, and the units with their
    /// connection (a UART unit names its serial port in CUATUARTObject.connectionPort).
    /// </summary>
    public class DPParameters
    {
        public class ATParam
        {
            public string PresFileName;
            public string IFFileName;
        }

        public class ATParametersSet
        {
            public ATParam[] m_ATParams;
            public eATTemperature m_In_ATTemperature;
        }

        public class ATUnit
        {
            public string Name;
            public sCUData Config;
        }

        public ATParametersSet ATParameters;
        public ATUnit[] ATUnits;

        public static DPParameters Value { get; private set; }

        /// <summary>The units as AnalogPath.mConfig holds them.</summary>
        public ATConfigTeg[] ATConfig => ATUnits.Select(u => new ATConfigTeg { Name = u.Name, Config = u.Config }).ToArray();

        public static void Init(IManager pManager)
        {
            string lPath = Path.Join(Path.GetDirectoryName(typeof(DPParameters).Assembly.Location), "DPParameters.json");
            Value = JsonSerializer.Deserialize<DPParameters>(File.ReadAllText(lPath),
                new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } });
            NLog.LogManager.GetCurrentClassLogger().Info("{0}: параметры {1} загружены, блоков: {2}", pManager.ID, lPath, Value.ATUnits.Length);
        }
    }
}
