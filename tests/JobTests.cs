using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ChartboostSDK;
using DL;
using GoogleMobileAds.Api;
using Soomla.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test a job of the game, through the game's own code as the example joins it.
/// </summary>
public class JobTests : Harness {
	[Fact]
	public void StartShowsSplashThenIntroVideoThenStory() {
		// This check comes before any frame has run, so the splash picture must already be on
		// screen once the scene is built.
		Assert.Contains("(picture 2048x1152_en)", screen);
		Run(() => Shows("Play intro video"));
		Assert.True(File.Exists(dataDir + "/sample/text.json"));
		Assert.Equal(32, core.progress["quests"]["sample"].str.Length);
		Tap("Play intro video");
		// The intro is the only movie played so far; VideoCellPlaysItsFile counts on it staying at
		// index 0.
		Assert.Equal(new[] { "intro.mp4" }, Handheld.playedMovies);
		Run(() => Shows("Hi, who is this?"));
		Assert.Contains("Unknown", screen);
	}

	[Fact]
	public void StoryShowsWriteLineOfflinePeriodAndEveryCellThenAnswers() {
		Run(() => Shows("Play intro video"));
		Tap("Play intro video");
		Run(() => core.view.writeLineText.gameObject.activeSelf);
		Assert.Equal("typing", core.view.writeLineText.text);
		Run(() => Shows("Offline"));
		Assert.Equal("offline", core.view.netStatus.text);
		// While Offline shows, the message after the offline period must not have arrived yet.
		Assert.DoesNotContain("Still there?", screen);
		Run(() => Shows("Online"));
		Assert.Equal("online", core.view.netStatus.text);
		Run(() => Shows("Leave me alone.") && Shows("(picture 2x2)"));
		Assert.Contains("Still there?", screen);
		Tap("I can help you.");
		Run(() => Shows("Play video"));
		Assert.Contains("https://example.com/hotel", screen);
		Assert.Contains("(picture play)", screen);
	}

	[Fact]
	public void AnswerShowsReplyWithDateNoticeThenNextBlock() {
		ToAnswers();
		Tap("I can help you.");
		// The reply is matched as a line of its own, with a newline on each side, so the answer
		// button's line (which starts with "[n] ") cannot satisfy it.
		Run(() => Shows("\nI can help you.\n") && Shows("https://example.com/hotel"));
		// This is today's date as day, full month name and year, in en-US month names.
		Assert.Contains(DateTime.Now.ToString("dd MMMM yyyy", new System.Globalization.CultureInfo("en-US")), screen);
		Assert.DoesNotContain("Leave me alone.", screen);
	}

	[Fact]
	public void DeadEndShowsLostThenReplayRestartsStory() {
		ToAnswers();
		Tap("Leave me alone.");
		Run(() => Shows("Back to checkpoint") && Shows("Connection lost"));
		Tap("Play again");
		// The second condition checks that the old chat was cleared, and not only that the first
		// message is visible.
		Run(() => Shows("Hi, who is this?") && !Shows("Connection lost"));
	}

	[Fact]
	public void WinShowsNoticeThenReplayAndShare() {
		ToLastAnswers();
		Tap("Stay inside.");
		// "No" declines the "Do you like the game?" question, which
		// LeavingCheckpointAsksForRatingAndYesOpensStore shows after this same choice.
		Tap("No");
		Run(() => Shows("Share") && Shows("You won!"));
		Assert.Contains("Play again", screen);
		// [^1] takes the last SystemBox under the table, which must be the win notice, drawn in
		// green.
		Assert.Equal(Color.green, core.view.m_tableView.GetComponentsInChildren<SystemBox>()[^1].label.color);
	}

	[Fact]
	public void LossGoesOfflineWithLostNoticeThenReplayAndCheckpoint() {
		ToLastAnswers();
		core.speed = 1;
		Tap("Open the door.");
		Tap("No");
		Run(() => core.view.netStatus.text == "offline");
		Run(() => Shows("Back to checkpoint") && Shows("Connection lost"));
		Assert.Contains("Play again", screen);
		string today = DateTime.Now.ToString("dd MMMM yyyy", new System.Globalization.CultureInfo("en-US"));
		// Assert.Single requires exactly one line holding today's date, so the loss must not add a
		// second date notice for the same day.
		Assert.Single(screen.Split('\n'), line => line == today);
	}

