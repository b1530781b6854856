using System;
using System.Collections.Generic;

namespace BelnoLin.BitFieldConstructor
{
    public static class BitFieldThatSucks_old
    {
        /// <summary>
        /// Один регистр которы содержит несколько битовых полей
        /// </summary>
        public class Register
        {
            List<OneField> fields = new();
            /// <summary>
            /// The setter rejects values above 64, but OneField treats length as bytes (length * 8
            /// bits).
            /// </summary>
            public uint length
            { 
                get { return _length; }
                set { if (value > 64) throw new ArgumentOutOfRangeException("Поле не может быть более 64 бит"); else _length = value; } 
            }
            uint _length; 
            private ulong value;

            public class FieldsOverlayException : Exception
            {
                public FieldsOverlayException(string message) : base(message)
                { }
            }
            /// <summary>
            /// Fields are not checked when they are added. Overlap is detected only when Check is
            /// called. Ranges are half-open, so [0,4) and [4,5) do not overlap.
            /// </summary>
            public void Check()
            {
                for (int i = 0; i < fields.Count - 1; i++)
                    for (int j = i + 1; j < fields.Count; j++)
                        if (fields[i].offset < (fields[j].offset + fields[j].length) && (fields[i].offset + fields[i].length) > fields[j].offset)
                            throw new FieldsOverlayException(string.Format("Поля [{0},{1}] и [{2},{3}] пересекаются!",
                                fields[i].offset, fields[i].offset + fields[i].length, fields[j].offset, fields[j].offset + fields[j].length));
            }
            /// <summary>
            /// Отдает значение регистра
            /// </summary>
            /// <returns></returns>
            public ulong GetValue()
            {
                // Returns the combined bits of all fields. A field that has never been set
                // contributes zeros.
                return value;
            }
            /// <summary>
            /// Отдный тип битового поля
            /// </summary>
            public class OneField
            {
                private readonly ulong mask;
                private ulong Value;
                readonly Register Parent;
                internal readonly uint offset;
                internal readonly uint length;

                /// <summary>
                /// Битовое поле внутри регистра
                /// </summary>
                /// <param name="parent"></param>
                /// <param name="bitOffset">Сдвиг на сколько бит</param>
                /// <param name="bitLength">Длина поля в битах</param>
                public OneField(Register parent, uint bitOffset, uint bitLength)
                {
                    Parent = parent;
                    this.offset = bitOffset;
                    this.length = bitLength;
                    // The field must fit within length * 8 bits and within 64 bits. For example, offset 40 with
                    // length 16 ends at 56, which fits a 7-byte register. So length must be set
                    // before any field is created.
                    if (offset + length > Math.Min(parent.length * 8, 64u)) throw new IndexOutOfRangeException(string.Format("Битовое поле [{0}...{1}] не помещается в заданный размер регистра", offset, offset + length));
                    Parent.fields.Add(this);
                    mask = 0;
                    // Builds length ones, then shifts them to offset. For offset 4 and length 1,
                    // the mask is 0x10.
                    for (int i = 0; i < this.length; i++) mask |= 1ul << i;
                    mask <<= (int)offset;
                }

                /// <summary>
                /// Значение в битовом поле
                /// </summary>
                public ulong value
                {
                    get { return Value; }
                    set
                    {
                        // A value wider than the field throws, so a too-large value is never
                        // truncated.
                        if (value > Math.Pow(2, length) - 1) throw new ArgumentException(string.Format("Значение {0} больше чем позволяет поле [{1}...{2}]", value, offset, offset + length - 1));
                        Value = value;
                        // These two steps compute Parent.value & ~mask. They clear only this
                        // field's bits and leave the other fields intact.
                        Parent.value = ~Parent.value | mask;
                        Parent.value = ~Parent.value;
                        // For example, value 1 at offset 4 sets 0x10 in the register.
                        Parent.value = Parent.value | ((Value << (int)offset) & mask);
                    }
                }
            }
        }
    }
}
