/*
 * Declares the contracts the server works through: transports that send and receive packs, objects
 * that move their data into and out of a PackDataContainer, and the error codes sent back in error
 * responses.
 */
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.IPCManager
{
    public interface IDataPack
    {
        byte[] GetDataPack();
    }
    /// <summary>
    /// Codes are grouped by namespace in blocks of 0x1000, and SendErrorResponce casts them to
    /// ushort, so each must fit in 16 bits.
    /// </summary>
    public enum ErrorCodes
    {
        OK = 0x0,
        IPC_UnkownCommandNamespace = 0x1,
        IPC_UnkownCommand = 0x2,
        IPC_WrongPackFormat = 0x3,

        //Namespace exam
        IPC_TEInvalidExamUnique = 0x1000,

        //Namespace UserInterface
        IPC_UIInvalidUnique = 0x2000,

        //Namespace StorageEngine
        IPC_SEUnsupportedSEType = 0x3000,


        //Namespace Debug
        IPC_DbgNoDevice = 0x7000,
        IPC_DbgInvalidTransport = 0x7001,
        IPC_DbgInvalidNode = 0x7002,
        IPC_DbgNodeCollision = 0x7003
    }
    enum TransportEnum
    {
        Sender = 0,
        Listener = 1
    }
    public enum TransportAccessLevel
    {
        Full = 1,
        Local = 2
    }
    /// <summary>
    /// Server starts AsyncListen for each pending receive, calls Send from its sender loop, matches
    /// ID on removal and calls KillTransport once the transport is removed.
    /// </summary>
    public interface IServerTransport
    {
        void Send(ServerPack _Pack);

        Task<ServerPack> AsyncListen();
        ServerPack Listen();

        //Read Command pack and send it to the server, then return response
        Task<IServerSerializable> Command(ServerPack _CommandPack);

        TransportAccessLevel _Level
        {
            get;
        }
        int ID
        {
            get;
        }
        void KillTransport();
    }
    public interface IServerSerializable
    {
        void ReadContainer(PackDataContainer _Container);
        void WriteToContainer(PackDataContainer _Container);

        Task AsyncReadContainer(PackDataContainer _Container);
        Task AsyncWriteToContainer(PackDataContainer _Container);
    }
    public delegate void PipeCallback(IServerSerializable _Response);
}
