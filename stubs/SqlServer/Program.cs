// Stand-in for SQL Server (not SQL Server), written for this project: the console entry point.
// Usage: mono SqlServerStandIn.exe [port]   (default: the Port appSetting, 14330). Listens on 127.0.0.1 only.
using System;
using System.Configuration;
using System.Threading;

namespace SqlServerStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port;
			string text = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"];
			if (!int.TryParse(text, out port)) port = 14330;
			var server = new TdsServer(new SqlEngine());
			try { server.Start(port); }
			catch (System.Net.Sockets.SocketException e)
			{
				Console.Error.WriteLine("SQL Server stand-in: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
				Environment.Exit(1);
			}
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port);
			Console.Out.Flush();
			Thread.Sleep(Timeout.Infinite); // runs until killed; needs no stdin
		}
	}
}
