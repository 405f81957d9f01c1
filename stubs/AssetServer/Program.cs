/**
 * The asset-server stand-in's start: AssetServer PORT [FOLDER]; FOLDER is www/ beside the project by default.
**/
using System;
using System.Threading;

int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
string root = args.Length > 1 ? args[1] : AssetServer.DefaultRoot;
new AssetServer(root, port);
Console.WriteLine(" AssetServer: serving " + root + " on port " + port + ".");
Thread.Sleep(Timeout.Infinite);
