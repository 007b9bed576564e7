using UnityEngine;
using System;

public enum messageStatus { OK, NEED_DOWNLOAD }

/// <summary>
/// One message of a story block. gatherActions queues it on the command queue and keeps each
/// queued part in progress["background_messages"] until it runs, so that a restart draws what
/// arrived meanwhile and queues the rest.
/// </summary>
public class BlockMessage {
	public float offlineTime;

	string type;
	string text;
	string file;
	string preview;
	string image;
	Json files;
	string questId;
	int blockId;
	int index;

	public BlockMessage(Json data, string questId, int blockId, int index) {
		type = data["type"].str;
		text = field(data, "text");
		file = field(data, "file");
		preview = field(data, "preview");
		image = field(data, "image");
		files = data["files"];
		offlineTime = data.HasField("offline") ? data["offline"].n : 0f;
		this.questId = questId;
		this.blockId = blockId;
		this.index = index;
	}

	static string field(Json data, string name) {
		return data.HasField(name) ? data[name].str : string.Empty;
	}

	/// <summary>
	/// Nothing to rewind: a message keeps no state between shows.
	/// </summary>
	public void restart() {
	}

	public string getFileUrl(string name) {
		return files != null && files.HasField(name) ? files[name].str : string.Empty;
	}

	/// <summary>
	/// Queues this message from time: an offline period first when it has one (not in speed
	/// mode); then a call, which returns NEED_DOWNLOAD so the block waits for it to end, or the
	/// write line and, 1.5 × speed seconds later, the cell. endTime is when the message arrives.
	/// </summary>
	public messageStatus gatherActions(DateTime time, out DateTime endTime, TimeSpan span) {
		CoreGameController core = CoreGameController.Instance;
		if (offlineTime > 0 && !core.progress["speed_mode_flag"].b) {
			Json offline = SystemBox.buildOfflineData(time, index);
			schedule(time, offline, () => core.view.createCell(offline, true, true));
			time = time.AddSeconds(offlineTime * core.speed_offline);
			Json online = SystemBox.buildOnlineData(time, index);
			schedule(time, online, () => core.view.createCell(online, true, true));
		}
		if (type == "call") {
			// The call's entry stays while it rings, so that a restart restores a ringing call; the
			// block's next show, when the call ends, clears it.
			addBackground(CallPanel.backgroundInfo(time, path(file), path(image), index));
			core.addCommand(time, () => {
				NetworkConnection.Instance.LoadAudioClip(path(file), (AudioClip clip) => {
					NetworkConnection.Instance.LoadTexture(path(image), (Texture2D texture) => {
						core.view.call_panel.initAudioCall(clip, texture, index);
					});
				});
			});
			core.addCommand(time.AddSeconds(core.numSecondsForCall), core.view.call_panel.hideIfNotAcceptLongTime);
			endTime = time;
			return messageStatus.NEED_DOWNLOAD;
		}
		Json writeLine = new Json();
		writeLine.AddField("type", "showWriteLine");
		writeLine.AddField("time", time.ToFileTime().ToString());
		schedule(time, writeLine, core.view.showWriteLine);
		time = time.AddSeconds(1.5f * core.speed);
		Json cell = buildCell(time, span);
		schedule(time, cell, () => {
			core.view.hideWriteLine();
			core.view.createCell(cell, true, true);
			core.current_quest.findBlock(blockId).setCurrentMessage(index);
		});
		endTime = time;
		return messageStatus.OK;
	}

	Json buildCell(DateTime time, TimeSpan span) {
		if (type == "url") {
			return UrlBox.buildData(time, span, text, index, true);
		} else if (type == "image") {
			return ImageBox.buildData(time, span, path(file), path(preview), index);
		} else if (type == "audio") {
			return AudioBox.buildData(time, span, path(file), index);
		} else if (type == "video") {
			// The video cell saves no time of its own; a restart needs one to place it.
			Json video = VideoBox.buildData(path(file));
			video.AddField("time", time.ToFileTime().ToString());
			return video;
		}
		return TextBox.buildData(time, span, text, true, index, true);
	}

	string path(string name) {
		return CoreGameController.Instance.questPath(questId) + name;
	}

	static void addBackground(Json entry) {
		CoreGameController core = CoreGameController.Instance;
		if (!core.progress.HasField("background_messages")) {
			core.progress.AddField("background_messages", new Json());
		}
		core.progress["background_messages"].Add(entry);
		core.saveProgress();
	}

	/// <summary>
	/// Keeps entry in progress["background_messages"] until the command runs at time.
	/// </summary>
	void schedule(DateTime time, Json entry, Action action) {
		CoreGameController core = CoreGameController.Instance;
		addBackground(entry);
		core.addCommand(time, () => {
			Json all = core.progress["background_messages"];
			Json left = new Json();
			for (int i = 0; i < all.Count; i++) {
				if (all[i] != entry) {
					left.Add(all[i]);
				}
			}
			core.progress.SetField("background_messages", left);
			core.saveProgress();
			action();
		});
	}
}
