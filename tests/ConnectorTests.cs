/*
 * Runs a FilemanagerConnector server over a RecordingFilemanager inside the test process and
 * drives it from clients on loopback. Each test checks both what the client gets back and which
 * calls the server recorded. The static constructor fixes a free port in the environment before
 * any test registers a server. Serve wraps one test in register, connect, use, disconnect and
 * unregister, and the other tests register by hand when they need several clients, remote access,
 * custom brokers or a server that goes away.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using Ixvera.IFace.Filemanageri;
using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Filemanageri.Tests {
    /// <summary>Server and client in this process, through FilemanagerConnector over loopback.</summary>
    public class ConnectorTests {
        /// <summary>
        /// Binding to port 0 lets the system pick a free port, which is written to
        /// FILEMANAGERI_PORT before the probe is stopped so the server can take it. The remote
        /// address is set to loopback so that a server allowing remote clients is still reached by
        /// Connect on this machine.
        /// </summary>
        static ConnectorTests() {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Environment.SetEnvironmentVariable("FILEMANAGERI_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
            Environment.SetEnvironmentVariable("FILEMANAGERI_REMOTE_ADDRESS", "127.0.0.1");
            probe.Stop();
        }

        private readonly RecordingFilemanager mServer = new RecordingFilemanager();

        /// <summary>
        /// UnregisterServer sits in finally so a failing assertion inside use does not leave the
        /// port bound for the next test.
        /// </summary>
        private void Serve(Action<IFilemanager> use) {
            FilemanagerConnector.RegisterServer(mServer);
            try {
                IFilemanager client = FilemanagerConnector.Connect();
                use(client);
                FilemanagerConnector.Disconnect(client);
            } finally {
                FilemanagerConnector.UnregisterServer();
            }
        }

        [Fact]
        public void HostAndConnect() {
            FilemanagerConnector.RegisterServer(mServer);
            try {
                IFilemanager local = FilemanagerConnector.Connect();
                IFilemanager named = FilemanagerConnector.Connect("localhost");
                local.RegisterClient("a");
                named.RegisterClient("b");
                FilemanagerConnector.Disconnect(local);
                FilemanagerConnector.Disconnect(named);
            } finally {
                FilemanagerConnector.UnregisterServer();
            }
            // With the server unregistered nothing listens on the port, so connecting fails at the
            // socket.
            Assert.ThrowsAny<SocketException>(() => FilemanagerConnector.Connect());

            FilemanagerConnector.RegisterServer(mServer, true);
            try {
                FilemanagerConnector.Connect().RegisterClient("c");
            } finally {
                FilemanagerConnector.UnregisterServer();
            }
            // All three clients reach the same recording server, whose calls are kept in order
            // across both registrations.
            Assert.Equal(new[] { "RegisterClient a", "RegisterClient b", "RegisterClient c" }, mServer.Calls);
        }

        [Fact]
        public void FilemanagerCalls() => Serve(client => {
            client.RegisterClient("press 1");
            IFile created = client.CreateFile(FileType.Spool, out int createdId);
            IFile named = client.CreateFileWithName(FileType.Bitmap, "abc", out int namedId);
            Assert.Equal(11, createdId);
            Assert.Equal(23, namedId);
            // Asking again for id 11 on the same connection yields the very proxy CreateFile
            // returned.
            Assert.Same(created, client.GetFile(11));
            Assert.NotSame(created, named);
            Assert.Equal("Jdfjmf/x.jdf/4", client.GetFileName(FileType.Jdfjmf, "x.jdf", 4));
            Assert.Equal("/jdfjmf", client.GetJdfJmfDisk());
            Assert.Equal(new[] { "RegisterClient press 1" }, mServer.Calls);
        });

        [Fact]
        public void RemoteFileHandle() => Serve(client => {
            IFile file = client.GetFile(3);
            Assert.True(file.OpenFile(OpenMode.Write, out string written));
            Assert.True(file.OpenFile(OpenMode.Read, out string read));
            Assert.False(file.OpenFile(OpenMode.ExclusiveRead, out string exclusive));
            file.Close(OpenMode.Read);
            Assert.Equal(new[] { "Open 3 Write", "Open 3 Read", "Open 3 ExclusiveRead" }, new[] { written, read, exclusive });
            // The three opens are recorded first, so the close is the fourth entry.
            Assert.Equal("Close 3 Read", mServer.Calls[3]);
        });

        [Fact]
        public void Persistency() => Serve(client => {
            client.IncrementFilePersistency(4);
            client.DecrementFilePersistency(5);
            client.DecrementFilesPersistency(new List<int> { 1, 2, 3 });
            // The list arrives as one recorded call, not one per id.
            Assert.Equal(new[] { "Increment 4", "Decrement 5", "DecrementFiles 1,2,3" }, mServer.Calls);
        });

        [Fact]
        public void RecoveryWithCallbacks() => Serve(client => {
            mServer.Chunks.Add(new List<RecoveredFile> { new RecoveredFile { Id = 1, FileName = "a", FileTime = 1.5 } });
            // The second chunk has a null file name and a file with only its id set, so null
            // strings and default values cross the connection too.
            mServer.Chunks.Add(new List<RecoveredFile> { new RecoveredFile { Id = 2, FileName = null, FileTime = 2 }, new RecoveredFile { Id = 3 } });
            var listener = new RecordingListener();
            client.GetFileRecoverySession(listener);
            Assert.Equal(new[] { true, false }, listener.Claims);
            Assert.Equal(2, listener.Received.Count);
            for (int i = 0; i < 2; i++) {
                Assert.Equal(mServer.Chunks[i], listener.Received[i].Item1);
                // Every chunk carries the crash flag as true, and only the last one (i == 1)
                // reports that all files were recovered.
                Assert.True(listener.Received[i].Item2);
                Assert.Equal(i == 1, listener.Received[i].Item3);
            }
        });

        [Fact]
        public void ReleasingReferences() => Serve(client => {
            IFile file = client.GetFile(3);
            Assert.Same(file, client.GetFile(3));
            int stubId = ((IProxy)file).StubId;
            ((IProxy)file).ReleaseReferences();
            // After the references are released the old proxy is no longer reused, and the
            // different stub id shows that the server made a new stub.
            IFile again = client.GetFile(3);
            Assert.NotSame(file, again);
            Assert.NotEqual(stubId, ((IProxy)again).StubId);
        });

        private class CountingBroker : InterfaceBroker {
            public int Made;

            /// <summary>
            /// Each override counts and then defers to the base broker, so the connection still
            /// works while its stub and proxy creations are counted.
            /// </summary>
            public override IStub MakeFilemanagerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IFilemanager instance) {
                Made++;
                return base.MakeFilemanagerStub(key, id, ch, brokers, instance);
            }

            public override IProxy MakeFileProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers) {
                Made++;
                return base.MakeFileProxy(id, ch, brokers);
            }
        }

        private class CountingBrokers : IInterfaceBrokers {
            public InterfaceBroker Filemanageri { get; } = new CountingBroker();
        }

        [Fact]
        public void CustomBrokers() {
            var serverBrokers = new CountingBrokers();
            var clientBrokers = new CountingBrokers();
            FilemanagerConnector.RegisterServerUsingBrokers(mServer, serverBrokers);
            try {
                IFilemanager client = FilemanagerConnector.ConnectUsingBrokers(clientBrokers);
                client.GetFile(1);
                FilemanagerConnector.Disconnect(client);
            } finally {
                FilemanagerConnector.UnregisterServer();
            }
            // Only a lower bound is asserted on the server, while the client is held to exactly
            // one counted creation for its one GetFile.
            Assert.True(((CountingBroker)serverBrokers.Filemanageri).Made > 0);
            Assert.Equal(1, ((CountingBroker)clientBrokers.Filemanageri).Made);
        }

        [Fact]
        public void CallAfterServerWentAwayFails() {
            FilemanagerConnector.RegisterServer(mServer);
            IFilemanager client;
            try {
                client = FilemanagerConnector.Connect();
            } finally {
                FilemanagerConnector.UnregisterServer();
            }
            var e = Assert.Throws<InvalidOperationException>(() => client.GetJdfJmfDisk());
            Assert.Contains("connection was lost", e.Message);
            // After the failure, a further call must return without throwing for the test to pass.
            client.RegisterClient("ignored");
        }
    }
}
