/*
 * Builds and manipulates UFP64 fixed-point values, where a raw Int64 is scaled by a factor of 2 to
 * the power of minus the mantissa length to give a real number. FPFactory's marked methods create
 * one value, an array whose elements all share the same mantissa length and raw value, or a copy
 * of a slice of an existing array. The arithmetic operators work on raw values directly, and every
 * result takes the mantissa length of the left operand.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

using DALVIRA.HWManagers.Common;
using DALVIRA.Abstraction;
 
namespace Gamma.KernelHelpers
{
    public class FPFactory: IArtifact
    {
        public String Type { get => "apcu"; }
        public String ID { get => "ufp64_factory"; }
        public String Parameter { get => ""; }

        public event EventHandler OnArtifactEvent;

        [MethodMarkAttribute]
        public UFP64[] CreateArray(Int32 _Length, UInt32 _MantissaLength, Int64 _Value)
        {
            UFP64[] RetVal = new UFP64[_Length];

            for (Int32 i = 0; i < _Length; i++)
            {
                RetVal[i] = new UFP64(_MantissaLength, _Value);
            }

            return RetVal;
        }

        [MethodMarkAttribute]
        public UFP64 CreateSingle(UInt32 _MantissaLength, Int64 _Value)
        {
            return new UFP64(_MantissaLength, _Value);
        }

        [MethodMarkAttribute]
        public UFP64[] CreateSpan(UFP64[] array, Int32 start, Int32 length)
        {
            // The slice constructor throws if start or length fall outside the array, and ToArray
            // copies the slice into a new array.
            Span<UFP64> Temp = new Span<UFP64>(array, start, length);
            return Temp.ToArray();
        }
    }

    /// <summary>
    /// 64-битный беззнаковый фиксированной запятой
    /// </summary>
    public struct UFP64 : IFixedPoint<Int64>
    {
        /// <summary>
        /// Длина мантиссы в битах
        /// </summary>
        private UInt32 m_MantissaLength;

        private Double m_Factor;

        /// <summary>
        /// Значение
        /// </summary>
        private Int64 m_Value;

        public UFP64(UInt32 _MantissaLength, Int64 _Value = 0)
        {
            m_MantissaLength = _MantissaLength;
            // With a mantissa length of 16 the factor is 1/65536, so a raw value of 98304 reads as
            // 1.5.
            m_Factor = 1.0 / Math.Pow(2, m_MantissaLength);
            m_Value = _Value;
        }

        /// <summary>
        /// Интерпретация в виде целого числа
        /// </summary>
        public Int64 intValue
        {
            get => m_Value;
            set => m_Value = value;
        }

        /// <summary>
        /// Интерпретация в виде беззнакового целого числа
        /// </summary>
        public UInt64 uintValue
        {
            get => (UInt64)m_Value;
            // The same 64 bits are reinterpreted, so a raw value of -1 reads as
            // 18446744073709551615.
            set => m_Value = (Int64)value;
        }

        /// <summary>
        /// Вещественное значение
        /// </summary>
        public Double doubleValue
        {
            get => Quantizer(m_Value * m_Factor);
            // The value is snapped to the grid before dividing, so with mantissa length 2 (factor
            // 0.25), 1.3 becomes 1.25 and the raw value becomes 5.
            set => m_Value = (Int64)(Quantizer(value) / m_Factor);
        }

        private Double Quantizer(Double _Value)
        {
            // Math.Round defaults to rounding half to even, so with factor 0.25 an input of 0.125
            // gives 0.5 steps and rounds to 0.
            return Math.Round(_Value / m_Factor) * m_Factor;
        }

        public override String ToString()
        {
            // A mantissa length of zero covers default(UFP64), whose factor is zero, and also
            // values constructed with length 0.
            if (m_MantissaLength == 0)
            {
                return "Не инициализированная структура";
            }

            return doubleValue.ToString();
        }

        public static UFP64 operator +(UFP64 _Left, UFP64 _Right)
        {
            // The right operand's raw value is used unchanged, with no rescaling if its mantissa
            // length differs.
            UFP64 RetVal = new UFP64(_Left.m_MantissaLength)
            {
                m_Value = _Left.m_Value + _Right.m_Value
            };

            return RetVal;
        }

        public static UFP64 operator -(UFP64 _Left, UFP64 _Right)
        {
            UFP64 RetVal = new UFP64(_Left.m_MantissaLength)
            {
                m_Value = _Left.m_Value - _Right.m_Value
            };

            return RetVal;
        }

        public static UFP64 operator *(UFP64 _Left, Int32 _Right)
        {
            UFP64 RetVal = new UFP64(_Left.m_MantissaLength)
            {
                m_Value = _Left.m_Value * _Right
            };

            return RetVal;
        }

        public static implicit operator Double(UFP64 _Value) => _Value.doubleValue;
    }
}
