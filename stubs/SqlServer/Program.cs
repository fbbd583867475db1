/*
 * Stand-in for Microsoft SQL Server (which can't be had here): starts the small TDS server of
 * this folder. Usage: mono SqlServerStandIn.exe <port> <data folder> <sa password>
 */
using System;

namespace SqlServerStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: SqlServerStandIn.exe <port> <data folder> <sa password>");
				Environment.Exit(2);
			}
			TdsServer server = new TdsServer(int.Parse(args[0]), args[1], args[2]);
			server.Start();
			Console.WriteLine("Listening on 127.0.0.1," + server.Port + "; press Enter to stop.");
			Console.ReadLine();
			server.Stop();
		}
	}
}
