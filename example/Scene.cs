// The host's part (the engine would load this scene): builds what the scene holds, with every
// field and button wired as the scene wires them. It holds no game logic.
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the object tree in code and hands each component the children and callbacks it uses; the
/// small helpers at the end each make one named node.
/// </summary>
public static class Scene {
	/// <summary>
	/// Builds the scene inactive, points the game at its data folder and server, then activates it.
	/// </summary>
	public static GameObject Build(string serverUrl, string dataDir) {
		// The root stays inactive while its tree is built, so no Awake runs on the components
		// added below until the root is activated at the end; CoreGameController.Awake reads
		// progress.json from Application.persistentDataPath, which is set just before that
		// activation.
		GameObject root = new GameObject("Scene");
		root.SetActive(false);
		// Prefabs is created inactive, so every template and switch image parented under it has
		// activeInHierarchy false; ScreenText.visit returns at such objects, so they never appear
		// on the printed screen.
		Transform prefabs = node("Prefabs", root.transform, false).transform;

		GameObject core = node("Core", root.transform);
		// CoreGameController.Start calls ad.initializeAD and startConnection, so the ad manager
		// and the other controller fields below must be filled in before the root is activated.
		CoreGameController controller = core.AddComponent<CoreGameController>();
		UIAudio uiAudio = node("UIAudio", core.transform).AddComponent<UIAudio>();
		// Each of UIAudio's five sources gets a node of its own under UIAudio.
		uiAudio.btnSound = node("Button", uiAudio.transform).AddComponent<AudioSource>();
		uiAudio.msgSound = node("Message", uiAudio.transform).AddComponent<AudioSource>();
		uiAudio.triggersSound = node("Triggers", uiAudio.transform).AddComponent<AudioSource>();
		uiAudio.callSound = node("Call", uiAudio.transform).AddComponent<AudioSource>();
		uiAudio.gudkiSound = node("Tones", uiAudio.transform).AddComponent<AudioSource>();
		controller.ui_audiosource = uiAudio;
		controller.ambient_sound = node("AmbientSound", core.transform).AddComponent<AmbientSound>();
		controller.ad = node("Ads", core.transform).AddComponent<AdManager>();
		controller.message_audiosource = node("MessageAudio", core.transform).AddComponent<AudioSource>();

		GameObject canvas = node("Canvas", root.transform);
		GameView view = canvas.AddComponent<GameView>();
		view.rectTransform = (RectTransform)canvas.transform;
		// The canvas is 720 × 1280 units; the chat table below takes 1000 of that height.
		view.rectTransform.sizeDelta = new Vector2(720, 1280);

		GameObject table = node("Table", canvas.transform);
		((RectTransform)table.transform).sizeDelta = new Vector2(720, 1000);
		ScrollRect scroll = table.AddComponent<ScrollRect>();
		GameObject content = node("Content", table.transform);
		((RectTransform)content.transform).sizeDelta = new Vector2(720, 0);
		VerticalLayoutGroup layout = content.AddComponent<VerticalLayoutGroup>();
		layout.padding.top = layout.padding.bottom = 10;
		layout.spacing = 10;
		scroll.content = (RectTransform)content.transform;
		view.m_tableView = table.AddComponent<DL.TableView>();

		// The answer panel starts hidden, but its Text child is created active, so that text shows
		// as soon as the panel is activated.
		view.triggersPanel = node("Triggers", canvas.transform, false);
		view.answersText = text("Answers", view.triggersPanel.transform, "");
		view.answersText.tag = "persistentObject";

		view.topPanel = node("TopPanel", canvas.transform);
		view.avatar = image("Avatar", view.topPanel.transform, sprite("avatar"));
		view.nickName = text("NickName", view.topPanel.transform, "");
		view.netStatus = text("NetStatus", view.topPanel.transform, "");
		view.writeLineText = text("WriteLine", view.topPanel.transform, "");
		// Points is a child of WriteLine, so it is listed only while the write line's node is
		// active, and right after the write line's own text.
		view.pointsText = text("Points", view.writeLineText.transform, "");
		button("Settings", view.topPanel.transform, "Settings", view.openSettingsPanel);

		GameObject banner = node("Banner", canvas.transform, false);
		// The banner starts hidden; its label line appears on the screen only once a banner from
		// view.banners is activated.
		text("Label", banner.transform, "[ad banner]");
		view.banners = new GameObject[] { banner };

		GameObject fullscreen = node("Fullscreen", canvas.transform);
		// A null sprite makes ScreenText.picture return an empty string, so the empty image adds
		// no line; only the Close button shows while Fullscreen is active.
		view.fullscreenImage = image("Image", fullscreen.transform, null);
		button("Close", fullscreen.transform, "Close", view.hideFullscreenImage);

		// Each builder below creates its panel inactive, so none of the three panels is on the
		// printed screen at start.
		view.call_panel = buildCallPanel(canvas.transform);
		view.settings_panel = buildSettingsPanel(canvas.transform, prefabs);
		view.alert_panel = buildAlertPanel(canvas.transform);

		// image has no active flag, so the black screen is created active and then hidden straight
		// away.
		view.blackScreen = image("BlackScreen", canvas.transform, sprite("black")).gameObject;
		view.blackScreen.SetActive(false);
		view.videoScreen = node("VideoScreen", canvas.transform);
		button("Play", view.videoScreen.transform, "Play intro video", view.startVideo);
		// The splash has no sprite, so it prints nothing while it is active.
		view.splashScreen = image("Splash", canvas.transform, null);

		view.playImage = image("Play", prefabs, sprite("play"));
		view.pauseImage = image("Pause", prefabs, sprite("pause"));
		// The left and right text boxes get the same layout; only the view field each one goes to
		// differs.
		view.textBoxPrefab = textBox("TextBoxLeft", prefabs);
		view.playerTextBoxPrefab = textBox("TextBoxRight", prefabs);
		// Cell heights are 40 for a system notice, 80 for text and links, 100 for audio and 300
		// for image and video; every cell is 500 wide.
		view.systemBoxPrefab = cell<SystemBox>("SystemBox", prefabs, 40);
		view.audioBoxPrefab = audioBox(prefabs);
		view.imageBoxPrefab = imageBox(prefabs);
		view.urlBoxPrefab = urlBox(prefabs);
		view.videoBoxPrefab = videoBox(prefabs);
		// An empty-string label, unlike null, still adds a Label child; with a null onClick no
		// listener is added here, and LButton is added beside the Button.
		GameObject answer = button("AnswerButton", prefabs, "", null).gameObject;
		answer.AddComponent<LButton>();
		view.triggerButtonPrefab = answer;

		// CreateDirectory does nothing when the folder already exists and creates any missing
		// parents; the folder must exist before saveProgress can write progress.json into it.
		Directory.CreateDirectory(dataDir);
		Application.persistentDataPath = dataDir;
		// The server URL is set before activation because CoreGameController.Start goes straight
		// to startConnection, which asks the connection for the server time.
		NetworkConnection.Instance.server_url = serverUrl;
		root.SetActive(true);
		return root;
	}

