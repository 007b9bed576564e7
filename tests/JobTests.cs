using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job of the game, through the game's own code as the example joins it.
/// </summary>
public class JobTests : Harness {
	[Fact]
	public void Job01_StartShowsSplashThenIntroVideoThenStory() {
		Assert.Contains("(picture 2048x1152_en)", screen);
		Run(() => Shows("Play intro video"));
		Assert.True(File.Exists(dataDir + "/sample/text.json"));
		Assert.Equal(32, core.progress["quests"]["sample"].str.Length);
		Tap("Play intro video");
		Assert.Equal(new[] { "intro.mp4" }, Handheld.playedMovies);
		Run(() => Shows("Hi, who is this?"));
		Assert.Contains("Unknown", screen);
	}

	[Fact]
	public void Job02_StoryShowsWriteLineOfflinePeriodAndEveryCellThenAnswers() {
		Run(() => Shows("Play intro video"));
		Tap("Play intro video");
		Run(() => core.view.writeLineText.gameObject.activeSelf);
		Assert.Equal("typing", core.view.writeLineText.text);
		Run(() => Shows("Offline"));
		Assert.Equal("offline", core.view.netStatus.text);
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
}
