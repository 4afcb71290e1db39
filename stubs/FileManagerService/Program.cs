// Stand-in for the file manager service that clients of this library talk to: serves the files
// of one folder (first argument) until Ctrl+C or SIGTERM; --remote lets other machines connect.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Ixvera.IFace.Filemanageri;
using Ixvera.Proglibs.Ipc2;

string folder = args.FirstOrDefault(a => a != "--remote") ?? Path.Combine(Path.GetTempPath(), "filemanager");
bool allowRemote = args.Contains("--remote");
var service = new FileManagerService.FileManagerService(folder);
FilemanagerConnector.RegisterServer(service, allowRemote);
Console.WriteLine($"Serving {Path.GetFullPath(folder)} on port {Connector.Port("FILEMANAGERI")}{(allowRemote ? " to remote clients too" : "")}");

var stop = new ManualResetEventSlim();
using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); });
using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); });
stop.Wait();
FilemanagerConnector.UnregisterServer();
service.Stop();
Console.WriteLine("Stopped");
