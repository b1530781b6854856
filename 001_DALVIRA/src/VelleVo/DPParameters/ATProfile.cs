using System;
using System.Collections.Generic;
using System.Xml;

namespace VelleVo.DPParameters
{
   /// <summary>
   /// Analog-module profile kept in several forms at once: raw lines, parsed attributes, polynomial
   /// coefficients and an XML node.
   /// </summary>
   internal class ATProfile
   {
      /// <summary>
      /// Версия профиля АИ
      /// </summary>
      public string Version { get; set;}

      /// <summary>
      /// Атрибуты АИ
      /// </summary>
      public List<Dictionary<string, string>> Attributes { get; set; }

      /// <summary>
      /// Необработанные данные профиля АИ
      /// </summary>
      public string[] RawData { get; set; }
      /// <summary>
      /// Массив полиномиальных коэффициентов для расчета зависимости выходной мощности АИ от уровня выходного сигнала
      /// </summary>
      public double[] Polynom { get; set; }
      /// <summary>
      /// Данные профиля АИ в XML-структуре
      /// </summary>
      public XmlNode XMLData { get; set; }
   }
}
