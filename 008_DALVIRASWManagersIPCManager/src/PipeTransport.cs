/*
 * Adapts one connected pipe stream into a packet transport. A background task copies incoming
 * bytes in chunks of up to 1024 into a PackDataContainer. Listen or AsyncListen decode one packet
 * from it: a 4-byte number, a 2-byte type, a 4-byte body length and that many body bytes. Send
 * writes a packet's serialized bytes straight to the stream. Reading stops when the shared token
 * or the transport's own kill source is cancelled, or when the client closes its end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace DALVIRA.SWManagers.IPCManager {
    public class PipeTransport : IServerTransport {
        private CancellationToken        m_Token;
        private PackDataContainer        m_Container;
        private CancellationTokenSource  m_KillingSource;
        private Stream                   m_Stream;
        private Task                     m_ContainerTask;

        public TransportAccessLevel _Level => m_Level;
        /// <summary>
        /// Always includes Local; the launcher connection also gets the Full flag.
        /// </summary>
        private TransportAccessLevel m_Level;
        public int ID {get; }
        

        public async Task<IServerSerializable> Command(ServerPack _CommandPack) {
            return null;
        }

        public async Task<ServerPack> AsyncListen() {
            ServerPack l_Pack = new ServerPack();

            // Field order matches ServerPack.GetDataPack, and each await holds until that field's
            // bytes are queued.
            l_Pack.PackNumber     = await m_Container.AsyncReadUInt();
            l_Pack.PackType       = await m_Container.AsyncReadUShort();
            l_Pack.PackDataLength = await m_Container.AsyncReadInt();
            l_Pack.PackData       = new PackSerializeableData(await m_Container.AsyncReadBytes(l_Pack.PackDataLength));

            return l_Pack;
        }

        public ServerPack Listen() {
            ServerPack l_Pack = new ServerPack();

            // The synchronous version throws if any field is not fully buffered yet.
            l_Pack.PackNumber     = m_Container.ReadUInt();
            l_Pack.PackType       = m_Container.ReadUShort();
            l_Pack.PackDataLength = m_Container.ReadInt();
            l_Pack.PackData       = new PackSerializeableData(m_Container.ReadBytes(l_Pack.PackDataLength));

            return l_Pack;
        }

        public void Send(ServerPack _Pack) {
            try {
                if ((m_Stream as System.IO.Pipes.PipeStream).IsConnected) {
                    m_Stream.Write(_Pack.GetDataPack());
                }
            }
            catch (System.IO.IOException) {
                // A failed write stops the reader task and blocks until that task has exited.
                KillTransport();
            }
        }

        public PipeTransport(Stream _Stream, CancellationToken _Token, bool _bIsLauncher, int _ID) {
            m_Level = TransportAccessLevel.Local;
            if (_bIsLauncher) {
                m_Level |= TransportAccessLevel.Full;
            }
            ID = _ID;
            m_Token             = _Token;
            m_Stream            = _Stream;
            m_KillingSource     = new CancellationTokenSource();
            // The container shares the outer token, so its async reads stop waiting once that
            // token is cancelled.
            m_Container         = new PackDataContainer(m_Token);
            // Started right away, so bytes are buffered even before anyone listens.
            m_ContainerTask     = new Task(() => { ContainerUpdater(); });
            m_ContainerTask.Start();
        }

        public void KillTransport() {
            m_KillingSource.Cancel();
            m_ContainerTask.GetAwaiter().GetResult();
        }

        private void ContainerUpdater() {
            byte[] buffer = new byte[1024];
            Memory<byte> mem = new Memory<byte>(buffer);
            int numBytes;
            IAsyncResult m_AsyncResult;
            while (!m_Token.IsCancellationRequested && !m_KillingSource.Token.IsCancellationRequested) {
                m_AsyncResult = m_Stream.BeginRead(buffer, 0, 1024, null, null);
                // Polls the pending read's wait handle every 10 ms so that cancellation is noticed
                // while no data arrives.
                while (!m_AsyncResult.AsyncWaitHandle.WaitOne(10)) {
                    if (m_Token.IsCancellationRequested || m_KillingSource.Token.IsCancellationRequested) {
                        return;
                    }
                    Task.Delay(0).GetAwaiter().GetResult();
                }
                numBytes = m_Stream.EndRead(m_AsyncResult);
                // End of stream: the client has closed its end. Unix leaves such a pipe marked
                // connected, so it is disconnected here for the pipe server to see.
                if (numBytes == 0) {
                    (m_Stream as System.IO.Pipes.NamedPipeServerStream).Disconnect();
                    break;
                }
                // Only the bytes actually read are copied out, e.g. 300 of the 1024.
                m_Container.AddBytes(mem.Slice(0, numBytes).ToArray());
            }
        }
    }
}
