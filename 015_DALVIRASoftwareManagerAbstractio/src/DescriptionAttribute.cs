/*
 * Gives enum members a display description, an optional SCPI name and a GUI order, with reflection
 * helpers that map between values, descriptions and SCPI names. Each lookup reads the first
 * DescriptionAttribute on the member named by the value's ToString, so a value with no such member
 * or attribute throws.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    //Атрибут параметров, задающий, кроме описания, так же псевдоним SCPI
    public class DescriptionAttribute : System.Attribute
    {
        /// <summary>
        /// Full SCPI name as given; GetDescription(Type, string) reads it directly and derives the
        /// short form on each call.
        /// </summary>
        private String SCPIFullParameter = null;
        private String SCPIShortParameter;
        public String Descrition { get; set; }
        /// <summary>
        /// A non-null name also appends its capitals and digits to SCPIShortParameter, so
        /// "INTernal" adds "INT"; null leaves that field unchanged.
        /// </summary>
        public String SCPIpseudonym
        {
            get { return SCPIFullParameter; }
            set
            {
                SCPIFullParameter = value;
                if (value == null) return;
                System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex("([A-Z0-9])");
                System.Text.RegularExpressions.MatchCollection matches = rx.Matches(SCPIFullParameter);
                foreach (System.Text.RegularExpressions.Match match in matches)
                {//символы верхнего регистра
                    SCPIShortParameter = SCPIShortParameter + match;
                }
            }
        }
        public int GUIOrder { get; set; }
        /// <summary>
        /// With named syntax such as SCPIpseudonym = "SAMP", the constructor's null is set first
        /// and the named value afterwards; GUIOrder stays -1 unless passed.
        /// </summary>
        public DescriptionAttribute(String _Description) 
        { 
            Descrition = _Description;
            SCPIpseudonym = null;
            GUIOrder = -1;
        }
        public DescriptionAttribute(String _Description, String _SCPIpseudonym) 
        { 
            Descrition = _Description;
            SCPIpseudonym = _SCPIpseudonym;
            GUIOrder = -1;
        }
        public DescriptionAttribute(String _Description, int _GUIOrder)
        {
            Descrition = _Description;
            SCPIpseudonym = null;
            GUIOrder = _GUIOrder;
        }
        public DescriptionAttribute(String _Description, String _SCPIpseudonym, int _GUIOrder)
        {
            Descrition = _Description;
            SCPIpseudonym = _SCPIpseudonym;
            GUIOrder = _GUIOrder;
        }
        //получение описания по значению
        public static String GetDescription(Enum _Value)
        {
            // An undefined value such as (FrequencyUnits)9 gives "9" from ToString, no member is
            // found and [0] throws IndexOutOfRangeException.
            System.Reflection.MemberInfo memInfo = _Value.GetType().GetMember(_Value.ToString())[0];
            // A member with no DescriptionAttribute, such as DetectorType.FreqCounter, throws here
            // too.
            return (memInfo.GetCustomAttributes(typeof(DescriptionAttribute), false)[0] as DescriptionAttribute).Descrition;
        }
        //получение значения по описанию
        public static enumType SetEnumByDescription<enumType>(String _Value) where enumType : Enum
        {
            // Ordinal, case-sensitive equality: for FrequencyUnits "MHz" returns MHz, but "mhz"
            // falls through.
            foreach (Enum j in typeof(enumType).GetEnumValues())
            {
                if (DescriptionAttribute.GetDescription(j) == _Value)
                {
                    return (enumType)(j);
                }
            }
            //Если value нет -> значением enum`а задавать первое для типа
            System.Array EnumValues = typeof(enumType).GetEnumValues();
            return (enumType)EnumValues.GetValue(0);
        }
        //Получение псевдонима из полного имени параметра
        public static String GetUppercasePart(String _In)
        { 
            // Keeps only A-Z and 0-9 in order: "SCALar" gives "SCAL" and "REF50" stays "REF50";
            // text with none of them gives an empty string.
            String outS = "";
            System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex("([A-Z0-9])");
            System.Text.RegularExpressions.MatchCollection matches = rx.Matches(_In);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {//символы верхнего регистра
                outS = outS + match;
            }
            return outS;
        }//GetUppercasePart
        //получение описания по SCPIпсеводниму (если псевдоним не задан, используется первая заглавная часть имении + описание)
        public static String GetDescription(Type t, String SCPIpseudonym)
        {
            // Throws ArgumentException unless t is an enum type. Members are visited in value
            // order, so the first match wins: DetectorType members sharing "AVER" resolve to
            // PowerAveraging.
            foreach (Enum j in Enum.GetValues(t))
            {
                System.Reflection.MemberInfo memInfo = j.GetType().GetMember(j.ToString())[0];
                DescriptionAttribute myDesc = memInfo.GetCustomAttributes(typeof(DescriptionAttribute), false)[0] as DescriptionAttribute;
                if (myDesc.SCPIFullParameter != null)
                {
                    // Short form first, case-insensitive: for ExtRefInType "ext" matches
                    // "EXTernal" through "EXT" and returns "External".
                    if (GetUppercasePart(myDesc.SCPIFullParameter.ToString()).Equals(SCPIpseudonym, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return myDesc.Descrition;
                    }
                    // "inpsecond" misses the short form "INPS" but equals "INPSecond" here,
                    // returning "RF Input2".
                    if (myDesc.SCPIFullParameter.ToString().Equals(SCPIpseudonym, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return myDesc.Descrition;
                    }//full name SCPI
                }//if  
                // Runs for members with or without a SCPI name, so plain descriptions such as
                // "Band A" are found too.
                if (myDesc.Descrition.Equals(SCPIpseudonym, StringComparison.CurrentCultureIgnoreCase))
                {
                    return myDesc.Descrition;
                }//secondary search by description
            }//foreach
            // On DetectorType an unmatched text throws before reaching this line, because
            // FreqCounter carries no DescriptionAttribute.
            return null;
        }

        //получение SCPI-псевдонима по значению
        public static String GetSCPIDescription(Enum _Value)
        {
            // Returns the full SCPI name, not its capitals-only form, and null for members
            // declared without one.
            System.Reflection.MemberInfo memInfo = _Value.GetType().GetMember(_Value.ToString())[0];
            return (memInfo.GetCustomAttributes(typeof(DescriptionAttribute), false)[0] as DescriptionAttribute).SCPIpseudonym;
        }
    }
}

namespace DALVIRA.SoftwareManager.Abstractions
{
    /// <summary>
    /// DescriptionAttribute's lookups in the extension form its callers use.
    /// </summary>
    public static class DescriptionExtensions
    {
        /// <summary>
        /// Same result and exceptions as the static GetDescription(Enum).
        /// </summary>
        public static string GetDescription(this System.Enum value) => DescriptionAttribute.GetDescription(value);

        public static string GetDescription(this System.Type type, string scpiPseudonym) => DescriptionAttribute.GetDescription(type, scpiPseudonym);
    }
}
