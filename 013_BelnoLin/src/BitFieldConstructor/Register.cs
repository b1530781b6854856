/*
 * Packs bit fields into a shared byte buffer and reads them back. A Register owns the buffer,
 * whose size in bytes is set through length. Each OneField built with that register adds itself to
 * the register's field list. The field then reads and writes its own bit range [offset,
 * offset+length) through per-byte masks, leaving neighbouring bits intact. Check can be run once
 * fields exist to reject overlapping ranges. The buffer must exist, through length or SetData,
 * before any field is written.
 */
using System;
using System.Collections.Generic;

namespace BelnoLin.BitFieldConstructor
{
	public class Register
    {
		private uint _length;
		public uint length
        {
			get => _length;
			set
            {
				_length = value;
				// Setting length allocates a fresh zeroed buffer, so any bits already written are
				// lost.
				result = new byte[value];
			}
        }

		private byte[] result;

		public class FieldsOverlayException : Exception
        {
			public FieldsOverlayException(string message) : base(message) { }
		}

		public void SetData(byte[] data)
        {
			// The array is kept, not copied, so fields then read and write the caller's array
			// directly.
			result = data;
        }

		public void Check()
        {
			for (int i = 0; i < fields.Count - 1; i++)
            {
				for (int j = i + 1; j < fields.Count; j++)
				{
					// Half-open ranges overlap when each starts before the other ends: [0,4) and
					// [3,5) throw, while [0,4) and [4,6) pass.
					if (
						fields[i].offset < (fields[j].offset + fields[j].length) &&
						(fields[i].offset + fields[i].length) > (fields[j].offset))
					{
                        throw new FieldsOverlayException(string.Format("Поля [{0},{1}] и [{2},{3}] пересекаются!",
                            fields[i].offset, fields[i].offset + fields[i].length,
                            fields[j].offset, fields[j].offset + fields[j].length));
                    }
                }
            }
        }


		public byte[] GetValue()
        {
			// Returns the live buffer, so later field writes show through it.
			return result;
        }

		public class OneField
        {
			private readonly uint start_byte;
			private readonly uint stop_byte;

			private int byte_cnt;
			private byte local_offset;

            private readonly byte[] mask_bytes;

			private byte[] result;
			private byte[] preresult;

			private ulong Value;
			private readonly Register Parent;

			internal readonly uint offset;
			internal readonly uint length;
			public OneField(
				Register parent,
				uint offset,
				uint length
				)
            {
				Parent = parent;
				this.offset = offset;
				this.length = length;

				// Registering here is what lets Check see this field.
				Parent.fields.Add(this);

				start_byte = offset / 8;
				// stop_byte is exclusive: offset 5, length 6 covers bits 5..10, so start_byte is 0
				// and stop_byte is 2.
				stop_byte = 1 + (offset + length - 1) / 8;

				#region mask_bytes generate			
				// генерируем маску для побайтовой генерации значений
				mask_bytes = new byte[stop_byte - start_byte];

				uint cnt = (stop_byte - start_byte) - 1;
				for (int i = 1; i < cnt + 1; i++)
				{
					mask_bytes[i] = 0xFF;
				}

				mask_bytes[0] = (byte)((0xFF << (int)(offset % 8))); // отступ в байт

				if (cnt > 0)
				{
					// The shift is computed in uint, so a negative difference wraps and % 8 still
					// gives its residue: for offset 5, length 6, 8-5-6 wraps to a value congruent
					// to 5, giving mask 0x07 for bits 8..10.
					mask_bytes[cnt] = (byte)((0xFF >> (int)((8 - (offset % 8) - (length % 8)) % 8)));
				}
				else
				{
					// For a single-byte field, shifting left then right by the same amount clears
					// the bits above the field: offset 2, length 3 turns 0xFC into 0x1C.
					mask_bytes[0] = (byte)(((byte)(mask_bytes[0] << (int)((8 - (offset % 8) - (length % 8)) % 8))) >> (int)((8 - (offset % 8) - (length % 8)) % 8));
				}
				#endregion
				local_offset = (byte)(offset % 8);
				// byte_cnt is the field's width in whole bytes, which can be one less than the
				// number of bytes it spans.
				byte_cnt = (int)Math.Ceiling((double)(length) / 8);

				preresult = new byte[stop_byte - start_byte];
				result = new byte[byte_cnt];
			}


