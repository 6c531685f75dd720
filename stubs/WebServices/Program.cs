// Plain stand-in for the outside web services (AccuWeather, SmartyStreets, HERE), not those services: the console entry point.
// Usage: mono WebServicesStandIn.exe [port]   (default: the Port appSetting, 14331). Listens on 127.0.0.1 only.
using System;
using System.Configuration;
using System.Threading;

namespace WebServicesStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port;
			string text = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"];
			if (!int.TryParse(text, out port)) port = 14331;
			var server = new WebServer();
			try { server.Start(port); }
			catch (System.Net.HttpListenerException e)
			{
				Console.Error.WriteLine("Web services stand-in: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
				Environment.Exit(1);
			}
			Console.WriteLine("Web services stand-in listening on http://127.0.0.1:" + server.Port);
			Console.Out.Flush();
			Thread.Sleep(Timeout.Infinite); // runs until killed; needs no stdin
		}
	}
}