	static CallPanel buildCallPanel(Transform parent) {
		// The three call buttons are stored as their GameObjects; Decline and HangUp run the same
		// declineCallback.
		CallPanel panel = node("CallPanel", parent, false).AddComponent<CallPanel>();
		panel.image = image("Caller", panel.transform, null);
		panel.numberText = text("Number", panel.transform, "");
		panel.incomingCallText = text("Incoming", panel.transform, "");
		panel.acceptBtn = button("Accept", panel.transform, "Accept", panel.acceptCallback).gameObject;
		panel.declineBtn = button("Decline", panel.transform, "Decline", panel.declineCallback).gameObject;
		panel.declineOnlyBtn = button("HangUp", panel.transform, "Hang up", panel.declineCallback).gameObject;
		return panel;
	}

	static SettingsPanel buildSettingsPanel(Transform parent, Transform prefabs) {
		SettingsPanel panel = node("SettingsPanel", parent, false).AddComponent<SettingsPanel>();
		Transform t = panel.transform;
		panel.block = node("Block", t);
		panel.optionsText = text("Options", t, "");
		button("Close", t, "Close", panel.closeBtn);
		// The two switch sprites are parked under the inactive Prefabs, so they never print as
		// part of the settings panel.
		panel.switch_on_img = image("SwitchOn", prefabs, sprite("switch_on"));
		panel.switch_off_img = image("SwitchOff", prefabs, sprite("switch_off"));

		panel.soundText = text("Sound", t, "");
		panel.offText = text("Off", t, "");
		// A null label adds no Label child; the panel keeps the button's Image rather than the
		// Button.
		panel.sound_btn_img = button("SoundSwitch", t, null, panel.soundBtn).image;
		panel.onText = text("On", t, "");

		// The buy button and the SpeedMode group are siblings; the mode's Off text, switch and On
		// text sit inside SpeedMode, so hiding that node hides all of them.
		panel.speedModePayObj = button("BuySpeedMode", t, null, panel.paySpeedMode).gameObject;
		panel.speedModePayText = text("Label", panel.speedModePayObj.transform, "");
		panel.speedModeObj = node("SpeedMode", t);
		panel.speedModeText = text("Label", panel.speedModeObj.transform, "");
		panel.offSpeedModeText = text("Off", panel.speedModeObj.transform, "");
		panel.speed_mode_btn_img = button("SpeedSwitch", panel.speedModeObj.transform, null, panel.speedModeBtn).image;
		panel.onSpeedModeText = text("On", panel.speedModeObj.transform, "");

		// labelled gives each of these buttons exactly one empty Label, because the button was
		// made with a null label; passing "" as well would add a second Label text.
		panel.replayText = labelled(button("Replay", t, null, panel.replayBtn));
		panel.shareText = labelled(button("Share", t, null, panel.shareBtn));
		panel.supportText = labelled(button("Support", t, null, panel.supportBtn));
		panel.removeAdObj = button("RemoveAds", t, null, panel.removeAdBtn).gameObject;
		// For RemoveAds and Restore the GameObject is kept, and the label is fetched back through
		// its Button.
		panel.removeAdText = labelled(panel.removeAdObj.GetComponent<Button>());
		panel.recoveryObj = button("Restore", t, null, panel.reconeryBtn).gameObject;
		panel.recoveryText = labelled(panel.recoveryObj.GetComponent<Button>());

		panel.weInSocText = text("Social", t, "");
		// These four buttons carry fixed labels, and their Button objects are not kept.
		button("Twitter", t, "Twitter", panel.twitterBtn);
		button("Facebook", t, "Facebook", panel.fbBtn);
		button("VK", t, "VK", panel.vkBtn);
		button("YouTube", t, "YouTube", panel.odnBtn);
		panel.thankText = text("Thank", t, "");
		panel.new_button_Text = labelled(button("Policy", t, null, panel.EULA));
		return panel;
	}