	[Fact]
	public void BackToCheckpointRebuildsChatAndItsAnswersReturn() {
		ToLastAnswers();
		Tap("Open the door.");
		Tap("No");
		TableView table = core.view.m_tableView;
		RectTransform content = table.scroll.content;
		// This waits until the content height is below the last entry of m_SummRowsHeights plus
		// 10, so that the growth after the loss has settled before the tap.
		Run(() => Shows("Back to checkpoint") && content.sizeDelta.y < table.m_SummRowsHeights[^1] + 10);
		Tap("Back to checkpoint");
		Run(() => Shows("Stay inside."));
		Assert.True(content.sizeDelta.y <= table.m_SummRowsHeights[^1] + 10, "the growth from before went on");
		Assert.DoesNotContain("Nobody there", screen);
		Assert.DoesNotContain("\nOpen the door.\n", screen);
		Assert.Contains("Should I open it?", screen);
		Assert.DoesNotContain("Back to checkpoint", screen);
		Assert.DoesNotContain("Play again", screen);
	}

	[Fact]
	public void ReplayFromSettingsAfterConfirmStartsAgain() {
		ToAnswers();
		Tap("Settings");
		Run(() => Shows("Play again"));
		Tap("Play again");
		// "No" keeps the story: the answers are still there straight after, with no frames run.
		Tap("No");
		Assert.Contains("Leave me alone.", screen);
		Tap("Play again");
		Tap("Yes");
		Run(() => Shows("Play intro video"));
		Tap("Play intro video");
		Run(() => Shows("Hi, who is this?"));
		Assert.DoesNotContain("Leave me alone.", screen);
	}

	[Fact]
	public void ResumeDrawsWhatArrivedAndSchedulesTheRest() {
		Run(() => Shows("Play intro video"));
		// The value is set on the running controller before the tap. Restart below then builds a
		// new scene on the same data folder, so what follows comes from saved progress.
		core.speed_offline = 0.25f;
		Tap("Play intro video");
		Run(() => Shows("Offline"));
		Restart();
		Run(() => Shows("Hi, who is this?"));
		// A message that had arrived before the restart must be drawn once, not twice.
		Assert.Single(screen.Split('\n'), line => line == "Hi, who is this?");
		Assert.Contains("Offline", screen);
		Assert.DoesNotContain("Still there?", screen);
		Run(() => Shows("Leave me alone."));
		Assert.Contains("Still there?", screen);
	}

	[Fact]
	public void AcceptedCallPlaysVoiceThenTonesThenEndsAndStoryGoesOn() {
		ToCall();
		Assert.Contains("Incoming call", screen);
		Assert.DoesNotContain("Should I open it?", screen);
		Tap("Accept");
		// Both checks come straight after the tap, with no frames run.
		Assert.True(core.message_audiosource.isPlaying);
		Assert.Contains("Hang up", screen);
		// Message audio stopped and gudkiSound's volume raised means the voice is over and the
		// tones are playing.
		Run(() => core.ui_audiosource.gudkiSound.volume > 0 && !core.message_audiosource.isPlaying);
		Run(() => Shows("Call ended"));
		Assert.DoesNotContain("Hang up", screen);
		Run(() => Shows("Should I open it?"));
	}

	[Fact]
	public void VoicePlaysPausesAndResumesHalfASecondAfterDrag() {
		// The first start goes through a proxy that fails the first voice.wav request, and the
		// slider is dragged while on it. The second Restart goes back to the plain server.
		Restart(failingFirst("voice.wav"));
		ToCall();
		ExtSlider slider = core.view.m_tableView.GetComponentInChildren<ExtSlider>();
		slider.value = 0.5f;
		slider.OnDrag(new PointerEventData());
		Restart();
		Run(() => Shows("(picture play)"));
		Wait(0.3);
		slider = core.view.m_tableView.GetComponentInChildren<ExtSlider>();
		slider.value = 0.5f;
		slider.OnDrag(new PointerEventData());
		// The drag moves the playback time to 0.5 at once.
		Assert.Equal(0.5f, core.message_audiosource.time);
		// Two tenths of a second after the drag the voice is still paused. Run then allows up to 1
		// s for it to resume, around the half second the test's name gives.
		Wait(0.2);
		Assert.False(core.message_audiosource.isPlaying);
		Run(() => core.message_audiosource.isPlaying, 1);
		Tap("(picture pause)");
		Assert.False(core.message_audiosource.isPlaying);
		Tap("(picture play)");
		Assert.True(core.message_audiosource.isPlaying);
	}

