using System;
using DALVIRA.SoftwareManager.Abstractions;

namespace VelleVo.DPParameters
{
    public struct ATConfigTeg
    {
        public string Name;   // имя тега: напр "ADC16", "CH-generator", "FPGA", "ADC30M", "Preselector","WAssistant", "WZAMPLC", "Low Band 1", "ADC12", "eprom", "rtc", "Input range", "WZAPowerCorr", "PLL", "Input Attenuator" 
                              //"ADC16", "ADC12", "Preselector", "WAssistant", "WZAMPLC", "Low Band 1" "WZAPowerCorr"
        public Object Config; // "U1104-AB/012IsDC"; "BitConfiguration=8;Vpp=2V;Gain=0;Offset=0"; "Version=1.0.0.1"; "Version=1.0.0.0"; "Channel=A;Gain=A"; "Prefilter=LPF;Postfilter=Bypass"; "MinBand=0;MaxBand=0"
    }
    /// <summary>
    /// The *_enum_count members in this file are counts of the real entries, not real entries
    /// themselves. They must stay last.
    /// </summary>
    public enum eADCPath
    {
        [Description("ADC12")]
        ADCPath_ADC12,
        [Description("ADC16")]
        ADCPath_ADC16,
        [Description("DC 30MHz")]
        ADCPath_DC30MHz,
        ADCPath_enum_count
    }

    public enum ePreselPath
    {
        [Description("Bypass")]
        PP_Bypass,
        [Description("Filters")]
        PP_Filters,
        PP_enum_count
    }
    
    public enum eIF3Filter
    {
        [Description("Bypass")]
        IF3Filter_BP,
        [Description("10kHz")]
        IF3Filter_10kHz,
        [Description("120kHz")]
        IF3Filter_120kHz,
        [Description("1MHz")]
        IF3Filter_1MHz,
        [Description("10MHz")]
        IF3Filter_10MHz,
        IF3Filter_enum_count
    }

    public enum eATTemperature
    {
        [Description("TempCoeff0")]
        ATTemperature_TempCoeff0,
        [Description("TempCoeff1")]
        ATTemperature_TempCoeff1,
        [Description("TempCoeff2")]
        ATTemperature_TempCoeff2,
        [Description("TempCoeff3")]
        ATTemperature_TempCoeff3,
        ATTemperature_enum_count
    }
}
