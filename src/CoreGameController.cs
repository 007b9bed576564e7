using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Soomla.Store;

/// <summary>
/// Starts the game and joins its parts: texts, saved progress, the server connection, the current
/// quest, and a queue of commands run when the server clock reaches their time.
/// </summary>
public class CoreGameController : Singleton<CoreGameController> {
	public const bool IS_TEST_VERSION = false;

	public GameView view;
	public UIAudio ui_audiosource;
	public AmbientSound ambient_sound;
	public AdManager ad;
	public AudioSource message_audiosource;

	public Json texts;
	public Json progress;
	public Quest current_quest;

	public float speed = 1f;
	public float speed_offline = 1f;
	public int numSecondsForCall = 30;
	public bool isLockCall;

	/// <summary>
	/// Server time at the last sync and the local time it was taken at.
	/// </summary>
	DateTime serverTime = DateTime.Now;
	DateTime syncTime = DateTime.Now;

	class Command {
		public DateTime time;
		public Action action;
	}

	List<Command> commands = new List<Command>();
	bool isPausedCommands;

	void Awake() {
		string path = Application.persistentDataPath + "/progress.json";
		if (File.Exists(path)) {
			progress = new Json(File.ReadAllText(path));
		} else {
			progress = new Json();
			progress.AddField("sound", true);
			progress.AddField("ad_flag", true);
			progress.AddField("speed_mode_payed", false);
			progress.AddField("speed_mode_flag", false);
		}
		StoreEvents.OnItemPurchased += onItemPurchased;
	}

	void Start() {
		ad.initializeAD();
		startConnection();
	}

	/// <summary>
	/// Runs, in time order, every queued command whose time has come, unless the queue is paused.
	/// A command may change the queue.
	/// </summary>
	void Update() {
		while (!isPausedCommands && commands.Count > 0 && commands[0].time <= currentServerTime) {
			Command command = commands[0];
			commands.RemoveAt(0);
			command.action();
		}
	}

	public void initText() {
		texts = new Json(Resources.Load<TextAsset>("texts").text);
	}

	public void saveProgress() {
		File.WriteAllText(Application.persistentDataPath + "/progress.json", progress.ToString());
	}

	public string questPath(string questId) {
		return Application.persistentDataPath + "/" + questId + "/";
	}

	public void saveQuestData(string questId, string hash) {
		if (!progress.HasField("quests")) {
			progress.AddField("quests", new Json());
		}
		progress["quests"].RemoveField(questId);
		progress["quests"].AddField(questId, hash);
		saveProgress();
	}

	/// <summary>
	/// Server time, then the quest list and downloads; then the first quest loads.
	/// </summary>
	public void startConnection() {
		NetworkConnection.Instance.getServerTime((DateTime time) => {
			serverTime = time;
			syncTime = DateTime.Now;
			NetworkConnection.Instance.connect(() => {
				string questId = progress["quests"].keys[0];
				current_quest = new Quest(new Json(File.ReadAllText(questPath(questId) + "text.json")));
				current_quest.load();
			});
		});
	}

	public DateTime currentServerTime {
		get { return serverTime + (DateTime.Now - syncTime); }
	}

	public void addCommand(DateTime time, Action action) {
		Command command = new Command();
		command.time = time;
		command.action = action;
		commands.Insert(commands.FindLastIndex(c => c.time <= time) + 1, command);
	}

	public void removeAllCommands() {
		commands.Clear();
	}

	public void pauseCommands() {
		isPausedCommands = true;
	}

	public void resumeCommands() {
		isPausedCommands = false;
	}

	public void clearBackgrounMsgs() {
		progress.SetField("background_messages", new Json());
		saveProgress();
	}

	public void createSystemPush(DateTime time) {
		NotificationManager.Instance.sendNotification(time, texts["system_push"].str);
	}

	/// <summary>
	/// Adds a date notice when the device day differs from the last one saved.
	/// </summary>
	public void newDayProcess(DateTime time, TimeSpan span) {
		DateTime day = time.Add(span);
		string dayText = day.ToString("yyyy-MM-dd");
		if (progress["last_day"] == null || progress["last_day"].str != dayText) {
			view.createCell(SystemBox.buildNewDayData(day, -1), true, true);
			progress.RemoveField("last_day");
			progress.AddField("last_day", dayText);
			saveProgress();
		}
	}

	/// <summary>
	/// The movie plays to its end before PlayFullScreenMovie returns.
	/// </summary>
	public void playVideo(Action done) {
		Handheld.PlayFullScreenMovie("intro.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
		Screen.orientation = ScreenOrientation.Portrait;
		done();
	}

	public void share() {
		view.settings_panel.shareBtn();
	}

	public void restartFromCheckpoint() {
		removeAllCommands();
		view.removeAllTriggerButtons();
		current_quest.continueFromLastCheckpoint();
	}

	public static void sendEmail(string to, string subject, string body) {
		Application.OpenURL("mailto:" + to + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
	}

	/// <summary>
	/// A purchase or restore reported by the store; the ids are the ones SettingsPanel buys.
	/// </summary>
	void onItemPurchased(string itemId) {
		if (itemId == "com.teldelix.hotelsilence.adfree") {
			progress.SetField("ad_flag", false);
			ad.hideAD();
			ad.hideBanner();
		} else if (itemId == "com.teldelix.hotelsilence.fast") {
			progress.SetField("speed_mode_payed", true);
		}
		saveProgress();
		view.settings_panel.reload();
	}
}
