using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace VelleVo.FPGADevice.SharedModules.Hardware
{
    /// <summary>
    /// Reads a coefficient table: one item a line, its values separated by tabs or spaces in the
    /// order of T's public fields; fields past the last value keep their defaults.
    /// </summary>
    class CoefReader<T> where T : struct
    {
        public T[] LoadFromFile(string pFileName)
        {
            FieldInfo[] lFields = typeof(T).GetFields();
            List<T> lItems = new List<T>();
            foreach (string lLine in File.ReadAllLines(pFileName))
            {
                string[] lValues = lLine.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (lValues.Length == 0)
                    continue;
                object lItem = new T();
                for (int i = 0; i < Math.Min(lValues.Length, lFields.Length); i++)
                {
                    Type lType = lFields[i].FieldType;
                    lFields[i].SetValue(lItem, lType.IsEnum ? Enum.Parse(lType, lValues[i]) : Convert.ChangeType(lValues[i], lType, CultureInfo.InvariantCulture));
                }
                lItems.Add((T)lItem);
            }
            return lItems.ToArray();
        }
    }
}