	[Fact]
	public void PictureOpensFullScreenAndCloses() {
		ToAnswers();
		Wait(0.5);
		Tap("(picture 2x2)");
		// The full-screen view shows the 4x4 picture, while the cell holds the 2x2 one.
		Assert.Contains("(picture 4x4)", screen);
		Tap("Close");
		Assert.False(core.view.fullscreenImage.gameObject.activeInHierarchy);
	}

	[Fact]
	public void LinkOpensItsUrl() {
		ToCall();
		Tap("https://example.com/hotel");
		Assert.Equal("https://example.com/hotel", Application.openedUrls[0]);
	}

	[Fact]
	public void VideoCellPlaysItsFile() {
		ToAnswers();
		Tap("I can help you.");
		Run(() => Shows("Play video"));
		Tap("Play video");
		// Index 1 follows the intro at index 0; the cell plays the copy downloaded into the data
		// folder.
		Assert.Equal(dataDir + "/sample/clip.mp4", Handheld.playedMovies[1]);
	}

	[Fact]
	public void SettingsShowTextsAndKeepSoundSwitch() {
		ToAnswers();
		Tap("Settings");
		Run(() => Shows("Options"));
		Assert.Contains("We are on social networks", screen);
		// The sound switch is tapped by its picture label while on, which turns sound off; both
		// volumes must then be 0.
		Tap("switch_on");
		Assert.Equal(0f, core.ambient_sound.GetComponent<AudioSource>().volume);
		Assert.Equal(0f, core.ui_audiosource.btnSound.volume);
		Tap("Close");
		// After Close, progress.json must hold the sound choice as false.
		Assert.Contains("\"sound\":false", File.ReadAllText(dataDir + "/progress.json"));
		Assert.DoesNotContain("Options", screen);
	}

	[Fact]
	public void SpeedModeOnlyWhenPaidThenSkipsOfflineWait() {
		Run(() => Shows("Play intro video"));
		core.speed_offline = 1000;
		Tap("Play intro video");
		Run(() => Shows("Offline"));
		Tap("Settings");
		Run(() => Shows("Buy speed mode"));
		Tap("Buy speed mode");
		Assert.False(core.view.settings_panel.speedModeObj.activeSelf);
		StoreInventory.MarkPaidForTest("com.teldelix.hotelsilence.fast");
		Tap("Buy speed mode");
		Assert.DoesNotContain("Buy speed mode", screen);
		Tap("switch_off");
		Assert.True(core.progress["speed_mode_flag"].b);
		// With speed mode on, the message after the offline period must arrive within 3 s.
		Run(() => Shows("Still there?"), 3);
	}

	[Fact]
	public void RemoveAdsOnlyWhenPaidAndRestoreReportsIt() {
		ToAnswers();
		Tap("Settings");
		Run(() => Shows("Remove ads"));
		Tap("Remove ads");
		// An unpaid tap leaves ad_flag true and the banner showing.
		Assert.True(core.progress["ad_flag"].b);
		Assert.Contains("[ad banner]", screen);
		StoreInventory.MarkPaidForTest("com.teldelix.hotelsilence.adfree");
		Tap("Remove ads");
		Assert.False(core.progress["ad_flag"].b);
		Assert.DoesNotContain("[ad banner]", screen);
		Assert.DoesNotContain("Remove ads", screen);
		// Index 0 is the banner loaded when the story started.
		Assert.False(BannerView.loaded[0].isShowing);
		core.progress.SetField("ad_flag", true);
		core.view.settings_panel.reload();
		Tap("Restore purchases");
		Assert.False(core.progress["ad_flag"].b);
		Assert.DoesNotContain("Restore purchases", screen);
	}

	[Fact]
	public void ShareSupportSocialAndPolicyOpenTheirUrls() {
		ToAnswers();
		Tap("Settings");
		Run(() => Shows("Options"));
		foreach (string button in new[] { "Share", "Support", "Twitter", "Facebook", "VK", "YouTube", "Privacy policy" }) {
			Tap(button);
		}
		// Equal on the whole list requires one url per tap, in tap order, and no other urls
		// opened.
		Assert.Equal(new[] {
			"mailto:?subject=A%20story%20you%20should%20play&body=I%20am%20playing%20Chat%20Story.%20Try%20it%20too%21",
			"mailto:support@studio.example?subject=Support&body=", "https://twitter.com/Teldelix", "http://www.facebook.com/studiouser",
			"https://vk.com/public100000000", "https://www.youtube.com/user/teldelix", "http://support.studio.example/privacy_policy/"
		}, Application.openedUrls);
	}

