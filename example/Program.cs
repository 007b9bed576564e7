// The host's part: runs the scene's frames at real time, prints the screen after a frame that
// changed it, and takes typed input: a number taps that button, p and r pause and resume the app
// (no frames run while it is paused), "d N V" drags slider N to V.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program {
	static bool paused;

	public static void Main(string[] args) {
		if (args.Length < 1) {
			Console.WriteLine("usage: Example SERVER_URL [DATA_DIR]");
			return;
		}
		string dataDir = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "chat-story-data");
		Scene.Build(args[0], dataDir);
		ConcurrentQueue<string> input = new ConcurrentQueue<string>();
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) {
				input.Enqueue(line);
			}
		});
		reader.IsBackground = true;
		reader.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		string shown = null;
		while (true) {
			double now = clock.Elapsed.TotalSeconds;
			if (!paused) {
				EngineLoop.Frame((float)(now - last));
			}
			last = now;
			List<Button> buttons = new List<Button>();
			List<Slider> sliders = new List<Slider>();
			string screen = ScreenText.Render(buttons, sliders);
			if (screen != shown) {
				Console.WriteLine("---------- " + DateTime.Now.ToString("HH:mm:ss"));
				Console.Write(screen);
				shown = screen;
			}
			string typed;
			while (input.TryDequeue(out typed)) {
				try {
					take(typed.Trim().Split(' '), buttons, sliders);
				} catch (Exception e) {
					Console.Error.WriteLine(e);
				}
			}
			Thread.Sleep(15);
		}
	}

	static void take(string[] words, List<Button> buttons, List<Slider> sliders) {
		int n;
		if (words[0] == "p" || words[0] == "r") {
			paused = words[0] == "p";
			EngineLoop.Pause(paused);
		} else if (words[0] == "d" && words.Length == 3) {
			Slider slider = sliders[int.Parse(words[1]) - 1];
			slider.value = float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture);
			slider.OnDrag(new PointerEventData());
		} else if (int.TryParse(words[0], out n) && n >= 1 && n <= buttons.Count) {
			buttons[n - 1].onClick.Invoke();
		}
	}
}