			public ulong value
            {
				get
                {
					if (length > 64)
						throw new Exception("Невозможно привести к 64 битам");
					byte[] temp = b_value, temp64 = new byte[8] {0, 0, 0, 0, 0, 0, 0, 0};
					System.Buffer.BlockCopy(temp, 0, temp64, 0, temp.Length);
					return BitConverter.ToUInt64(temp64);
				}
				set
                {
					if (value > Math.Pow(2, length) - 1)
						throw new ArgumentException(
							string.Format("Значение {0} больше чем позволяет поле [{1}...{2}]",
								value, offset, offset + length - 1));
					Value = value;
					byte temp = 0, _local = (byte)(offset % 8);
					// Byte 0 gets the value shifted up to the field's start, and later bytes take
					// it shifted down, so bits spill across byte boundaries.
					for (int i = 0; i < stop_byte - start_byte; i++)
					{
						if (i == 0)
						{
							temp = (byte)((value) >> (8 * i) << _local);
						}
						else
						{
							temp = (byte)((value) >> ((8 * i) - _local));
						}
						// The masked merge clears only this field's bits in the shared byte: with
						// offset 5, value 0x2B writes 0x60 into byte 0 and 0x05 into byte 1.
						Parent.result[i + start_byte] = (byte)((Parent.result[i + start_byte] & ~(mask_bytes[i])) | (temp & mask_bytes[i]));
					}
				}
			}
			
			public byte[] b_value
            {
				get => GetBytes();
				set
                {
					// The last byte of the value must be zero above the field's length; the input
					// must still cover the span.
					if ((value[byte_cnt - 1] & ~(0xFF >> (int)((8 - length % 8) % 8))) != 0)
						throw new ArgumentException(
							string.Format("Значение больше чем позволяет поле [{0}...{1}]",
								offset, offset + length - 1));
					byte temp = 0, _local = (byte)(offset % 8);
					for (int i = 0; i < stop_byte - start_byte; i++)
					{
						// Each target byte joins value[i] shifted up with the high bits of
						// value[i-1] that crossed the boundary.
						temp = (byte)((value[i]) << _local);
						if (i != 0)
                        {
							temp |= (byte)((value[i-1]) >> (8 - _local));
						}
						
						Parent.result[i + start_byte] = (byte)((Parent.result[i + start_byte] & ~(mask_bytes[i])) | (temp & mask_bytes[i]));
					}

				}
            }
			
			public byte[] GetBytes()
            {
				for (int i = 0; i < stop_byte - start_byte; i++)
				{
					preresult[i] = (byte)(Parent.result[i + start_byte] & mask_bytes[i]);
				}	
				// extra is true when the field spans one byte more than its width, so the last
				// output byte must also pull bits from the trailing span byte.
				bool extra = ((stop_byte - start_byte) > byte_cnt);

				for (int i = 0; i < byte_cnt - 1; i++)
				{
					result[i] = (byte)((preresult[i] >> local_offset) | (preresult[i + 1] << (8 - local_offset)));
				}
				if (extra)
                {
					// For offset 5, length 6, (0x60 >> 5) | (0x05 << 3) gives 0x2B back.
					result[byte_cnt - 1] = (byte)((preresult[byte_cnt - 1] >> local_offset) | (preresult[byte_cnt] << (8 - local_offset)));
				}
                else
                {
					result[byte_cnt - 1] = (byte)((preresult[byte_cnt - 1] >> local_offset));
				}
				// The same array is returned on each call and overwritten by the next read.
				return result;
            }
		}

		/// <summary>
		/// Filled by the OneField constructor and scanned pairwise by Check.
		/// </summary>
		private List<OneField> fields = new List<OneField>();
	}
}
