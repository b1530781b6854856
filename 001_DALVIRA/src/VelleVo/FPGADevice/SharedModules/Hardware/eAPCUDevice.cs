using VelleVo.DPParameters;
using System;



namespace VelleVo.FPGADevice.SharedModules.Hardware
{
    #region Описание типов
    public delegate void ApcuDelegate(Object _Sender, APCUEventArgs _Args);

    public enum eAPCUVersion
    {
        VerNone = 0,      // исключительная ситуация - работа невозможна
        VerUART = 1,      // command-protocol
        VerSPI = 2,       // eAPCU_Block-protocol
        /// <summary>
        /// VerUART | VerSPI gives 3, so this can be tested bit by bit against the single-protocol
        /// values.
        /// </summary>
        VerBOTH = VerUART | VerSPI, // могут работать оба протокола

        /// <summary>
        /// Follows VerBOTH, so it equals 4. It is not the number of members and is not a flag
        /// value.
        /// </summary>
        enum_count
    };

    public enum ePhaseInput
    {
	    PhaseInputRFIn,         //RF-вход
        PhaseInputRFIn2,        //RF-вход 2 - exists only for external PLL - revF or higher
        PhaseInputRFIn3,        //RF-вход 3 - exists only for external PLL - revF or higher

	    /// <summary>
	    /// Count sentinel; it must stay after the real inputs.
	    /// </summary>
	    _CountPhaseInput        //Кол-во типов входов - индикатор
    };

    public enum eCalGenerator
    {
        CalGeneratorNone = 0,           // все источники калибровочной мощности отключены, выходы CH-генератора отключены
        CalGeneratorMPR50,              // установленна максимальная мощность, выход ВЧ разъема "Цал/ЦаАПЧ" COM_CAL_50_OUT
        CalGeneratorNoise,              // шумовой источник, выход NOISE COM_NOISE_BYPASS
        /// <summary>
        /// Count sentinel; CalGeneratorNone is 0, so the count includes the "all off" state.
        /// </summary>
        _CountCalGenerator              // Кол-во типов входов - индикатор
    };


    //==========================================================================================
    // Структура для хранения информации о частоте и шагах для формирования LO и калибровок для IF.
    public struct sIFItemData
    {
        public double freqHz;			// Frequency value baseline in Hz
        public int inter_step_kHz;      // interpolation step in kHz
        public int dac0;				//code for the DAC0
        public int dac1;				//code for the DAC1
        public int dac2;				//code for the DAC2
        public int dac3;				//code for the DAC3
        public int att2;				//code for the ADC
    };
    // Структура для хранения информации о точках перехода линейного режима к мультилинейному для диапазона LO.
    public struct sLNItemData
    {
        public uint LNStartIDI;         //порядковый номер калибровочной точки
        public double LNFreqStart;      //начало калибровочного участка
        public double LNFreqEnd;        //конец калибровочного участка
    }
    //Версия прошивки платы APCU c информацией о режимах работы
    public struct sApcuVersion
    {
        private byte hw;		//номер аппаратной версии
        private byte sw_major;
        private byte sw_minor;
        private byte sw_subminor;
        private byte sw_build;
    }

    /// <summary>
    /// Values are implicit, starting at 0; inserting a member renumbers every member after it.
    /// </summary>
    public enum ePresIDPFilter
    {
        PRES_FILT_NONE,							//не стоит ни какой фильтр
        PRES_FILT_LOWBAND_BYPASS,		//проба мимо фильтров
        PRES_FILT_IF30MHZ,	    				//IF 30 MHz выход

        PRES_FILT_LPF320,						//LPF 320 MHz фильтр
        PRES_FILT_F160480,				        //1.6 - 4.8 GHz фильтр
        PRES_FILT_F320640,						//3.2 - 6.4 GHz фильтр
        PRES_FILT_F480800,						//4.8 - 8.0 GHz фильтр
        PRES_FILT_F6401200,				        //6.4 - 12.0 GHz фильтр
        PRES_FILT_F1018,						//10 - 18 GHz фильтр
        PRES_FILT_F1624,                        //16 - 24 GHz фильтр

        PRES_FILT_YG30M,		                //30 - 3000 MHz на Y7 (управляется отдельно)
        PRES_FILT_YG200M,                       //3003 - 20000 MHz на Y7 (управляется отдельно)
    }
    #endregion
}