	static AlertPanel buildAlertPanel(Transform parent) {
		AlertPanel panel = node("AlertPanel", parent, false).AddComponent<AlertPanel>();
		panel.alertText = text("Text", panel.transform, "");
		// The alert buttons get no listener here, since button adds one only for a non-null
		// onClick.
		panel.yesBtn = button("Yes", panel.transform, null, null);
		panel.yesText = labelled(panel.yesBtn);
		panel.noBtn = button("No", panel.transform, null, null);
		panel.noText = labelled(panel.noBtn);
		panel.onlyYesBtn = button("OnlyYes", panel.transform, null, null);
		panel.onlyYesText = labelled(panel.onlyYesBtn);
		return panel;
	}

	static T cell<T>(string name, Transform prefabs, float height) where T : Component {
		// Every cell template is an active node under the inactive Prefabs, 500 units wide, with
		// the height the caller gives.
		GameObject go = node(name, prefabs);
		((RectTransform)go.transform).sizeDelta = new Vector2(500, height);
		return go.AddComponent<T>();
	}

	static TextBox textBox(string name, Transform prefabs) {
		TextBox box = cell<TextBox>(name, prefabs, 80);
		box.text = text("Text", box.transform, "");
		box.timeText = text("Time", box.transform, "");
		return box;
	}

	static AudioBox audioBox(Transform prefabs) {
		AudioBox box = cell<AudioBox>("AudioBox", prefabs, 100);
		box.button = button("Play", box.transform, null, box.playCallback);
		// The audio slider is an ExtSlider on its own node; ScreenText lists active sliders apart
		// from buttons, so drag commands number them separately.
		box.slider = node("Slider", box.transform).AddComponent<ExtSlider>();
		box.timeAudioText = text("AudioTime", box.transform, "");
		box.timeText = text("Time", box.transform, "");
		return box;
	}

	static ImageBox imageBox(Transform prefabs) {
		ImageBox box = cell<ImageBox>("ImageBox", prefabs, 300);
		box.imageButton = button("Picture", box.transform, null, box.showCallback).image;
		box.timeText = text("Time", box.transform, "");
		return box;
	}

	static UrlBox urlBox(Transform prefabs) {
		UrlBox box = cell<UrlBox>("UrlBox", prefabs, 80);
		box.text = labelled(button("Link", box.transform, null, box.openURL));
		box.timeText = text("Time", box.transform, "");
		return box;
	}

	static VideoBox videoBox(Transform prefabs) {
		VideoBox box = cell<VideoBox>("VideoBox", prefabs, 300);
		box.playButton = button("Play", box.transform, "Play video", box.playCallback);
		return box;
	}

	static GameObject node(string name, Transform parent, bool active = true) {
		GameObject go = new GameObject(name);
		// The parent is set before the active flag, so a node made active under an inactive parent
		// still has activeInHierarchy false.
		go.transform.SetParent(parent);
		go.SetActive(active);
		return go;
	}

	static Text text(string name, Transform parent, string value) {
		Text t = node(name, parent).AddComponent<Text>();
		t.text = value;
		return t;
	}

	static Image image(string name, Transform parent, Sprite picture) {
		Image i = node(name, parent).AddComponent<Image>();
		i.sprite = picture;
		return i;
	}

	static Button button(string name, Transform parent, string label, UnityAction onClick) {
		GameObject go = node(name, parent);
		// Every button gets an Image on its own node, added before the Button itself.
		go.AddComponent<Image>();
		Button b = go.AddComponent<Button>();
		// A null label adds no Label child at all; any other string, empty included, adds one, and
		// ScreenText joins every Text under a button into that button's label.
		if (label != null) {
			text("Label", go.transform, label);
		}
		// With a null callback the button has no listener, so tapping it does nothing until a
		// listener is added elsewhere.
		if (onClick != null) {
			b.onClick.AddListener(onClick);
		}
		return b;
	}

	static Text labelled(Button b) {
		// Adds an empty Label text under the button and returns it for the caller to store in a
		// panel field.
		return text("Label", b.transform, "");
	}

	/// <summary>
	/// Blank placeholder art with a name the screen shows.
	/// </summary>
	static Sprite sprite(string name) {
		// The sprite uses a 1×1 texture, a centred pivot and 100 pixels per unit; its name is what
		// ScreenText prints, as "(picture play)", rather than the size "1x1".
		Sprite s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100);
		s.name = name;
		return s;
	}
}
