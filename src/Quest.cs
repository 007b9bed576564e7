/*
 * Runs one chat-style story built from numbered logic blocks, and keeps the story's playback log
 * in the shared progress Json under the quest's title. The constructor builds the blocks and sorts
 * them. start begins a fresh run from block 1, and load restores a saved run after a splash delay.
 * continueFromLastCheckpoint trims the log back to the latest checkpoint block and replays from
 * there. Each entry point stores the id returned by the block it drives in last_block_id, and
 * continueShow, continueFromMessage and reShow later use that id to re-enter the block.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Quest {
	public string title;
	public string write_line;
	private List<LogickBlock> blocks;
	/// <summary>
	/// Block id returned by the most recent show, load or continue call. It is zero until one of
	/// them runs, and the continue methods do nothing when no block has this id.
	/// </summary>
	private int last_block_id;
	/// <summary>
	/// Log for the current run. start and continueFromLastCheckpoint store this same object under
	/// title in the shared progress Json.
	/// </summary>
	public Json quest_progress;

	public Quest(Json data) {
		title = data ["title"].str;
		write_line = data ["write_line"].str;
		blocks = new List<LogickBlock> ();

		Json _blocks = data["blocks"];
		// Each entry under "blocks" becomes one LogickBlock tagged with the quest_id; the entry
		// keys themselves are not kept.
		for (int i = 0; i < _blocks.keys.Count; i++) {
			LogickBlock block = new LogickBlock (_blocks [_blocks.keys[i]], data["quest_id"].str);
			blocks.Add (block);
		}
		// Orders the blocks by ascending block_id, so getFileUrl searches lower ids first.
		blocks.Sort(delegate(LogickBlock x, LogickBlock y) {
			return x.block_id >= y.block_id ? 1 : -1;
		});
	}

	/// <summary>
	/// Begins a new run: it resets every block, replaces the saved log with an empty one and saves
	/// it, clears queued commands and the chat view, then shows block 1 after 1.5 seconds. If no
	/// block has id 1, the view is still reset but nothing is shown.
	/// </summary>
	public void start() {
		CoreGameController.Instance.ad.showBaner ();

		if (CoreGameController.Instance.progress.HasField ("start_time")) {
			CoreGameController.Instance.progress.RemoveField ("start_time");
		}

		CoreGameController.Instance.isLockCall = false;

		for (int i = 0; i < blocks.Count; i++) {
			blocks [i].restart ();
		}
			
		CoreGameController.Instance.view.call_panel.clean ();
		CoreGameController.Instance.view.splashScreen.gameObject.SetActive(false);

		// A fresh Json replaces any earlier log under the title, so a restart discards the
		// previous history.
		quest_progress = new Json ();
		if (!CoreGameController.Instance.progress.HasField (title)) {
			CoreGameController.Instance.progress.AddField (title, quest_progress);
		} else {
			CoreGameController.Instance.progress.SetField (title, quest_progress);
		}

		CoreGameController.Instance.saveProgress ();



		// Commands are cleared and then resumed, so the pause set by replayBtn in the settings
		// panel is lifted here.
		CoreGameController.Instance.removeAllCommands ();
		CoreGameController.Instance.resumeCommands ();
		CoreGameController.Instance.current_quest = this;

		CoreGameController.Instance.view.m_tableView.gameObject.SetActive (true);
		CoreGameController.Instance.view.topPanel.SetActive(true);

		CoreGameController.Instance.view.removeAllMessages ();
		CoreGameController.Instance.view.removeAllTriggerButtons ();
		CoreGameController.Instance.view.netStatus.text = CoreGameController.Instance.texts["online"].str;
		CoreGameController.Instance.view.writeLineText.text = CoreGameController.Instance.texts["write_line"].str;
		CoreGameController.Instance.view.hideWriteLine ();

		CoreGameController.Instance.ambient_sound.Play ();
		CoreGameController.Instance.ui_audiosource.setVolume ();

		LogickBlock block = findBlock (1);

		if (block != null)
			last_block_id = block.show (1.5f);
	}

	/// <summary>
	/// Re-enters the block named by last_block_id with no delay and keeps the id it returns as the
	/// new last_block_id.
	/// </summary>
	public void continueShow() {
		CoreGameController.Instance.view.call_panel.clean ();
		CoreGameController.Instance.view.netStatus.text = CoreGameController.Instance.texts["online"].str;

		LogickBlock block = findBlock (last_block_id);

		if (block != null) {
			CoreGameController.Instance.isLockCall = false;
			last_block_id = block.show (0f);
		}
	}

	/// <summary>
	/// Works like continueShow, but hands msgIdx to the block so it resumes from that message.
	/// </summary>
	public void continueFromMessage(int msgIdx) {
		CoreGameController.Instance.view.call_panel.clean ();
		CoreGameController.Instance.view.netStatus.text = CoreGameController.Instance.texts["online"].str;

		LogickBlock block = findBlock (last_block_id);

		if (block != null) {
			CoreGameController.Instance.isLockCall = false;
			last_block_id = block.continueFromMessage(msgIdx);
		}
	}

	/// <summary>
	/// Also clears pending background messages before the block shows again from its last message.
	/// The settings panel clears commands and then calls this when speed mode changes.
	/// </summary>
	public void reShow() {
		CoreGameController.Instance.view.call_panel.clean ();
		CoreGameController.Instance.clearBackgrounMsgs ();
		LogickBlock block = findBlock (last_block_id);

		if (block != null) {
			CoreGameController.Instance.isLockCall = false;
			last_block_id = block.reShowFromLastMessage ();
		}
	}

	/// <summary>
	/// Rebuilds the chat up to the latest checkpoint and restarts that checkpoint block. It does
	/// nothing when progress has no entry under title.
	/// </summary>
	public void continueFromLastCheckpoint() {
		CoreGameController.Instance.view.m_tableView.clear ();
		CoreGameController.Instance.view.call_panel.clean ();

		if (CoreGameController.Instance.progress.HasField(title)) {
			CoreGameController.Instance.current_quest = this;
			quest_progress = CoreGameController.Instance.progress [title];

			// Defaults to block 1 when no LogickBlock entry in the log is flagged as a checkpoint.
			int checkpointBlock = 1;

			bool find_block = false;
			for (int i = 0; i < blocks.Count; i++) {
				blocks [i].restart ();
			}

			List<Json> logs = new List<Json> ();

			// Walks the log from the end, so the most recent checkpoint entry wins.
			for (int i = 0; i < quest_progress.Count; i++) {
				Json data = quest_progress [quest_progress.Count - i - 1];

				if (data ["type"].str == "LogickBlock" && data ["data"]["checkpoint"].b) {
					checkpointBlock = (int)data ["data"]["block_id"].n;
					break;
				}
			}

			// Example: log [LB1, TextBoxLeft, LB2 checkpoint, TextBoxRight, TextBoxLeft, LB3]
			// gives checkpoint 2. LB1 is kept, the left box is drawn and kept, LB2 is skipped, the
			// right box is dropped, the second left box is drawn and kept, and LB3 ends the scan.
			// The result is [LB1, left, left].
			for (int i = 0; i < quest_progress.Count; i++) {
				Json data = quest_progress [i];

				if (data ["type"].str == "LogickBlock") {
					int currentBlock = (int)data ["data"]["block_id"].n;

					// The first entry carrying the checkpoint's id is skipped and not kept. After
					// it, any block entry with a different id ends the scan, while later entries
					// with the same id are kept.
					if (currentBlock == checkpointBlock && !find_block) {
						find_block = true;
						continue;
					} else if (find_block && currentBlock != checkpointBlock)
						break;

					logs.Add (data);

					continue;
				}

				if (data ["type"].str == "TextBoxLeft") {
					CoreGameController.Instance.view.createCell (data, false, false);
					logs.Add (data);
					continue;
				}

				// Player replies found after the checkpoint entry are neither drawn nor kept.
				if (data ["type"].str == "TextBoxRight") {
					if (find_block == false) {
						CoreGameController.Instance.view.createCell (data, false, false);
						logs.Add (data);
					}
					continue;
				}

				if (data ["type"].str == "SystemBox") {
					CoreGameController.Instance.view.createCell (data, false, false);
					logs.Add (data);
					continue;
				}

				if(data ["type"].str == "ImageBox") {
					CoreGameController.Instance.view.createCell (data, false, false);
					logs.Add (data);
					continue;
				}

				if(data ["type"].str == "UrlBox") {
					CoreGameController.Instance.view.createCell (data, false, false);
					logs.Add (data);
					continue;
				}

				if(data ["type"].str == "AudioBox") {
					CoreGameController.Instance.view.createCell (data, false, false);
					logs.Add (data);
					continue;
				}
			}

			// The trimmed list becomes the new log under title and is saved. Entries of any type
			// not handled above are left out.
			quest_progress = new Json ();
			if (!CoreGameController.Instance.progress.HasField (title)) {
				CoreGameController.Instance.progress.AddField (title, quest_progress);
			} else {
				CoreGameController.Instance.progress.SetField (title, quest_progress);
			}

			for (int i = 0; i < logs.Count; i++) {
				quest_progress.Add (logs [i]);
			}

			CoreGameController.Instance.saveProgress ();

			CoreGameController.Instance.view.netStatus.text = CoreGameController.Instance.texts["online"].str;

			CoreGameController.Instance.progress.SetField(title, quest_progress);

			CoreGameController.Instance.view.writeLineText.text = CoreGameController.Instance.texts["write_line"].str;
			CoreGameController.Instance.view.hideWriteLine();

			// The checkpoint block is restarted and loaded with the current server time, and its
			// return value becomes last_block_id.
			LogickBlock tmpBlock = blocks.Find (item => item.block_id == checkpointBlock);
			if (tmpBlock != null) {
				tmpBlock.restart ();
				CoreGameController.Instance.ambient_sound.Play ();
				CoreGameController.Instance.ui_audiosource.setVolume ();
				last_block_id = tmpBlock.load (CoreGameController.Instance.currentServerTime);
			}
		}
	}

	/// <summary>
	/// Shows the splash screen, then after 2 seconds either restores the saved run or, when there
	/// is no saved log, plays the video screen and then calls start.
	/// </summary>
	public void load() {
		CoreGameController.Instance.view.call_panel.clean ();
		CoreGameController.Instance.view.splashScreen.gameObject.SetActive(true);
		CoreGameController.Instance.view.triggersPanel.SetActive (false);

		List<IAction> actions = new List<IAction>();
		actions.Add(DelayTime.create(2f));
		actions.Add(CallFunction.create((GameObject obj) => {
			if (CoreGameController.Instance.progress.HasField(title)) {
				CoreGameController.Instance.view.splashScreen.gameObject.SetActive(false);
				CoreGameController.Instance.view.topPanel.SetActive(true);
				CoreGameController.Instance.current_quest = this;
				quest_progress = CoreGameController.Instance.progress [title];

				CoreGameController.Instance.ad.showBaner ();

				// lastBlock ends as the id of the last LogickBlock entry in the log, or 1 if there
				// is none. Every other entry is drawn as a cell with both flags false.
				int lastBlock = 1;
				for (int i = 0; i < quest_progress.Count; i++) {
					Json b = quest_progress[i];

					if(b ["type"].str == "LogickBlock") {
						lastBlock = (int)b["data"]["block_id"].n;
					} else {
						CoreGameController.Instance.view.createCell (b,false, false);
					}
				}

				// time ends as the time of the last background message processed, or the current
				// server time when there are none, and it is what the block's load receives.
				DateTime currentTime = CoreGameController.Instance.currentServerTime;
				DateTime time = currentTime;

				if(CoreGameController.Instance.progress.HasField("background_messages")) {
					Json data = CoreGameController.Instance.progress["background_messages"];

					if (data.Count > 0) {
						CoreGameController.Instance.view.netStatus.text = CoreGameController.Instance.texts["online"].str;
					}

					for (int i = 0; i < data.Count; i++) {
						Json state = data[i];
						// Each message's "time" is a file-time number stored as a string. Messages
						// at or before now are drawn at once, and later ones are queued with
						// addCommand to run at their time.
						time = DateTime.FromFileTime(Int64.Parse(state["time"].str));
						int cmp = DateTime.Compare(time,currentTime);

						if(state["type"].str == "SystemBox") {
							if(cmp <= 0) {
								CoreGameController.Instance.view.createCell(state,false,false);
							} else {
								CoreGameController.Instance.addCommand(time, () => {
									CoreGameController.Instance.view.createCell(state,true, true);
								});
							}

							continue;
						}

						// A write-line show in the past is ignored; only a future one is queued.
						if(state["type"].str == "showWriteLine") {
							if(cmp > 0) {
								CoreGameController.Instance.addCommand(time, () => {
									CoreGameController.Instance.view.showWriteLine();
								});
							}

							continue;
						}

						if(state["type"].str == "CallPanel") {
							// A call stays visible from its time until numSecondsForCall later.
							// With 30 seconds: a call that started 20 seconds ago ends in 10, so
							// it is queued both to load and to hide at its end. A call that
							// started 40 seconds ago is skipped.
							DateTime endTime = time.AddSeconds(CoreGameController.Instance.numSecondsForCall);
							int cmpEnd = DateTime.Compare(endTime,currentTime);

							if (cmpEnd > 0) {
								Debug.Log("CallPanel");
								CoreGameController.Instance.addCommand(time, () => {
									Debug.Log("CallPanel FROM SAVE");
									CoreGameController.Instance.view.call_panel.loadFromBackground(state["data"]);
								});
								CoreGameController.Instance.addCommand(endTime, CoreGameController.Instance.view.call_panel.hideFromBackground);
							}
							continue;
						}

						// Any other type in the past is drawn immediately. A future one is queued
						// to hide the write line and then draw the cell with both flags set.
						if(cmp <= 0) {
							CoreGameController.Instance.view.createCell(state,false, false);
						} else {
							CoreGameController.Instance.addCommand(time, () => {
								CoreGameController.Instance.view.hideWriteLine();
								CoreGameController.Instance.view.createCell(state,true, true);
							});



						}
					}
				}

				CoreGameController.Instance.saveProgress ();

				CoreGameController.Instance.view.writeLineText.text = CoreGameController.Instance.texts["write_line"].str;
				CoreGameController.Instance.view.hideWriteLine();
				CoreGameController.Instance.view.m_tableView.gameObject.SetActive(true);

				LogickBlock tmpBlock = blocks.Find (item => item.block_id == lastBlock);
				if (tmpBlock != null) {
					CoreGameController.Instance.ambient_sound.Play ();
					CoreGameController.Instance.ui_audiosource.setVolume ();
					last_block_id = tmpBlock.load (time);
				}

			} else {
				CoreGameController.Instance.view.splashScreen.gameObject.SetActive(false);
				CoreGameController.Instance.view.showVideoScreen(() => {
					start();
				});
			}
		}));
		// The delay and the callback run as one sequence on the controller's game object.
		actionManager.runAction(CoreGameController.Instance.gameObject, Sequence.create(actions));
	}

	/// <summary>
	/// Linear search that returns null if no block has this id.
	/// </summary>
	public LogickBlock findBlock(int block_id) {
		return blocks.Find (item => item.block_id == block_id);
	}

	/// <summary>
	/// Shows the block after 0.5 seconds and records the id it returns; unknown ids are ignored.
	/// </summary>
	public void showBlock(int block_id) {
		LogickBlock block = blocks.Find (item => item.block_id == block_id);
		if (block != null) {
			last_block_id = block.show (0.5f);
		}
	}

	public bool existBlock(int block_id) {
		return blocks.Find (item => item.block_id == block_id) != null;
	}

	/// <summary>
	/// Matches by file name only: "a/b/c.png" gives "c.png", and a path with no slash is used
	/// whole. Blocks are searched in id order, and the first non-empty url wins. If none match, the
	/// result is string.Empty.
	/// </summary>
	public string getFileUrl(string filePath) {
		string url = string.Empty;

		int idx = filePath.LastIndexOf ("/");
		string path = filePath.Substring (idx + 1); 

		Debug.Log("getFileUrl: " + path);

		for (int i = 0; i < blocks.Count; i++) {
			url = blocks [i].findUrlByFile (path);

			if (url != string.Empty)
				break;
		}

		return url;
	}
}
