// Stand-in for the game's quest server (outside code): serves the sample quests from quests/ on loopback.
using System;
using System.Globalization;
using System.Threading;

namespace QuestServer {
	public static class Program {
		public static int Main(string[] args) {
			if (args.Length < 1) {
				Console.Error.WriteLine("usage: QuestServer PORT [SPEED] [OFFLINE_SPEED]");
				return 1;
			}
			int port = int.Parse(args[0], CultureInfo.InvariantCulture);
			float speed = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 1f;
			float offlineSpeed = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 0.1f;
			QuestServer server = new QuestServer(port, speed, offlineSpeed);
			Console.WriteLine(server.Start());
			ManualResetEvent quit = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => {
				e.Cancel = true;
				quit.Set();
			};
			quit.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