	[Fact]
	public void LeavingCheckpointAsksForRatingAndYesOpensStore() {
		ToLastAnswers();
		Tap("Stay inside.");
		Assert.Contains("Do you like the game?", screen);
		Tap("Yes");
		// "Yes" leads to a second prompt that holds "Rate".
		Tap("Rate");
		Assert.Equal("https://play.google.com/store/apps/details?id=com.teldelix.hotelsilence", Application.openedUrls[0]);
		Assert.DoesNotContain("Please rate it", screen);
	}

	[Fact]
	public void BannerWithStoryInterstitialEveryThreeMinutesNoBannerOverIntro() {
		Run(() => Shows("Play intro video"));
		// No banner is loaded while the intro screen is up.
		Assert.Empty(BannerView.loaded);
		Tap("Play intro video");
		Assert.True(BannerView.loaded[0].isShowing);
		// One frame of 180 s stands for three minutes of play, which must give exactly one
		// interstitial.
		EngineLoop.Frame(180);
		Assert.Equal(1, Chartboost.interstitialsShown);
		Tap("Settings");
		Run(() => Shows("Play again"));
		Tap("Play again");
		Tap("Yes");
		Run(() => Shows("Play intro video"));
		// After the replay the same banner is hidden over the intro.
		Assert.False(BannerView.loaded[0].isShowing);
	}

	[Fact]
	public void PauseSendsComingMessagesToDeviceAndResumeCancelsThem() {
		Run(() => Shows("Play intro video"));
		Tap("Play intro video");
		EngineLoop.Pause(true);
		Assert.Contains(LocalNotification.pending, n => n.text == "Hi, who is this?" && n.title == "Chat Story");
		Assert.Contains(LocalNotification.pending, n => n.text == "New messages are waiting for your answer");
		EngineLoop.Pause(false);
		Assert.Empty(LocalNotification.pending);
	}

	[Fact]
	public void AmbientVolumeKeptAcrossStarts() {
		ToAnswers();
		Tap("Settings");
		Run(() => Shows("Options"));
		Tap("switch_on");
		Restart();
		// Frames must run after the restart so the saved volume reaches the ambient source.
		Wait(0.1);
		Assert.Equal(0f, core.ambient_sound.GetComponent<AudioSource>().volume);
	}

	[Fact]
	public void ConnectionFailureAlertTriesAgain() {
		// This url points at port 1 on loopback, where the connection is expected to fail, so the
		// alert shows.
		Restart("http://127.0.0.1:1/TextQuest/");
		Run(() => Shows("No connection to the server"));
		NetworkConnection.Instance.server_url = serverUrl;
		Tap("Yes");
		Run(() => Shows("Play intro video"));

		// In this second case the server answers, but the first text.json download gets 404; the
		// retry must then succeed.
		Restart(failingFirst("text.json"));
		Run(() => Shows("No connection to the server"));
		Tap("Yes");
		Run(() => Shows("Play intro video"));
	}

