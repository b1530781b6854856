/*
 * Loads APCU calibration tables: preselector filters and a second IF table, read from files named
 * by the current temperature entry of the shared DPParameters, plus a fixed two-entry table of LN
 * ranges. One shared instance is exposed through Value, and its tables stay null until
 * APCUCoefficients2 is called on it. That method fills the tables and passes them to setPresTable
 * and setIFTable. It also returns them through its ref parameters and keeps them in fields for the
 * read-only properties. Mock environment flags make it read the files from the build output folder
 * instead of the user profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DALVIRA.HWManagers.APCUManager;
using static DALVIRA.HWManagers.APCUManager.APCUsCommonRoutines;
using NLog;

namespace VelleVo.FPGADevice.SharedModules.Hardware
{
    class APCUCoefficients
    {
        // Список ПФ
        private sIFItemData[] m_LNAOnNorms;
        // Список ПФ
        private sIFItemData[] m_LNAOffNorms;
        // Список ПФ
        private sIFItemDataWP1[] m_IF2TableWP1;
        // Список ПФ
        private sPresItemData[] m_PresFilters;
        // Данные ГУНов
        private sLNItemData[] m_LNItemData;

        protected Logger Log { get; set; }

        /// <summary>
        /// Not a constructor but a plain method, so the properties return no loaded data until it
        /// runs. Both arguments are overwritten, so the caller's variables end up referring to the
        /// same arrays this object stores.
        /// </summary>
        public void APCUCoefficients2(
            ref sIFItemDataWP1[] m_IF2TableWP1,
            ref sPresItemData[] m_PresFilters)
        {
            Log = LogManager.GetCurrentClassLogger();
            // The array has one slot per eLNs member, so two slots. LN4 gets 30e6 to 4e9 and LN40
            // gets 30e6 to 43e9.
            m_LNItemData = new sLNItemData[(int)eLNs._enum_count];
            m_LNItemData[(int)eLNs.LN4].LNStartIDI = 0x8800;
            m_LNItemData[(int)eLNs.LN4].LNFreqStart = 30e6;
            m_LNItemData[(int)eLNs.LN4].LNFreqEnd = 4e9;
            m_LNItemData[(int)eLNs.LN40].LNStartIDI = 0x9000;
            m_LNItemData[(int)eLNs.LN40].LNFreqStart = 30e6;
            m_LNItemData[(int)eLNs.LN40].LNFreqEnd = 43e9;

            CoefReader<sIFItemData> m_IFLoader = new CoefReader<sIFItemData>();
            var m_IF2WP1Loader = new CoefReader<sIFItemDataWP1>();
            var m_PresLoader =  new CoefReader<sPresItemData>();
            string sPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // This keeps the assembly folder with its trailing separator, e.g. "/app/x.dll"
            // becomes "/app/".
            sPath = sPath.Remove(sPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);

            // A missing variable reads as "0". Only the exact string "1" counts as on, so a value
            // such as "true" still loads from the user profile.
            string mockFlag = Environment.GetEnvironmentVariable("XDMAmock") ?? "0";
            string apcuMockFlag = Environment.GetEnvironmentVariable("APCUmock") ?? "0";
            ConsoleColor preConsoleColor = Console.ForegroundColor;

            // On real hardware the files are read from a Phase folder under the user's home
            // directory, e.g. ~/Phase/<PresFileName>.
            var sFileName = System.IO.Path.Join(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Phase");

            // The m_ATParams entry chosen by m_In_ATTemperature names both files, so which tables
            // load depends on that index at call time.
            if (DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_ATParams[(int)DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_In_ATTemperature].PresFileName != null)
            {
                string sLoadString;
                if (!(mockFlag == "1" || apcuMockFlag == "1"))
                { 
                    // Загрузить правильные фильтры преселектров
                    sLoadString = System.IO.Path.Join(sFileName, DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_ATParams[(int)DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_In_ATTemperature].PresFileName);
                } 
                else
                {
                    // In mock mode the same file name is looked up in BuildResources beside the
                    // assembly, e.g. /app/BuildResources/<name>.
                    sLoadString = System.IO.Path.Join(sPath, "BuildResources", DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_ATParams[(int)DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_In_ATTemperature].PresFileName);
                }
                Log.Debug($"Загрузка фильтров преселектора: {sLoadString}");
                m_PresFilters = m_PresLoader.LoadFromFile(sLoadString);
                Log.Debug($"Фильтры преселектора загружены");
            }
            else
            {
                Log.Error("Файл фильтров преселектора не найден");
                // With no file name, an array of 2048 default-valued entries is used instead, so
                // later indexing does not meet null.
                m_PresFilters = new sPresItemData[2048];
            }

            if (DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_ATParams[(int)DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_In_ATTemperature].IFFileName != null)
            {
                string sLoadString;
                if (!(mockFlag == "1" || apcuMockFlag == "1"))
                {
                    sLoadString = System.IO.Path.Join(sFileName, DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_ATParams[(int)DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_In_ATTemperature].IFFileName);
                }
                else
                {
                    sLoadString = System.IO.Path.Join(sPath, "BuildResources", DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_ATParams[(int)DALVIRA.HWManagers.APCUManager.DPParameters.Value.ATParameters.m_In_ATTemperature].IFFileName);
                }
                Log.Debug($"Загрузка таблицы ПЧ2: {sLoadString}");
                m_IF2TableWP1 = m_IF2WP1Loader.LoadFromFile(sLoadString);
                Log.Debug($"Таблица ПЧ2 загружена");
            }
            else
            {
                Log.Error("Файл таблица ПЧ2 не найден");
                m_IF2TableWP1 = new sIFItemDataWP1[2048];
            }
            // Whichever tables resulted, loaded or default, are handed to the common APCU
            // routines.
            setPresTable(m_PresFilters);
            setIFTable(m_IF2TableWP1);
            // The parameter names hide the fields, so this. is required; without it these lines
            // would only assign each parameter to itself.
            this.m_PresFilters = m_PresFilters;
            this.m_IF2TableWP1 = m_IF2TableWP1;
        }

        /// <summary>
        /// Built with the implicit parameterless constructor, which leaves every table field null.
        /// </summary>
        static APCUCoefficients m_Value = new APCUCoefficients();

        public static APCUCoefficients Value
        {
            get
            {
                return m_Value;
            }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so element changes made through it are seen
        /// by every other reader.
        /// </summary>
        public sIFItemDataWP1[] IF2TableWP1
        {
            get 
            { 
                return m_IF2TableWP1;
            }
        }

        public sPresItemData[] PresFilters
        {
            get
            {
                return m_PresFilters;
            }
        }

        public sLNItemData[] LNItemData
        {
            get
            {
                return m_LNItemData;
            }
        }

        /// <summary>
        /// Each member indexes m_LNItemData. _enum_count must stay last because its value sets the
        /// array size.
        /// </summary>
        public enum eLNs
		{ 
            LN4,
            LN40,
			_enum_count
		}
    }
}
