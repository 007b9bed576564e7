using System;
using System.Collections.Generic;
using System.IO;
using ChartboostSDK;
using GoogleMobileAds.Api;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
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

	[Fact]
	public void Job14_VideoCellPlaysItsFile() {
		ToAnswers();
		Tap("I can help you.");
		Run(() => Shows("Play video"));
		Tap("Play video");
		Assert.Equal(dataDir + "/sample/clip.mp4", Handheld.playedMovies[1]);
	}

	[Fact]
	public void Job16_SpeedModeOnlyWhenPaidThenSkipsOfflineWait() {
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
		Run(() => Shows("Still there?"), 3);
	}

	[Fact]
	public void Job17_RemoveAdsOnlyWhenPaidAndRestoreReportsIt() {
		ToAnswers();
		Tap("Settings");
		Run(() => Shows("Remove ads"));
		Tap("Remove ads");
		Assert.True(core.progress["ad_flag"].b);
		Assert.Contains("[ad banner]", screen);
		StoreInventory.MarkPaidForTest("com.teldelix.hotelsilence.adfree");
		Tap("Remove ads");
		Assert.False(core.progress["ad_flag"].b);
		Assert.DoesNotContain("[ad banner]", screen);
		Assert.DoesNotContain("Remove ads", screen);
		core.progress.SetField("ad_flag", true);
		core.view.settings_panel.reload();
		Tap("Restore purchases");
		Assert.False(core.progress["ad_flag"].b);
		Assert.DoesNotContain("Restore purchases", screen);
	}

	[Fact]
	public void Job20_BannerWithStoryInterstitialEveryThreeMinutesNoBannerOverIntro() {
		Run(() => Shows("Play intro video"));
		Assert.Empty(BannerView.loaded);
		Tap("Play intro video");
		Assert.True(BannerView.loaded[0].isShowing);
		EngineLoop.Frame(180);
		Assert.Equal(1, Chartboost.interstitialsShown);
		Tap("Settings");
		Run(() => Shows("Play again"));
		Tap("Play again");
		Tap("Yes");
		Run(() => Shows("Play intro video"));
		Assert.False(BannerView.loaded[0].isShowing);
	}

	[Fact]
	public void Job24_ActionsRunInOrderAndStop() {
		GameObject actor = new GameObject("Actor");
		actor.AddComponent<Renderer>();
		Image image = actor.AddComponent<Image>();
		int calls = 0;
		actionManager.runAction(actor, Sequence.create(new List<IAction> {
			DelayTime.create(0.05f), MoveTo.create(new Vector3(5, 0, 0), 0.05f), ScaleTo.create(new Vector3(2, 2, 2), 0.05f),
			FadeIn.create(1, 0, 0.05f), FadeInUIImage.create(1, 0.5f, 0.05f), Repeat.create(CallFunction.create(obj => calls++))
		}));
		Run(() => calls == 1);
		Assert.True(actor.transform.position == new Vector3(5, 0, 0) && actor.transform.localScale == new Vector3(2, 2, 2));
		Assert.Equal(0f, actor.GetComponent<Renderer>().material.color.a);
		Assert.Equal(0.5f, image.color.a);

		GameObject other = new GameObject("Other");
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
		actionManager.runAction(other, later(() => calls += 1));
		actionManager.stopAllActionsForAllObjects();
		Wait(0.2);
		Assert.Equal(1001, calls);
	}

	static IAction later(Action action) {
		return Sequence.create(new List<IAction> { DelayTime.create(0.05f), CallFunction.create(obj => action()) });
	}
}