	/// <summary>
	/// Passes requests on to the quest server stand-in from a port of its own, with the urls in its
	/// texts moved to that port, and answers the first request for file with 404.
	/// </summary>
	static string failingFirst(string file) {
		// Port 0 makes the system pick a free port; the probe is stopped at once so the
		// HttpListener below can use that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string host = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string serverHost = new Uri(serverUrl).GetLeftPart(UriPartial.Authority);
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(host + "/");
		listener.Start();
		bool failed = false;
		new Thread(() => {
			HttpClient client = new HttpClient();
			while (true) {
				HttpListenerContext context = listener.GetContext();
				string url = serverHost + context.Request.Url.PathAndQuery;
				byte[] body = new byte[0];
				// The match is on the end of the full url. Only the first match gets 404, with an
				// empty body; every later request passes through.
				if (url.EndsWith(file) && !failed) {
					failed = true;
					context.Response.StatusCode = 404;
				} else {
					HttpResponseMessage answer = context.Request.HttpMethod == "POST"
						? client.PostAsync(url, new StreamContent(context.Request.InputStream)).Result : client.GetAsync(url).Result;
					body = answer.Content.ReadAsByteArrayAsync().Result;
					// JSON answers carry the server's urls (the quest list's url fields, and
					// {base} replaced in text.json). Rewriting them to the proxy's host keeps
					// later downloads on the proxy, where the chosen file can fail.
					if (answer.Content.Headers.ContentType.MediaType == "application/json") {
						body = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(body).Replace(serverHost, host));
					}
				}
				// Only the body is passed back; the status stays 200 unless it was set to 404
				// above.
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();
		return host + "/TextQuest/";
	}

	[Fact]
	public void ActionsRunInOrderAndStop() {
		GameObject actor = new GameObject("Actor");
		actor.AddComponent<Renderer>();
		Image image = actor.AddComponent<Image>();
		int calls = 0;
		// Each timed step lasts 0.05 s, and the sequence ends in a Repeat of a callback. Run stops
		// as soon as calls reaches 1, so every earlier step must have finished by then.
		actionManager.runAction(actor, Sequence.create(new List<IAction> {
			DelayTime.create(0.05f), MoveTo.create(new Vector3(5, 0, 0), 0.05f), ScaleTo.create(new Vector3(2, 2, 2), 0.05f),
			FadeIn.create(1, 0, 0.05f), FadeInUIImage.create(1, 0.5f, 0.05f), Repeat.create(CallFunction.create(obj => calls++))
		}));
		Run(() => calls == 1);
		Assert.True(actor.transform.position == new Vector3(5, 0, 0) && actor.transform.localScale == new Vector3(2, 2, 2));
		Assert.Equal(0f, actor.GetComponent<Renderer>().material.color.a);
		Assert.Equal(0.5f, image.color.a);

		GameObject other = new GameObject("Other");
		// Both delayed actions on actor are stopped by stopAllActions before their 0.05 s delay
		// ends. Stopping tag 7 leaves only the +1000 one on other, so calls goes from 1 to 1001.
		actionManager.runAction(actor, later(() => calls += 10));
		actionManager.runAction(actor, later(() => calls += 10));
		actionManager.stopAllActions(actor);
		IAction tagged = later(() => calls += 100);
		tagged.tag = 7;
		actionManager.runAction(other, tagged);
		actionManager.runAction(other, later(() => calls += 1000));
		actionManager.stopAction(7, other);
		Wait(0.2);
		Assert.Equal(1001, calls);
		// stopAllActionsForAllObjects must stop this +1 action too, so calls stays at 1001.
		actionManager.runAction(other, later(() => calls += 1));
		actionManager.stopAllActionsForAllObjects();
		Wait(0.2);
		Assert.Equal(1001, calls);
	}

	/// <summary>
	/// The 0.05 s delay leaves time to stop the action before it runs; each Wait(0.2) lasts well
	/// past it.
	/// </summary>
	static IAction later(Action action) {
		return Sequence.create(new List<IAction> { DelayTime.create(0.05f), CallFunction.create(obj => action()) });
	}

	[Fact]
	public void TableRecyclesRowsOutOfViewAndFollowsCellHeights() {
		ToAnswers();
		TableView table = core.view.m_tableView;
		// This copies the cells visible now, to check later that row 0 returns in one of these
		// same objects.
		List<TableViewCell> first = new List<TableViewCell>(table.m_VisibleRows);
		Tap("I can help you.");
		Run(() => Shows("Decline"));
		Tap("Decline");
		RectTransform content = table.scroll.content;
		// This waits until the content height equals the last running sum plus 10, that is, until
		// the layout has caught up.
		Run(() => Shows("Open the door.") && content.sizeDelta.y == table.m_SummRowsHeights[^1] + 10);
		// Row 0 must be 100 high (80 + 10 + 10) and row 1 must be 50 (40 + 10).
		Assert.Equal(80 + 10 + 10, table.m_RowsHeights[0]);
		Assert.Equal(40 + 10, table.m_RowsHeights[1]);
		// Row 0 has scrolled out, so no visible cell holds it and its text is off screen.
		Assert.DoesNotContain(table.m_VisibleRows, c => c.row == 0);
		Assert.DoesNotContain("Hi, who is this?", screen);
		table.scroll.normalizedPosition = new Vector2(0, 1);
		Wait(0.05);
		// Row 0 must come back in a cell taken from first, showing that the cell was reused and
		// not made again.
		Assert.Contains(table.m_VisibleRows, c => c.row == 0 && first.Contains(c) && ((TextBox)c).text.text == "Hi, who is this?");
		Assert.DoesNotContain("Should I open it?", screen);
	}
}
