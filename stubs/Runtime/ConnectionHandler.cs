// Stand-in for the IPC runtime Ixvera.Proglibs.Ipc2 that src/ imports: one TCP connection, its
// calls in both directions and its tables of stubs and proxies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvera.Proglibs.Ipc2 {
    /// <summary>
    /// A frame is length, call id, kind and payload. A request's payload is stub id, module id,
    /// function id and arguments; its reply carries the call id of the request.
    /// </summary>
    public class ConnectionHandler {
        private const byte REQUEST = 0;
        private const byte REPLY = 1;
        private const byte FAILURE = 2;

        private readonly TcpClient mClient;
        private readonly BinaryWriter mWriter;
        private readonly List<string> mModuleNames;
        private readonly Func<int, ConnectionHandler, IStub> mConnectorStubFactory;
        private IStub mConnectorStub;
        private readonly object mLock = new object();
        private readonly Dictionary<int, TaskCompletionSource<ByteStream>> mCalls = new Dictionary<int, TaskCompletionSource<ByteStream>>();
        private readonly Dictionary<int, IStub> mStubs = new Dictionary<int, IStub>();
        private readonly Dictionary<(object, Type), IStub> mStubsByKey = new Dictionary<(object, Type), IStub>();
        private readonly Dictionary<int, WeakReference<IProxy>> mProxies = new Dictionary<int, WeakReference<IProxy>>();
        private int mLastCallId;
        private int mLastStubId;

        /// <summary>The connector stub factory is given on the server, where stub id 0 is the connector call.</summary>
        internal ConnectionHandler(TcpClient client, List<string> moduleNames, Func<int, ConnectionHandler, IStub> connectorStubFactory) {
            mClient = client;
            mClient.NoDelay = true;
            mWriter = new BinaryWriter(client.GetStream());
            mModuleNames = moduleNames;
            mConnectorStubFactory = connectorStubFactory;
            IsServer = connectorStubFactory != null;
            IsConnected = true;
            new Thread(ReadFrames) { IsBackground = true }.Start();
        }

        public bool IsServer { get; }
        public bool IsConnected { get; private set; }

        public ByteStream Allocate(int size) => new ByteStream(new byte[size]);

        public void Free(ByteStream stream) => stream?.Dispose();

        public byte GetModuleId(string name) => (byte)mModuleNames.IndexOf(name);

        /// <summary>
        /// Sends a request and waits for its reply; null when the connection is or goes down, and
        /// the remote failure's message is thrown when handling the request failed there.
        /// </summary>
        public ByteStream Send(ByteStream stream, bool synchronous = true) {
            var call = new TaskCompletionSource<ByteStream>(TaskCreationOptions.RunContinuationsAsynchronously);
            int callId;
            lock (mLock) {
                if (!IsConnected) {
                    return null;
                }
                callId = ++mLastCallId;
                if (synchronous) {
                    mCalls[callId] = call;
                }
            }
            Write(REQUEST, callId, stream.Written());
            Free(stream);
            return synchronous ? call.Task.GetAwaiter().GetResult() : null;
        }

        public IStub GetOrCreateStub(object key, Type type, Func<object, int, ConnectionHandler, IStub> factory) {
            lock (mLock) {
                if (mStubsByKey.TryGetValue((key, type), out IStub stub)) {
                    stub.IncreaseReferenceCount();
                    return stub;
                }
                stub = factory(key, ++mLastStubId, this);
                mStubsByKey[(key, type)] = stub;
                mStubs[stub.Id] = stub;
                return stub;
            }
        }

        public IStub GetStub(int id) {
            lock (mLock) {
                Dus.Dus.Assert(mStubs.TryGetValue(id, out IStub stub), "Unknown stub id " + id);
                return stub;
            }
        }

        public void DecreaseStubReferenceCount(IStub stub, int amount, Type type) {
            lock (mLock) {
                if (stub.DecreaseReferenceCount(amount) == 0) {
                    mStubs.Remove(stub.Id);
                    mStubsByKey.Remove((stub.Key, type));
                }
            }
        }

        public IProxy GetOrCreateProxy(int stubId, Func<int, ConnectionHandler, IProxy> factory) {
            lock (mLock) {
                if (mProxies.TryGetValue(stubId, out WeakReference<IProxy> known) && known.TryGetTarget(out IProxy proxy)) {
                    proxy.IncreaseReferenceCount();
                    return proxy;
                }
                proxy = factory(stubId, this);
                mProxies[stubId] = new WeakReference<IProxy>(proxy);
                return proxy;
            }
        }

        public void RemoveProxy(int stubId) {
            lock (mLock) {
                mProxies.Remove(stubId);
            }
        }

        /// <summary>Closes the socket; every Send still waiting returns null.</summary>
        internal void Close() {
            List<TaskCompletionSource<ByteStream>> waiting;
            lock (mLock) {
                IsConnected = false;
                waiting = mCalls.Values.ToList();
                mCalls.Clear();
            }
            mClient.Close();
            foreach (var call in waiting) {
                call.TrySetResult(null);
            }
        }

        private void Write(byte kind, int callId, byte[] payload) {
            try {
                lock (mWriter) {
                    mWriter.Write(payload.Length);
                    mWriter.Write(callId);
                    mWriter.Write(kind);
                    mWriter.Write(payload);
                    mWriter.Flush();
                }
            } catch (Exception e) when (e is IOException || e is ObjectDisposedException) {
                Close();
            }
        }

        private void ReadFrames() {
            try {
                var reader = new BinaryReader(mClient.GetStream());
                while (true) {
                    int length = reader.ReadInt32();
                    int callId = reader.ReadInt32();
                    byte kind = reader.ReadByte();
                    byte[] payload = reader.ReadBytes(length);
                    if (payload.Length < length) {
                        break;
                    }
                    if (kind == REQUEST) {
                        // Each request runs on its own thread, so that it can call back across this
                        // connection while the caller waits.
                        new Thread(() => Handle(callId, payload)) { IsBackground = true }.Start();
                        continue;
                    }
                    TaskCompletionSource<ByteStream> call;
                    lock (mLock) {
                        mCalls.Remove(callId, out call);
                    }
                    if (kind == REPLY) {
                        call?.TrySetResult(new ByteStream(payload));
                    } else {
                        call?.TrySetException(new InvalidOperationException(Encoding.UTF8.GetString(payload)));
                    }
                }
            } catch (Exception e) when (e is IOException || e is ObjectDisposedException) {
            }
            Close();
        }

        private void Handle(int callId, byte[] payload) {
            byte kind = REPLY;
            byte[] reply;
            try {
                var data = new ByteStream(payload);
                int stubId = data.Reader.ReadInt32();
                ByteStream output = (stubId == 0 && IsServer ? ConnectorStub() : GetStub(stubId)).Receive(data, this);
                reply = output == null ? new byte[0] : output.Written();
                Free(output);
            } catch (Exception e) {
                kind = FAILURE;
                reply = Encoding.UTF8.GetBytes(e.Message);
            }
            Write(kind, callId, reply);
        }

        private IStub ConnectorStub() {
            lock (mLock) {
                return mConnectorStub ??= mConnectorStubFactory(0, this);
            }
        }
    }
}
