/*
 * Defines the remote file-manager interface and the plumbing that carries its calls over a
 * ConnectionHandler. InterfaceBroker builds the proxies and stubs, and InterfaceBrokers hands one
 * broker to the connector and marshallers. FilemanagerConnector either registers a server
 * instance, or connects a client by sending a connect frame whose reply holds the root object and
 * a version string. FilemanagerMarshaller writes an IFilemanager as one int32 stub id and turns
 * that id back into a proxy or an instance. FilemanagerProxy encodes each call as stub id, module
 * id and function id, then the arguments, and decodes reply values in the same fixed order.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
using System.Collections.Generic;

namespace Ixvera.IFace.Filemanageri
{
	/// <summary>
	/// Operations served by a registered instance; on a client each method is carried out by
	/// FilemanagerProxy as one request and reply exchange.
	/// </summary>
	public interface IFilemanager
	{
		void RegisterClient(string name);
		IFile GetFile(int id);
		/// <summary>
		/// fileId is an out parameter, so on a client it is read from the reply after the returned
		/// file has been decoded.
		/// </summary>
		IFile CreateFile(FileType type, out int fileId);
		IFile CreateFileWithName(FileType type, string name, out int fileId);
		string GetFileName(FileType type, string name, int id);
		void IncrementFilePersistency(int fileId);
		void DecrementFilePersistency(int fileId);
		void DecrementFilesPersistency(List<int> fileIds);
		string GetJdfJmfDisk();
		void GetFileRecoverySession(IFileRecoveryListener listener);
	}

	/// <summary>
	/// Factory for every proxy and stub type of this module; each method is virtual, so a subclass
	/// can supply its own proxy or stub while the marshallers and connector still reach it through
	/// IInterfaceBrokers.Filemanageri.
	/// </summary>
	public class InterfaceBroker
	{
		public virtual IProxy MakeFilemanagerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new FilemanagerProxy(id,ch,brokers);
		}

		public virtual IStub MakeFilemanagerStub(Object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IFilemanager instance)
		{
			return new FilemanagerStub(key,id,ch,brokers, instance);
		}

		/// <summary>
		/// Used on the server path to turn a stub found by id back into the local object it wraps;
		/// the stub must be a FilemanagerStub.
		/// </summary>
		public virtual IFilemanager GetFilemanagerInstance(IStub stub)
		{
			return (stub as FilemanagerStub).Instance;
		}

		/// <summary>
		/// The listener, recovery session, recovered-files listener and file groups below repeat
		/// the same make-proxy, make-stub and get-instance pattern as the file-manager group.
		/// </summary>
		public virtual IProxy MakeFileRecoveryListenerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new FileRecoveryListenerProxy(id,ch,brokers);
		}

		public virtual IStub MakeFileRecoveryListenerStub(Object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IFileRecoveryListener instance)
		{
			return new FileRecoveryListenerStub(key,id,ch,brokers, instance);
		}

		public virtual IFileRecoveryListener GetFileRecoveryListenerInstance(IStub stub)
		{
			return (stub as FileRecoveryListenerStub).Instance;
		}

		public virtual IProxy MakeFileRecoverySessionProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new FileRecoverySessionProxy(id,ch,brokers);
		}

		public virtual IStub MakeFileRecoverySessionStub(Object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IFileRecoverySession instance)
		{
			return new FileRecoverySessionStub(key,id,ch,brokers, instance);
		}

		public virtual IFileRecoverySession GetFileRecoverySessionInstance(IStub stub)
		{
			return (stub as FileRecoverySessionStub).Instance;
		}

		public virtual IProxy MakeFilesRecoveredListenerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new FilesRecoveredListenerProxy(id,ch,brokers);
		}

		public virtual IStub MakeFilesRecoveredListenerStub(Object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IFilesRecoveredListener instance)
		{
			return new FilesRecoveredListenerStub(key,id,ch,brokers, instance);
		}

		public virtual IFilesRecoveredListener GetFilesRecoveredListenerInstance(IStub stub)
		{
			return (stub as FilesRecoveredListenerStub).Instance;
		}

		public virtual IProxy MakeFileProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new FileProxy(id,ch,brokers);
		}

		public virtual IStub MakeFileStub(Object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IFile instance)
		{
			return new FileStub(key,id,ch,brokers, instance);
		}

		public virtual IFile GetFileInstance(IStub stub)
		{
			return (stub as FileStub).Instance;
		}
	}

	// **********************************************************************
	//
	// Implementation of IInterfaceBrokers
	//
	// **********************************************************************

	public class InterfaceBrokers : IInterfaceBrokers
	{
		/// <summary>
		/// Each InterfaceBrokers owns one InterfaceBroker created here; connector overloads without
		/// a brokers argument build a fresh InterfaceBrokers per call.
		/// </summary>
		public InterfaceBrokers()
		{
			Filemanageri = new InterfaceBroker();
		}

		/// <summary>
		/// Get-only auto property, so the broker is fixed after construction; stub and proxy
		/// factory lambdas reach it through this property.
		/// </summary>
		public InterfaceBroker Filemanageri
		{ 
			get;
		}
	}


	// **********************************************************************
	//
	// Interface Connector
	//
	// **********************************************************************

	public class FilemanagerConnector : Connector
	{
		// Version to be checked, major.minor.bugfix
		private const string CLIENT_VERSION = "0.1.0";

		/// <summary>
		/// The shorter overloads fill in allowRemote as false and a new InterfaceBrokers where
		/// omitted, and all end in the four-argument RegisterServerUsingBrokers.
		/// </summary>
		public static void RegisterServer(IFilemanager instance)
		{
			RegisterServerUsingBrokers(instance, false, new InterfaceBrokers());
		}

		public static void RegisterServer(IFilemanager instance, bool allowRemote)
		{
			RegisterServerUsingBrokers(instance, allowRemote, new InterfaceBrokers());
		}

		public static void RegisterServerUsingBrokers(IFilemanager instance, IInterfaceBrokers brokers)
		{
			RegisterServerUsingBrokers(instance, false, brokers);
		}

		/// <summary>
		/// Registers the instance under the name FILEMANAGERI with its module list; the lambda is
		/// handed to RegisterServerImpl as the factory for the root stub and captures both instance
		/// and brokers.
		/// </summary>
		public static void RegisterServerUsingBrokers(IFilemanager instance, bool allowRemote, IInterfaceBrokers brokers)
		{
			// The checksum is set on the shared connector before RegisterServerImpl runs, so it is
			// already in place during registration.
			sInstance.SetProtocolChksum("DDCC2352C5D1634BDD27E2A40692A75C");
			List<string> moduleNames = new List<string>();
			moduleNames.Add("filemanageri");
			sInstance.RegisterServerImpl("FILEMANAGERI", allowRemote, typeof(IFilemanager), instance, (key, id, ch) => 
				brokers.Filemanageri.MakeFilemanagerStub(key, id, ch, brokers, instance), moduleNames);
		}

		public static void UnregisterServer()
		{
			sInstance.UnregisterServerImpl();
		}

		/// <summary>
		/// Connect and Connect(host) pass a null host or the given host together with a fresh
		/// InterfaceBrokers.
		/// </summary>
		public static IFilemanager Connect()
		{
			return ConnectUsingBrokers(null, new InterfaceBrokers());
		}

		public static IFilemanager Connect(string host)
		{
			return ConnectUsingBrokers(host, new InterfaceBrokers());
		}

		public static IFilemanager ConnectUsingBrokers(IInterfaceBrokers brokers)
		{
			return ConnectUsingBrokers(null, brokers);
		}

		/// <summary>
		/// Opens the connection, sends the connect frame, decodes the root proxy and the server's
		/// version string, frees the reply, and asserts that the versions match before returning
		/// the proxy.
		/// </summary>
		public static IFilemanager ConnectUsingBrokers(string host, IInterfaceBrokers brokers)
		{
			List<string> moduleNames = new List<string>();
			moduleNames.Add("filemanageri");
			ConnectionHandler ch = sInstance.ConnectImpl("FILEMANAGERI", host, moduleNames);

			// The connector call uses id 0 for both the interface and module instance, because no
			// stub exists yet; the connect method asks the server for its root object.
			ByteStream input = ch.Allocate(IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE);
			IntMarshaller.Encode(input.Writer, 0, ch);	// The interface instance id is unknown at this point
			ByteMarshaller.Encode(input.Writer, 0, ch);	// The module instance id is unknown at this point
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER__CONNECT, ch);
			// The reply is read in encode order: first the root object's stub id, then the version
			// string.
			ByteStream output = ch.Send(input, true);

			IFilemanager dist = FilemanagerMarshaller.Decode(output.Reader, ch, brokers);
			string clientVersion = StringMarshaller.Decode(output.Reader, ch);
			// The reply buffer is freed only after both values have been read from it.
			ch.Free(output);

			// The comparison is exact string equality, so a server reporting "0.1.1" fails against
			// "0.1.0" even though only the bugfix part differs.
			Dus.Assert(clientVersion == CLIENT_VERSION, "Server version differs from client version (" + clientVersion + " != " + CLIENT_VERSION + ")", "DUS");

			return dist;
		}

		/// <summary>
		/// Only a proxy returned by Connect fits here, since the cast to FilemanagerProxy is what
		/// yields the ConnectionHandler passed to DisconnectImpl.
		/// </summary>
		public static void Disconnect(IFilemanager connectorProxy)
		{
			sInstance.DisconnectImpl((connectorProxy as FilemanagerProxy).GetConnectionHandler());
		}

		/// Connector calling constructor. Not to be instantiated by the user.
		public FilemanagerConnector()
		{ }

		/// <summary>
		/// Shared instance through which every static method reaches the Connector base
		/// implementation.
		/// </summary>
		private static FilemanagerConnector sInstance = new FilemanagerConnector();
	}

	public static class FilemanagerMarshaller
	{
		/// <summary>
		/// Always 4, because an IFilemanager travels as one int32 id whichever side encodes it.
		/// </summary>
		public static int SizeOf(IFilemanager value)
		{
			return 4;
		}

		public static void Encode(BinaryWriter toSend, IFilemanager filemanager, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			// A client holds only proxies, so it writes the stub id its proxy already carries; the
			// cast requires the value to be an IProxy.
			if (!ch.IsServer)
			{
				toSend.Write(((IProxy)filemanager).StubId);
			}
			else
			{
				// A server writes the id of the stub for this object, reusing a stub already
				// registered for it or creating one through the broker.
				IStub stub = ch.GetOrCreateStub(filemanager, typeof(IFilemanager), (k,i,handler) =>
					brokers.Filemanageri.MakeFilemanagerStub(k, i, handler, brokers, filemanager));
				toSend.Write(stub.Id);
			}
		}

		public static IFilemanager Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			IFilemanager result = null;
			// The int32 written by Encode: on a client it names a stub on the server, and on a
			// server it names a stub this side created.
			int id = data.ReadInt32();

			if (!ch.IsServer)
			{
				// Reuses the proxy known for this id or builds one; GetOrCreateProxy yields an
				// IProxy, hence the as-cast.
				result = ch.GetOrCreateProxy(id, (stubId,handler) => 
				 brokers.Filemanageri.MakeFilemanagerProxy(stubId, handler, brokers)) as IFilemanager;
			}
			else
			{
				// The server looks the stub up and unwraps it, so local code receives the real
				// object rather than a proxy.
				IStub stub = ch.GetStub(id);
				result = brokers.Filemanageri.GetFilemanagerInstance(stub);
			}
			return result;
		}
	}

	// **********************************************************************
	//
	// Interface Proxy
	//
	// **********************************************************************


	class FilemanagerProxy : IFilemanager, IProxy
	{
		public int StubId { get; }

		/// <summary>
		/// Set by ReleaseReferences so the finalizer does not send a second release.
		/// </summary>
		bool mDisposed = false;
		ConnectionHandler mConnectionHandler;
		private readonly IInterfaceBrokers mBrokers;
		/// <summary>
		/// Resolved once in the constructor from the name filemanageri and written as the byte
		/// after the stub id in every frame.
		/// </summary>
		byte mModuleId;

		/// <summary>
		/// Starts at 1 for the creation and is sent whole in the REMOVE_REF frame, so one release
		/// returns every count at once: created once and increased twice gives 3, and the frame
		/// carries 3.
		/// </summary>
		int mReferenceCount = 1;


		internal FilemanagerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
		{
			StubId = stubId;
			mConnectionHandler = connectionHandler;
			mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("filemanageri");
		}

		/// <summary>
		/// Releases the server-side references when the proxy is collected without an explicit
		/// ReleaseReferences call.
		/// </summary>
		~FilemanagerProxy()
		{
			try
			{
				if (!mDisposed)
				{
					ReleaseReferences();
				}
			}
			catch (Exception)
			{
				// Finalizer should never throw an exception.
			}
		}

		/// <summary>
		/// Marks the proxy disposed first, sends REMOVE_REF with the current count only while
		/// connected, and removes the proxy from the handler whether or not that message was sent.
		/// </summary>
		public void ReleaseReferences()
		{
			mDisposed = true;

			if (mConnectionHandler.IsConnected)
			{
				// Allocation covers the three header fields plus one int for the reference count.
				ByteStream input = mConnectionHandler.Allocate(IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE + IntMarshaller.SIZE);
				IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
				ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
				IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER__REMOVE_REF, mConnectionHandler);
				IntMarshaller.Encode(input.Writer, mReferenceCount, mConnectionHandler);
				ByteStream output = mConnectionHandler.Send(input, true);
				mConnectionHandler.Free(output);
			}

			mConnectionHandler.RemoveProxy(StubId);
		}

		/// <summary>
		/// The lock keeps concurrent increments from being lost; ReleaseReferences later sends the
		/// accumulated count.
		/// </summary>
		public void IncreaseReferenceCount()
		{
			lock (this)
			{
				mReferenceCount++;
			}
		}

		public ConnectionHandler GetConnectionHandler()
		{
			return mConnectionHandler;
		}

		/// <summary>
		/// The reply carries no values, so it is freed without being read.
		/// </summary>
		public void RegisterClient(string name)
		{
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			size += StringMarshaller.SizeOf(name);
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_REGISTERCLIENT, mConnectionHandler);
			StringMarshaller.Encode(input.Writer, name, mConnectionHandler);
			ByteStream output = mConnectionHandler.Send(input, true);
			mConnectionHandler.Free(output);
			// KeepAlive keeps the proxy reachable until the reply has arrived, so its finalizer
			// cannot release the server stub while this call still uses StubId.
			GC.KeepAlive(this);
		}

		public IFile GetFile(int id)
		{
			// Size is the fixed header plus each argument's SizeOf, computed before Allocate so
			// the buffer holds the whole frame.
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			size += IntMarshaller.SizeOf(id);
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_GETFILE, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, id, mConnectionHandler);
			ByteStream output = mConnectionHandler.Send(input, true);
			// A null reply means the connection was lost; this method has a value to decode, so
			// that is asserted before any read.
			Dus.Assert(output != null, "The connection was lost unexpectedly during method call but 'Filemanager.GetFile' has a return value or out params!", "DUS");
			// The returned file arrives as an id, and FileMarshaller turns it into a proxy on this
			// connection.
			var __ret_i = FileMarshaller.Decode(output.Reader, mConnectionHandler, mBrokers);
			mConnectionHandler.Free(output);
			GC.KeepAlive(this);
			return __ret_i; 
		}

		public IFile CreateFile(FileType type, out int fileId)
		{
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			size += 	FileTypeMarshaller.SizeOf(type);
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_CREATEFILE, mConnectionHandler);
			FileTypeMarshaller.Encode(input.Writer, type, mConnectionHandler);
			ByteStream output = mConnectionHandler.Send(input, true);
			Dus.Assert(output != null, "The connection was lost unexpectedly during method call but 'Filemanager.CreateFile' has a return value or out params!", "DUS");
			// The reply holds the returned file first and the out fileId second; reading them in
			// another order would misparse it.
			var __ret_i = FileMarshaller.Decode(output.Reader, mConnectionHandler, mBrokers);
			fileId = IntMarshaller.Decode(output.Reader, mConnectionHandler);
			mConnectionHandler.Free(output);
			GC.KeepAlive(this);
			return __ret_i; 
		}

		public IFile CreateFileWithName(FileType type, string name, out int fileId)
		{
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			size += 	FileTypeMarshaller.SizeOf(type);
			size += StringMarshaller.SizeOf(name);
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_CREATEFILEWITHNAME, mConnectionHandler);
			// Type is written before name, matching the order in which the sizes were summed and
			// the parameters are declared.
			FileTypeMarshaller.Encode(input.Writer, type, mConnectionHandler);
			StringMarshaller.Encode(input.Writer, name, mConnectionHandler);
			ByteStream output = mConnectionHandler.Send(input, true);
			Dus.Assert(output != null, "The connection was lost unexpectedly during method call but 'Filemanager.CreateFileWithName' has a return value or out params!", "DUS");
			var __ret_i = FileMarshaller.Decode(output.Reader, mConnectionHandler, mBrokers);
			fileId = IntMarshaller.Decode(output.Reader, mConnectionHandler);
			mConnectionHandler.Free(output);
			GC.KeepAlive(this);
			return __ret_i; 
		}

		/// <summary>
		/// Arguments are encoded in parameter order type, name, id; the reply holds only the
		/// resulting string.
		/// </summary>
		public string GetFileName(FileType type, string name, int id)
		{
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			size += 	FileTypeMarshaller.SizeOf(type);
			size += StringMarshaller.SizeOf(name);
			size += IntMarshaller.SizeOf(id);
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_GETFILENAME, mConnectionHandler);
			FileTypeMarshaller.Encode(input.Writer, type, mConnectionHandler);
			StringMarshaller.Encode(input.Writer, name, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, id, mConnectionHandler);
			ByteStream output = mConnectionHandler.Send(input, true);
			Dus.Assert(output != null, "The connection was lost unexpectedly during method call but 'Filemanager.GetFileName' has a return value or out params!", "DUS");
			var __ret_i = StringMarshaller.Decode(output.Reader, mConnectionHandler);
			mConnectionHandler.Free(output);
			GC.KeepAlive(this);
			return __ret_i; 
		}

		public void IncrementFilePersistency(int fileId)
		{
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			size += IntMarshaller.SizeOf(fileId);
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_INCREMENTFILEPERSISTENCY, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, fileId, mConnectionHandler);
			ByteStream output = mConnectionHandler.Send(input, true);
			mConnectionHandler.Free(output);
			GC.KeepAlive(this);
		}

		public void DecrementFilePersistency(int fileId)
		{
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			size += IntMarshaller.SizeOf(fileId);
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_DECREMENTFILEPERSISTENCY, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, fileId, mConnectionHandler);
			ByteStream output = mConnectionHandler.Send(input, true);
			mConnectionHandler.Free(output);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The list's size and encoding both come from FilesListMarshaller, which is also given the
		/// brokers.
		/// </summary>
		public void DecrementFilesPersistency(List<int> fileIds)
		{
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			size += FilesListMarshaller.SizeOf(fileIds);
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_DECREMENTFILESPERSISTENCY, mConnectionHandler);
			FilesListMarshaller.Encode(input.Writer, fileIds, mConnectionHandler, mBrokers);
			ByteStream output = mConnectionHandler.Send(input, true);
			mConnectionHandler.Free(output);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// No arguments, so the frame is only the header, and the reply is a single string.
		/// </summary>
		public string GetJdfJmfDisk()
		{
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_GETJDFJMFDISK, mConnectionHandler);
			ByteStream output = mConnectionHandler.Send(input, true);
			Dus.Assert(output != null, "The connection was lost unexpectedly during method call but 'Filemanager.GetJdfJmfDisk' has a return value or out params!", "DUS");
			var __ret_i = StringMarshaller.Decode(output.Reader, mConnectionHandler);
			mConnectionHandler.Free(output);
			GC.KeepAlive(this);
			return __ret_i; 
		}

		/// <summary>
		/// The listener is sent as an object reference through FileRecoveryListenerMarshaller, and
		/// the reply carries no values, so it is freed unread.
		/// </summary>
		public void GetFileRecoverySession(IFileRecoveryListener listener)
		{
			int size = IntMarshaller.SIZE + ByteMarshaller.SIZE + IntMarshaller.SIZE;
			size += FileRecoveryListenerMarshaller.SizeOf(listener);
			ByteStream input = mConnectionHandler.Allocate(size);
			IntMarshaller.Encode(input.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(input.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(input.Writer, (int)FunctionID.FILEMANAGER_GETFILERECOVERYSESSION, mConnectionHandler);
			FileRecoveryListenerMarshaller.Encode(input.Writer, listener, mConnectionHandler, mBrokers);
			ByteStream output = mConnectionHandler.Send(input, true);
			mConnectionHandler.Free(output);
			// The listener is kept reachable until the call returns, along with the proxy itself.
			GC.KeepAlive(listener);
			GC.KeepAlive(this);
		}

	}

}
