/*
 * Parses a frequency plan from a flat byte array of fixed 26-byte records into bitfield objects,
 * keeps them sorted by band index, and returns them as tuple lists. LoadFreqPlan must run before
 * the getters, which read the shared sorted list. GetInverseList turns each band's stop frequency
 * into a contiguous range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelnoLin.BitFieldConstructor;

namespace BelnoLin.SystemState
{
    public class FreqPlanWrapper : DALVIRA.Abstraction.IArtifact
    {
        /// <summary>
        /// Appended to on each LoadFreqPlan call and never cleared, so repeated loads accumulate
        /// records, which are re-sorted by band index after each load.
        /// </summary>
        private List<FreqPlanBitfield> freqPlanBitfields = new List<FreqPlanBitfield>();

        public event EventHandler OnArtifactEvent;

        public string Type => "sw_scheduler";
        public string ID => "freq_plan_wrapper";
        public string Parameter => "";

        public void LoadFreqPlan(byte[] data)
        {
            // 26 bytes is 208 bits, which is exactly where the last field, Flo2, ends (144 + 64).
            // If the data length isn't a multiple of 26, Buffer.BlockCopy throws on the final
            // partial record.
            int i_length = 26;

            byte[] tmpBuff = new byte[26];

            FreqPlanBitfield tmp;

            for (int i = 0; i < data.Count(); i += i_length)
            {
                Buffer.BlockCopy(data, i, tmpBuff, 0, i_length );

                tmp = new FreqPlanBitfield();
                tmp.SetVector(tmpBuff);

                freqPlanBitfields.Add(tmp.Clone());
            }

            freqPlanBitfields = freqPlanBitfields.OrderBy(x => x.GetIndex()).ToList();
        }

        /// <summary>
        /// Each band runs from one past the previous band's stop up to its own stop, and the first
        /// band starts at 0. For example, stops 100 and 250 give (…, 0, 100) and (…, 101, 250).
        /// This depends on the list being sorted by index.
        /// </summary>
        public List<(bool, ulong, ulong)> GetInverseList()
        {
            List<(bool, ulong, ulong)> list = new List<(bool, ulong, ulong)>();

            for (int i = 0; i < freqPlanBitfields.Count; i++)
            {
                ulong prevstop = 0;
                if (i != 0)
                {
                    prevstop = freqPlanBitfields[i-1].GetStop()+1;
                }
                
                list.Add((freqPlanBitfields[i].GetInverse(), prevstop, freqPlanBitfields[i].GetStop()));
            }

            return list;
        }
        
        /// <summary>
        /// Tuple order is index, stop, IF, multiplier, inverse flag, Flo2.
        /// </summary>
        public List<(byte, ulong, ulong, byte, bool, ulong)> GetFullData()
        {
            List<(byte, ulong, ulong, byte, bool, ulong)> list = new List<(byte, ulong, ulong, byte, bool,ulong)>();

            for (int i = 0; i < freqPlanBitfields.Count; i++)
            {
              
                list.Add((freqPlanBitfields[i].GetIndex(), freqPlanBitfields[i].GetStop(), freqPlanBitfields[i].GetIF(), freqPlanBitfields[i].GetMult(), freqPlanBitfields[i].GetInverse(), freqPlanBitfields[i].GetFlo2()));
            }

            return list;
        }

        public class FreqPlanBitfield : Register
        {
            private Register.OneField Band_index;   //Bits(8)
            private Register.OneField Fin_stop;     //Bits(64)
            private Register.OneField Fif;          //Bits(64)
            private Register.OneField Flo_xKoef;    //Bits(2)
            private Register.OneField Flo1_sign;    //Bits(1)
            private Register.OneField Flo2;         //Bits(64)

            public FreqPlanBitfield() : base()
            {
                // Bit offsets within the 208-bit record; bits 136 to 140 belong to no field.
                Band_index  = new Register.OneField(this, 0,    8);
                Fin_stop    = new Register.OneField(this, 8,    64);
                Fif         = new Register.OneField(this, 72,   64);
                Flo_xKoef   = new Register.OneField(this, 141,  2);
                Flo1_sign   = new Register.OneField(this, 143,  1);
                Flo2        = new Register.OneField(this, 144,  64);
            }

            public bool GetInverse()
            {
                // True when the first byte returned for the 1-bit sign field is nonzero.
                return BitConverter.ToBoolean(Flo1_sign.GetBytes(), 0);
            }

            public ulong GetStop()
            {
                // BitConverter reads the first 8 bytes in the machine's byte order.
                return  BitConverter.ToUInt64(Fin_stop.GetBytes(), 0);
            }

            public ulong GetIF()
            {
                return  BitConverter.ToUInt64(Fif.GetBytes(), 0);
            }
            public ulong GetFlo2()
            {
                return  BitConverter.ToUInt64(Flo2.GetBytes(), 0);
            }

            public byte GetIndex()
            {   
                return Band_index.GetBytes()[0];
            }

            public byte GetMult()
            {
                // Only the first byte is read; the field is 2 bits wide.
                return Flo_xKoef.GetBytes()[0];
            }

            public void SetVector(byte[] data_vector)
            {
                base.SetData(data_vector);
            }

            public FreqPlanBitfield Clone()
            {
                return (FreqPlanBitfield)this.MemberwiseClone();
            }
        }
    }
}
