/*
 * Describes one packet and serializes it as a 4-byte number, a 2-byte type, a 4-byte body length
 * and the body bytes, which is the layout PipeTransport reads back.
 */
namespace DALVIRA.SWManagers.IPCManager
{
    public class ServerPack : IDataPack
    {
        /// <summary>
        /// Shared counter; the typed constructor increments it before use, so packet numbers start
        /// at 1.
        /// </summary>
        public static uint lastPackNumber = 0;

        public uint PackNumber { get; set; }
        public ushort PackType { get; set; }
        public int PackDataLength { get; set; }
        public PackSerializeableData PackData { get; set; }


        public ServerPack()
        {
        }

        public ServerPack(ushort packType)
        {
            lastPackNumber++;
            PackNumber = lastPackNumber;
            PackType = packType;
        }

        public byte[] GetDataPack()
        {
            PackDataContainer l_Container = new PackDataContainer();
            l_Container.WriteUInt(PackNumber);
            l_Container.WriteUShort(PackType);
            // The length is written exactly as the caller set it, so it must equal the body size
            // for the reader to frame the packet.
            l_Container.WriteInt(PackDataLength);
            l_Container.WriteContainer(PackData);

            return l_Container.Bytes;
        }
    }
}
