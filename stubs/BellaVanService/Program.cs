// Stand-in for the BellaVan content and ad service, run on its own: --port N (default 5080), --catalog FILE.
using System;
using System.Threading;

namespace BellaVanService
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = 5080;
			string catalog = null;
			for (int i = 0; i + 1 < args.Length; i += 2) {
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
				else if (args[i] == "--catalog") catalog = args[i + 1];
			}
			using var service = new ServiceStandIn(port, catalog);
			Console.WriteLine("service stand-in on " + service.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
