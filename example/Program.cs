// A short client of the file manager service: connects to the host given as the first argument,
// or this machine, and prints the result of each call.
using System;
using System.Collections.Generic;
using System.Linq;

using Ixvera.IFace.Filemanageri;
using Ixvera.Proglibs.Ipc2;

// FirstOrDefault gives null when no argument is passed, and that null goes straight to Connect.
IFilemanager manager = FilemanagerConnector.Connect(args.FirstOrDefault());
manager.RegisterClient("example");
Console.WriteLine("Registered as example");

// Each create returns the handle and, through the out parameter, the id that later calls take.
IFile bitmap = manager.CreateFile(FileType.Bitmap, out int bitmapId);
IFile spool = manager.CreateFileWithName(FileType.Spool, "job.ps", out int spoolId);
Console.WriteLine($"Created bitmap file {bitmapId} and spool file {spoolId}");

Console.WriteLine($"Open spool file for writing: {spool.OpenFile(OpenMode.Write, out string spoolName)}, {spoolName}");
spool.Close(OpenMode.Write);
// Looks the spool file up by the id from CreateFileWithName instead of reusing the spool handle.
IFile again = manager.GetFile(spoolId);
Console.WriteLine($"Open it again for reading: {again.OpenFile(OpenMode.Read, out string readName)}, {readName}");
again.Close(OpenMode.Read);
// Nothing has been written to the bitmap file yet, so this shows what reading a never-written file
// gives.
Console.WriteLine($"Open bitmap file for reading before it is written: {bitmap.OpenFile(OpenMode.Read, out string bitmapName)}, {bitmapName}");

Console.WriteLine("File name of spool file: " + manager.GetFileName(FileType.Spool, "job.ps", spoolId));
Console.WriteLine("JDF/JMF disk: " + manager.GetJdfJmfDisk());

bitmap.OpenFile(OpenMode.Write, out _);
manager.IncrementFilePersistency(bitmapId);
manager.DecrementFilePersistency(bitmapId);
Console.WriteLine($"Made bitmap file {bitmapId} persistent and released it again");
// One call takes both ids, and the bitmap id has already been incremented and decremented once
// above.
manager.DecrementFilesPersistency(new List<int> { bitmapId, spoolId });
Console.WriteLine($"Decremented the persistency of files {bitmapId} and {spoolId}");

// The same RecoveryListener object takes the session and then, passed as this, each chunk of
// recovered files.
manager.GetFileRecoverySession(new RecoveryListener());

// Each handle is cast to IProxy to release its references before the connection is closed.
foreach (IFile file in new[] { bitmap, spool }) {
    ((IProxy)file).ReleaseReferences();
}
FilemanagerConnector.Disconnect(manager);
Console.WriteLine("Disconnected");

/// <summary>Asks for the recovered files of each type and prints them.</summary>
class RecoveryListener : IFileRecoveryListener, IFilesRecoveredListener {
    public void FileRecoveryAvailable(IFileRecoverySession session) {
        Console.WriteLine("Recovery session available");
        // Enum.GetValues lists every declared FileType, so recovery is requested once per type.
        foreach (FileType type in Enum.GetValues<FileType>()) {
            Console.WriteLine($"Recovered {type} files:");
            session.RecoverAllFilesOfType(type, this);
        }
    }

    public void FilesRecovered(List<RecoveredFile> recoveredFilesChunk, bool crashOccured, bool allFilesRecovered) {
        recoveredFilesChunk.ForEach(file => Console.WriteLine("  " + file));
        Console.WriteLine($"  chunk of {recoveredFilesChunk.Count}, crashOccured={crashOccured}, allFilesRecovered={allFilesRecovered}");
    }
}
