// Stand-in for the IPC runtime Ixvera.Proglibs.Ipc2 that src/ imports: serving and connecting
// over TCP. The port is read from <NAME>_PORT (FILEMANAGERI_PORT), default 47110; a server that
// allows remote clients listens on <NAME>_REMOTE_ADDRESS, default all addresses.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixvera.Proglibs.Ipc2 {
    public class Connector {
        private readonly List<ConnectionHandler> mConnections = new List<ConnectionHandler>();
        private TcpListener mListener;

        public static int Port(string name) => int.Parse(Environment.GetEnvironmentVariable(name + "_PORT") ?? "47110");

        /// <summary>Clients of this stand-in send no checksum, so there is nothing to compare it with.</summary>
        public void SetProtocolChksum(string chksum) {
        }

        public void RegisterServerImpl(string name, bool allowRemote, Type type, object instance,
                                       Func<object, int, ConnectionHandler, IStub> stubFactory, List<string> moduleNames) {
            string remoteAddress = Environment.GetEnvironmentVariable(name + "_REMOTE_ADDRESS");
            IPAddress address = !allowRemote ? IPAddress.Loopback : remoteAddress != null ? IPAddress.Parse(remoteAddress) : IPAddress.Any;
            var listener = new TcpListener(address, Port(name));
            listener.Start();
            mListener = listener;
            new Thread(() => {
                try {
                    while (true) {
                        var ch = new ConnectionHandler(listener.AcceptTcpClient(), moduleNames, (id, handler) => stubFactory(instance, id, handler));
                        lock (mConnections) {
                            mConnections.RemoveAll(c => !c.IsConnected);
                            mConnections.Add(ch);
                        }
                    }
                } catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
        }

        public void UnregisterServerImpl() {
            mListener?.Stop();
            mListener = null;
            lock (mConnections) {
                mConnections.ForEach(c => c.Close());
                mConnections.Clear();
            }
        }

        /// <summary>A null host is this machine.</summary>
        public ConnectionHandler ConnectImpl(string name, string host, List<string> moduleNames) =>
            new ConnectionHandler(new TcpClient(host ?? "localhost", Port(name)), moduleNames, null);

        public void DisconnectImpl(ConnectionHandler ch) => ch.Close();
    }
}
