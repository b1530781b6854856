/*
 * Writes length-prefixed packs into a named memory-mapped region laid out as a header followed by
 * a ring of data blocks. The header holds the current block number as 2 bytes at offset 0, the
 * maximum block count as 4 bytes at offset 2, and, from offset 6, a table of 4-byte block start
 * offsets, one per slot. SetCurrentPack appends each pack after the previous one and wraps to the
 * start of the data area when the end is reached.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace DALVIRA.SWManagers.IPCManager
{
    class SharedMemoryСontroller : IDisposable
    {
        string _key;
        int _size;
        bool _created;
        int _block_count_max;
        byte _block_count_field_size;
        int _block_count_offset;

        /* Table containing shifts
        * and block number marker for custom block.
        * The index for the num_cur_block fields with the size of the field in bytes.
        * (num_cur_block % block_count) * field_size
        */
        int _cur_block_offset;
        byte _cur_block_number_zise;

        /* Offsets pointing to the end of the block
        * needed so that the writer can override the necessary data
        */
        int _prev_block_data_offset;
        int _current_block_data_offset;

        /* Position of the offsets table */
        int _offsets_table_offset;
        byte _offset_data_field_size;

        int header_size;
        byte _lengh_field_size = 4;
        int lengh_field_offset_in_pack = 0;
        int data_offset_in_pack = 4;
        short _current_block_num = -1;

        MemoryMappedFile mmf;
        MemoryMappedViewAccessor accessor;

        public SharedMemoryСontroller(string key, int size, int blockCountMax)
        {

            this._key = key;
            this._size = size;
            this._block_count_max = blockCountMax;
            this._block_count_field_size = 4;
            this._cur_block_offset = 0;
            this._cur_block_number_zise = 2;
            this._block_count_offset = _cur_block_offset + _cur_block_number_zise;

            this._offsets_table_offset = _cur_block_offset + _cur_block_number_zise + _block_count_field_size;

            this._offset_data_field_size = 4;

            // Data starts after the table: with blockCountMax 8, that is 6 + 8 * 4 = 38.
            int data_offset = _offsets_table_offset + _block_count_max * _offset_data_field_size;

            this._current_block_data_offset = data_offset;
            this._prev_block_data_offset = data_offset;

            // Opens the map with this name if it exists and otherwise creates one of size bytes;
            // the header's block count is written in either case.
            mmf = MemoryMappedFile.CreateOrOpen(this._key, this._size);
            accessor = mmf.CreateViewAccessor();
            setBytes(_block_count_offset, blockCountMax);
        }

        private int setBytes(int offset, byte[] data)
        {
            accessor.WriteArray(offset, data, 0, data.Length);
            return offset + data.Length;
        }

        private int setBytes(int offset, int data)
        {
            accessor.Write(offset, data);
            return offset + 4;
        }

        private int setBytes(int offset, Int16 data)
        {
            accessor.Write(offset, data);
            // Advances by _cur_block_number_zise, the 2 bytes of an Int16.
            return offset + _cur_block_number_zise;
        }

        public bool isCreated()
        {
            return this._created;
        }

        public int Size { get { return _size; } }

        public bool SetCurrentPack(byte[] pack)
        {
            int data_offset = this._offsets_table_offset + this._block_count_max * this._offset_data_field_size;

            // Each block needs 4 length bytes plus the pack. E.g. with size 1024, current offset
            // 1000 and a 30-byte pack, 24 < 34, so writing wraps to the data start and block
            // numbering restarts.
            if (this._size - this._current_block_data_offset < pack.Length + 4)
            {
                // Wrapping returns false when the pack is longer than the span from the data start
                // to the end of the last write.
                if (pack.Length > this._prev_block_data_offset - data_offset)
                    return false;
                this._current_block_num = -1;
                this._current_block_data_offset = data_offset;
            }

            // Restarts at 0 instead of overflowing the Int16.
            if (this._current_block_num == short.MaxValue)
                this._current_block_num = -1;
            ++this._current_block_num;

            setBytes(this._current_block_data_offset, pack.Length);
            this._prev_block_data_offset = this._current_block_data_offset;
            this._current_block_data_offset = setBytes(this._current_block_data_offset + 4, pack);
            // The block's start goes into table slot block number % max; with max 8, block 10 uses
            // slot 2 at offset 6 + 2 * 4 = 14.
            setBytes(this._offsets_table_offset + this._current_block_num % this._block_count_max * this._offset_data_field_size, this._prev_block_data_offset);
            // The block number at offset 0 is updated only after the block and its table slot have
            // been written.
            setBytes(this._cur_block_offset, this._current_block_num);
            this._prev_block_data_offset = this._current_block_data_offset;
            accessor.Flush();
            return true;
        }

        public void Dispose()
        {
            accessor.Dispose();
            mmf.Dispose();
        }
    }
}
