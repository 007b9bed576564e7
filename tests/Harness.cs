using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets the example's scene on a new data folder, on the quest server stand-in that
/// starts once; frames run at real time.
/// </summary>
public class Harness : IDisposable {
	protected static string serverUrl;
	protected string dataDir = Path.Combine(Path.GetTempPath(), "chat-story-test-" + Guid.NewGuid().ToString("N"));

	public Harness() {
		if (serverUrl == null) {
			serverUrl = new QuestServer.QuestServer(0, 0.02f, 0.01f).Start();
		}
		Restart();
	}

	/// <summary>
	/// Starts the game again on the same data folder, on the quest server stand-in unless a url is
	/// given.
	/// </summary>
	protected void Restart(string url = null) {
		EngineLoop.Reset();
		Scene.Build(url ?? serverUrl, dataDir);
	}

	protected CoreGameController core { get { return CoreGameController.Instance; } }

	protected void Run(Func<bool> until, double seconds = 10) {
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (!until()) {
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out on this screen:\n" + screen);
			Thread.Sleep(5);
			double now = clock.Elapsed.TotalSeconds;
			EngineLoop.Frame((float)(now - last));
			last = now;
		}
		Assert.Empty(EngineLoop.errors);
	}

	protected void Wait(double seconds) {
		Stopwatch clock = Stopwatch.StartNew();
		Run(() => clock.Elapsed.TotalSeconds >= seconds);
	}

	protected string screen { get { return ScreenText.Render(new List<Button>(), new List<Slider>()); } }

	protected bool Shows(string text) {
		return screen.Contains(text);
	}

	/// <summary>
	/// Taps the first active button whose label or picture holds label.
	/// </summary>
	protected void Tap(string label) {
		List<Button> buttons = new List<Button>();
		string[] lines = ScreenText.Render(buttons, new List<Slider>()).Split('\n');
		int n = Array.FindIndex(lines, line => line.StartsWith("[") && line.Contains(label));
		Assert.True(n >= 0, "no button " + label + " on this screen:\n" + screen);
		buttons[int.Parse(lines[n].Substring(1, lines[n].IndexOf(']') - 1)) - 1].onClick.Invoke();
	}

	/// <summary>
	/// Plays the intro and runs until block 1's answers show.
	/// </summary>
	protected void ToAnswers() {
		Run(() => Shows("Play intro video"));
		Tap("Play intro video");
		Run(() => Shows("Leave me alone."));
	}

	protected void ToCall() {
		ToAnswers();
		Tap("I can help you.");
		Run(() => Shows("Incoming call"));
	}

	protected void ToLastAnswers() {
		ToCall();
		Tap("Decline");
		Run(() => Shows("Open the door."));
	}

	public void Dispose() {
		EngineLoop.Reset();
		Directory.Delete(dataDir, true);
	}
}
