// Stand-in for the IPC runtime Ixvera.Proglibs.Ipc2 that src/ imports: the two sides of a remote object.
namespace Ixvera.Proglibs.Ipc2 {
    /// <summary>Client side of a remote object: knows the id of the stub it calls.</summary>
    public interface IProxy {
        int StubId { get; }
        void IncreaseReferenceCount();
        void ReleaseReferences();
    }

    /// <summary>Receiving side of a remote object: decodes a request after its stub id and answers it.</summary>
    public interface IStub {
        int Id { get; }
        object Key { get; }
        ByteStream Receive(ByteStream data, ConnectionHandler ch);
        void IncreaseReferenceCount();
        int DecreaseReferenceCount(int amount);
    }
}
