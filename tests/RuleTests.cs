/*
 * Drives the game through the Harness base class to check quest checkpoint replay, the timed
 * command queue, system box colours and network status, the one-time rate prompt, and the timeout
 * of unanswered calls, including after a restart. The static helpers build quest blocks, progress
 * log entries and message cells as JSON text, so the expected logs can be written from the same
 * pieces as the input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules and branches the jobs rest on.
/// </summary>
public class RuleTests : Harness {
	/// <summary>
	/// Builds one quest block keyed by its id, with no messages and a single trigger leading back
	/// to block 1, and the checkpoint flag is added only when asked.
	/// </summary>
	static string block(int id, bool checkpoint) {
		return "\"" + id + "\":{\"block_id\":\"" + id + "\",\"type\":0," + (checkpoint ? "\"checkpoint\":true," : "")
			+ "\"messages\":[],\"triggers\":[{\"next\":\"1\",\"text\":\"again\"}]}";
	}

	/// <summary>
	/// Builds a progress log entry marking entry into a block, in the same shape the replay result
	/// is compared against.
	/// </summary>
	static string entry(int id, bool checkpoint) {
		return "{\"type\":\"LogickBlock\",\"data\":{\"block_id\":" + id + ",\"checkpoint\":" + (checkpoint ? "true" : "false") + "}}";
	}

	static string cell(string type, string text) {
		return "{\"type\":\"" + type + "\",\"text\":\"" + text + "\",\"time_text\":\"\"}";
	}

	[Fact]
	public void CheckpointReplayKeepsTheLogAsItsCommentSays() {
		EngineLoop.Frame(0);
		Quest quest = new Quest(new Json("{\"quest_id\":\"q\",\"title\":\"T\",\"write_line\":\"w\",\"blocks\":{" + block(1, false) + "," + block(2, true) + "," + block(3, false) + "}}"));
		string kept = entry(1, false) + "," + cell("TextBoxLeft", "l1") + "," + cell("TextBoxRight", "r1") + ",";
		// The log holds block 1 with two cells, checkpoint block 2 with two cells, then block 3.
		// The expected result keeps everything before block 2 and keeps only the left cell l2. It
		// places the block 2 entry after l2, and drops r2 and block 3.
		core.progress.AddField("T", new Json("[" + kept + entry(2, true) + "," + cell("TextBoxLeft", "l2") + "," + cell("TextBoxRight", "r2") + "," + entry(3, false) + "]"));
		quest.continueFromLastCheckpoint();
		Assert.Equal("[" + kept + cell("TextBoxLeft", "l2") + "," + entry(2, true) + "]", core.progress["T"].ToString());
		Assert.Equal(quest, core.current_quest);
	}

	[Fact]
	public void CommandsRunInTimeOrderOnlyWhileResumed() {
		Run(() => Shows("Play intro video"));
		List<string> ran = new List<string>();
		DateTime now = core.currentServerTime;
		// Commands due at the same time run in the order they were added, so a, then b, run before
		// the later c.
		core.addCommand(now.AddSeconds(0.2), () => ran.Add("c"));
		core.addCommand(now.AddSeconds(0.1), () => ran.Add("a"));
		core.addCommand(now.AddSeconds(0.1), () => ran.Add("b"));
		// While paused, commands wait even past their due time, and resuming runs all three within
		// one short wait.
		core.pauseCommands();
		Wait(0.3);
		Assert.Empty(ran);
		core.resumeCommands();
		Wait(0.05);
		Assert.Equal(new[] { "a", "b", "c" }, ran);
		core.addCommand(now, () => ran.Add("d"));
		// removeAllCommands drops the already due command d before any frame can run it.
		core.removeAllCommands();
		Wait(0.05);
		Assert.Equal(3, ran.Count);
	}

	[Fact]
	public void SystemBoxColourCodesAndStatusText() {
		SystemBox box = UnityEngine.Object.Instantiate(core.view.systemBoxPrefab);
		DateTime now = DateTime.Now;
		box.initFromData(SystemBox.buildOfflineData(now, 0));
		Assert.Equal(Color.white, box.label.color);
		Assert.Equal("offline", core.view.netStatus.text);
		box.initFromData(SystemBox.buildWINData(now, 0));
		Assert.Equal(Color.green, box.label.color);
		box.initFromData(SystemBox.buildOnlineData(now, 0));
		Assert.Equal("online", core.view.netStatus.text);
		box.initFromData(SystemBox.buildLOSTData(now, 0));
		Assert.Equal(Color.red, box.label.color);
		// A box built from raw data with colour code 9 shows red and takes its text as given.
		box.initFromData(new Json("{\"color\":\"9\",\"text\":\"x\"}"));
		Assert.Equal(Color.red, box.label.color);
		Assert.Equal("x", box.label.text);
		box.initFromData(SystemBox.buildCallEndData(now, 0));
		Assert.Equal(Color.white, box.label.color);
		// The call end box leaves the status text as the online box set it.
		Assert.Equal("online", core.view.netStatus.text);
	}

	[Fact]
	public void RatePromptOnlyOnceAndNoOpensSupportMail() {
		ToLastAnswers();
		Tap("Open the door.");
		Tap("No");
		Tap("Write to us");
		// Tapping No and then Write to us opens a support mail link with an empty body.
		Assert.Equal("mailto:support@studio.example?subject=Support&body=", Application.openedUrls[0]);
		Run(() => Shows("Back to checkpoint"));
		Tap("Back to checkpoint");
		Run(() => Shows("Stay inside."));
		Tap("Stay inside.");
		// After going back to the checkpoint and giving the same answer, the rate question does
		// not appear a second time.
		Assert.DoesNotContain("Do you like the game?", screen);
	}

	[Fact]
	public void UnansweredCallEndsByItselfAfterNumSecondsForCall() {
		ToAnswers();
		core.numSecondsForCall = 1;
		Tap("I can help you.");
		Run(() => Shows("Incoming call"));
		// With numSecondsForCall set to 1, the ringing call must give way to Call ended within 3
		// seconds, after which the story goes on.
		Run(() => Shows("Call ended") && !Shows("Incoming call"), 3);
		Run(() => Shows("Stay inside."));
	}

	[Fact]
	public void RestartRestoresARingingCallOnlyWithinNumSecondsForCall() {
		ToCall();
		// The progress saved at the ringing call is kept so the second restart starts from the
		// same point.
		string saved = File.ReadAllText(dataDir + "/progress.json");
		Restart();
		core.numSecondsForCall = 4;
		Run(() => Shows("Incoming call"));
		// With 4 seconds allowed, the restored call rings and then ends by itself, letting the
		// story reach the next question.
		Run(() => !Shows("Incoming call") && Shows("Should I open it?"), 4);
		EngineLoop.Reset();
		File.WriteAllText(dataDir + "/progress.json", saved);
		Restart();
		// With zero seconds allowed, the restored call is already past its window and never shows.
		core.numSecondsForCall = 0;
		Run(() => Shows("Stay inside."));
		Wait(0.3);
		Assert.DoesNotContain("Incoming call", screen);
	}
}
