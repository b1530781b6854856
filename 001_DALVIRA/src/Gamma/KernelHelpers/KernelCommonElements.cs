using System;
using System.Security.Cryptography;

using DALVIRA.HWManagers.Common;

namespace Gamma.KernelHelpers
{
    public class KernelCommonElements
    {
        /// <summary>
        /// Верхняя частота ДК30
        /// </summary>
        public const Int64 DC30UpFreq = 30_000_000;

        /// <summary>
        /// Коэффициент преобразования частоты в целое число
        /// </summary>
        public const Int64 FreqToIndexDivider = 10_000_000;

        /// <summary>
        /// Шаг аттенюатора, дБ
        /// </summary>
        public const double Att2Step = 0.25;

        /// <summary>
        /// Округление частоты вниз до кратного FreqToIndexDivider
        /// </summary>
        /// <param name="pFreq">Частоты в Гц</param>
        /// <returns>Округлённая частота</returns>
        public static double CeilingFreq(double pFreq) => Convert.ToInt32(Convert.ToInt64(Math.Round(pFreq, 0)) / FreqToIndexDivider) * FreqToIndexDivider;
    }
}
