using System;
using System.Collections.Generic;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <summary>
    ///     Структура, описывающая цвет
    /// </summary>
    public struct ColourStruct
    {
        /// <summary>
        ///     Цвет
        /// </summary>
        public byte Red;
        /// <summary>
        ///     Цвет
        /// </summary>
        public byte Green;
        /// <summary>
        ///     Цвет
        /// </summary>
        public byte Blue;

        /// <summary>
        ///     Конвертирует цвет из формата HEX в тип данных Colour
        /// </summary>
        /// <param name="_ColourHex">Цвет</param>
        /// <returns>Цвет</returns>
        /// <exception cref="FormatException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public static ColourStruct FromHex(string _ColourHex)
        {
            // Expects exactly six hex digits, two per channel; no "#" prefix is accepted. Fewer
            // than two characters throws from Remove, and a null string throws before parsing.
            // Example: "ff8000" gives 255, 128, 0.
            return new ColourStruct
            {
                Red = Convert.ToByte(_ColourHex.Remove(2), 16),
                Green = Convert.ToByte(_ColourHex.Remove(0, 2).Remove(2), 16),
                Blue = Convert.ToByte(_ColourHex.Remove(0, 4), 16),
            };
        }

        /// <summary>
        ///     Конвертирует цвет из формата HEX в тип данных Colour
        /// </summary>
        /// <param name="_ColourHex">Цвет</param>
        /// <returns>Цвет</returns>
        /// <exception cref="FormatException"></exception>
        public static ColourStruct FromHex(int _ColourHex)
        {
            // Only the low 24 bits are read as 0xRRGGBB, so any alpha or high byte is dropped.
            // Example: 0x12FF8000 gives 255, 128, 0.
            return new ColourStruct
            {
                Red = Convert.ToByte((_ColourHex >> 16) & 0xFF),
                Green = Convert.ToByte((_ColourHex >> 8) & 0xFF),
                Blue = Convert.ToByte(_ColourHex & 0xFF),
            };
        }

        /// <summary>
        ///     Конвертация типа данных Colour в формат int
        /// </summary>
        /// <param name="_Colour">Цвет</param>
        /// <returns>Цвет</returns>
        public static int ToInt(ColourStruct _Colour)
        {
            // Packs the channels back as 0xRRGGBB, the inverse of FromHex(int). Example: 255, 128,
            // 0 gives 16744448.
            return _Colour.Red << 16 | _Colour.Green << 8 | _Colour.Blue;
        }

        /// <summary>
        ///     Преобразование типа данных Colour в тип данных int
        /// </summary>
        /// <returns>Цвет</returns>
        public int ToInt()
        {
            return this.Red << 16 | this.Green << 8 | this.Blue;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Always six lowercase hex digits with leading zeros kept, so the output can be read
            // back by FromHex(string). Example: 0, 0, 255 gives "0000ff".
            return ToInt(this).ToString("x6");
        }

        /// <summary>
        ///     Меняет цвет, добавляя к каждой компоненте цвета смещения
        /// </summary>
        /// <param name="_Offset">Смещение</param>
        public ColourStruct BrightnesOffset(int _Offset)
        {
            // Each branch assigns all three fields, which is what lets the local struct be
            // returned.
            ColourStruct colour;
            // Positive offsets are clamped at 255 and zero or negative ones at 0, so
            // Convert.ToByte never sees an out-of-range value. Example: Red 250 with +10 gives
            // 255, and Red 5 with -10 gives 0.
            if (_Offset > 0)
            {
                colour.Red = Convert.ToByte(Math.Min(255, this.Red + _Offset));
                colour.Green = Convert.ToByte(Math.Min(255, this.Green + _Offset));
                colour.Blue = Convert.ToByte(Math.Min(255, this.Blue + _Offset));
            }
            else
            {
                colour.Red = Convert.ToByte(Math.Max(0, this.Red + _Offset));
                colour.Green = Convert.ToByte(Math.Max(0, this.Green + _Offset));
                colour.Blue = Convert.ToByte(Math.Max(0, this.Blue + _Offset));
            }

            // Returns a new colour; this instance is left unchanged.
            return colour;
        }
    }
    /// <summary>
    ///     Структура описывающая XY-значение
    /// </summary>
    public struct XYValue
    {
        /// <summary>
        ///     X-Value
        /// </summary>
        public double XValue;
        /// <summary>
        ///     Y- Value
        /// </summary>
        public double YValue;
        /// <summary>
        ///     Цвет на графике
        /// </summary>
        public ColourStruct Colour;
#pragma warning disable IDE1006 // I think it works ugly if there are to look like a property while there is not
        /// <summary>
        ///     Is interpolated
        /// </summary>
        private bool mInterpolated;

        /// <summary>
        ///     Getter interpolated property
        /// </summary>
        /// <returns>is interpolated</returns>
        public bool InterpolatedGet()
        {
            // The flag lives in a private field with methods, not a property, so it is set only
            // through InterpolatedSet or the NanValue initializer.
            return this.mInterpolated;
        }

        /// <summary>
        ///     Setter interpolated property
        /// </summary>
        public void InterpolatedSet(bool pInterpolated)
        {
            this.mInterpolated = pInterpolated;
        }
#pragma warning restore IDE1006
        /// <inheritdoc />
        public override string ToString()
        {
            // The colour prints as six hex digits through ColourStruct.ToString.
            return string.Format("X: {0}; Y: {1}; c: {2}", this.XValue, this.YValue, this.Colour.ToString());
        }

        /// <summary>
        ///     XY-value представляющий не число
        /// </summary>
        public static XYValue NanValue =
            new XYValue
            {
                Colour = ColourStruct.FromHex(0),
                mInterpolated = false,
                XValue = double.NaN,
                YValue = double.NaN,
            };


    }
}
