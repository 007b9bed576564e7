/*
 * Holds one quest block built from Json: its id, a type code, a checkpoint flag, ordered messages
 * and answer triggers. show schedules the messages from nextMessage onward as timed commands on
 * the CoreGameController singleton, with gaps between them. Once every message is ready, it queues
 * either the answer buttons or, for types -1 and -2, an ending cell with replay choices. load
 * queues only that ending part, starting from a saved time. continueFromMessage,
 * reShowFromLastMessage, load and restart all set the shared nextMessage cursor, and show and load
 * both finish by appending the block to the quest progress.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
	
	public class LogickBlock {
		public int block_id;
		public bool is_checkpoint;

		private int block_type;
		private List<BlockMessage> messages;
		private List<Trigger> triggers;

		/// <summary>
		/// Index of the first message show still has to schedule; show moves it only when a message
		/// needs a download, and the other methods set it directly.
		/// </summary>
		private int nextMessage;
		/// <summary>
		/// Set by setCurrentMessage; the initial -1 makes reShowFromLastMessage start from message
		/// 0.
		/// </summary>
		private int currentMessage = -1;

		/// <summary>
		/// block_id is parsed with int.Parse from a string field, which throws FormatException on
		/// non-numeric text; the type is a JSON number cast to int, which truncates it. The
		/// checkpoint flag depends only on the field being present, whatever its value. Each
		/// message receives the quest id, this block's id and its own index.
		/// </summary>
		public LogickBlock(Json data, string questId){
			block_id = int.Parse (data ["block_id"].str);
			block_type = (int) data ["type"].n;
			is_checkpoint = data.HasField ("checkpoint");

			messages = new List<BlockMessage> ();
			triggers = new List<Trigger> ();
			Json messageJsons = data["messages"];
			for (int i = 0; i < messageJsons.Count; ++i) {
				messages.Add (new BlockMessage (messageJsons [i], questId, block_id, i));
			}
			Json triggerJsons = data["triggers"];
			for (int i = 0; i < triggerJsons.Count; ++i) {
				triggers.Add (new Trigger (triggerJsons[i], block_id));
			}
		}

		/// <summary>
		/// Background messages and pending commands are cleared through the controller before
		/// scheduling starts. Times run on the controller's server clock. timeOffset is device time
		/// minus server time, since the waitSeconds cancel out, and it converts a scheduled time
		/// into device time for the push. Example: server at 100 s, device at 105 s and waitSeconds
		/// 3 give executeTime 103 s and an offset of 5 s.
		/// </summary>
		public int show(float waitSeconds){

			Singleton<CoreGameController>.Instance.clearBackgrounMsgs ();

			Singleton<CoreGameController>.Instance.removeAllCommands ();
			Singleton<CoreGameController>.Instance.resumeCommands ();

			DateTime executeTime = Singleton<CoreGameController>.Instance.currentServerTime.AddSeconds (waitSeconds);
			TimeSpan timeOffset = DateTime.Now.AddSeconds (waitSeconds) - executeTime;

			messageStatus loadResult = messageStatus.OK;
			if (nextMessage < messages.Count) {
				// Each message adds its actions from executeTime and returns, through out, the
				// time after its last one. A NEED_DOWNLOAD result stops the loop and stores i in
				// nextMessage, so a later show resumes at that message. If nextMessage is already
				// at or past the end, the loop is skipped and loadResult stays OK.
				for (int i = nextMessage; i < messages.Count; ++i) {
					loadResult = messages [i].gatherActions (executeTime, out executeTime, timeOffset);
					if (messageStatus.NEED_DOWNLOAD == loadResult) {
						nextMessage = i;
						break;
					} else {
						//создание задержки прихода следующего сообщения в блоке
						if (i < messages.Count - 1){
							// Example: with speed 1 and three messages, the second and third start
							// 1.5 s after the previous one ends, and no gap follows the last.
							executeTime = executeTime.AddSeconds (1.5f * Singleton<CoreGameController>.Instance.speed);
						}
					}
				}
			}

			// The ending part is queued only when every message was ready and the panel holds no
			// non-persistent buttons. Triggers take priority over the block type; types -1 and -2
			// apply only when there are no triggers.
			if (messageStatus.OK == loadResult && Singleton<CoreGameController>.Instance.view.isEmptyTriggersPanel()) {
				if (triggers.Count > 0) {
					// One step (1 s times speed) after the last message, a system push is booked
					// at the device-time equivalent. A command then opens the panel and adds one
					// button per trigger; each uses the default withRemove, so tapping any one
					// removes them all.
					executeTime = executeTime.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
					Singleton<CoreGameController>.Instance.createSystemPush(executeTime.Add(timeOffset));
					Singleton<CoreGameController>.Instance.addCommand(executeTime, ()=>{
						Singleton<CoreGameController>.Instance.clearBackgrounMsgs ();

						Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(true);
						Singleton<CoreGameController>.Instance.ui_audiosource.playTriggers ();

						for (int i = 0; i < triggers.Count; ++i) {
							Singleton<CoreGameController>.Instance.view.createTriggerButton (triggers [i].text, triggers [i].next);
						}
					});
				} else if (block_type == -1) {
					// Type -1 adds a WIN system cell after one step and, one step later, a replay
					// button and a share button.
					executeTime = executeTime.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
					Singleton<CoreGameController>.Instance.addCommand(executeTime, ()=>{
						Singleton<CoreGameController>.Instance.view.createCell (SystemBox.buildWINData(executeTime, -1), false, true);
					});

					executeTime = executeTime.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
					Singleton<CoreGameController>.Instance.addCommand(executeTime, ()=>{
						Singleton<CoreGameController>.Instance.clearBackgrounMsgs ();

						Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(true);
						Singleton<CoreGameController>.Instance.ui_audiosource.playTriggers ();

						Singleton<CoreGameController>.Instance.view.createTriggerButton (Singleton<CoreGameController>.Instance.texts["replay_msg"].str, ()=>{

							Singleton<CoreGameController>.Instance.ui_audiosource.playButtonClick();

							Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(true);
							List<IAction>_menuCommand = new List<IAction>();
							_menuCommand.Add(DelayTime.create(2f));
							_menuCommand.Add (CallFunction.create (obj2=> {
								Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(false);
								Singleton<CoreGameController>.Instance.current_quest.start();
							}) );
							actionManager.runAction(Singleton<CoreGameController>.Instance.gameObject, Sequence.create (_menuCommand));

						}, true);

						Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(true);
						// The share button is created with withRemove false, so it stays on the
						// panel after a tap.
						Singleton<CoreGameController>.Instance.view.createTriggerButton (Singleton<CoreGameController>.Instance.texts["share"].str, Singleton<CoreGameController>.Instance.share, false);
					});
				} else if (block_type == -2) {
					// Type -2 sets the net status to the offline text and adds a LOST system cell.
					// One step later come a replay button and a checkpoint button, and the
					// checkpoint button is not set to remove the buttons when tapped.
					executeTime = executeTime.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
					Singleton<CoreGameController>.Instance.addCommand(executeTime, ()=>{
						Singleton<CoreGameController>.Instance.view.netStatus.text = Singleton<CoreGameController>.Instance.texts["offline"].str;
						Singleton<CoreGameController>.Instance.view.createCell (SystemBox.buildLOSTData (executeTime, -2), false, true);
					});

					executeTime = executeTime.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
					Singleton<CoreGameController>.Instance.addCommand(executeTime, ()=>{
						Singleton<CoreGameController>.Instance.clearBackgrounMsgs ();

						Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(true);
						Singleton<CoreGameController>.Instance.ui_audiosource.playTriggers ();

						Singleton<CoreGameController>.Instance.view.createTriggerButton (Singleton<CoreGameController>.Instance.texts["replay_msg"].str, ()=>{

							Singleton<CoreGameController>.Instance.ui_audiosource.playButtonClick();

							Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(true);
							List<IAction>_menuCommand = new List<IAction>();
							_menuCommand.Add(DelayTime.create(2f));
							_menuCommand.Add (CallFunction.create (obj2=> {
								Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(false);
								Singleton<CoreGameController>.Instance.current_quest.start();
							}) );
							actionManager.runAction(Singleton<CoreGameController>.Instance.gameObject, Sequence.create (_menuCommand));

						}, true);

						Singleton<CoreGameController>.Instance.view.createTriggerButton (Singleton<CoreGameController>.Instance.texts["checkpoint_msg"].str, Singleton<CoreGameController>.Instance.restartFromCheckpoint, false);
					});
				}
			}

			// Runs on every path, including a stop for a download, so each call appends another
			// progress entry.
			saveProgress ();

			return block_id;
		}

		/// <summary>
		/// Schedules from the message after messageId, with no wait.
		/// </summary>
		public int continueFromMessage (int messageId) {
			nextMessage = messageId + 1;
			return show (0);
		}

		public void setCurrentMessage (int msgIdx) {
			currentMessage = msgIdx;
		}

		/// <summary>
		/// Schedules from the message after the index stored by setCurrentMessage, with no wait.
		/// </summary>
		public int reShowFromLastMessage () {
			nextMessage = currentMessage + 1;
			return show (0);
		}

		/// <summary>
		/// nextMessage is set past the last message, so a later show schedules none of them, and
		/// only the ending part is queued from the saved time. The offset is device now minus that
		/// time, so time.Add(timeOffset) lands one step after the current moment. Unlike show, this
		/// neither clears pending commands nor checks the panel. The branch order is the same as in
		/// show: triggers, then type -1, then type -2.
		/// </summary>
		public int load(DateTime time){

			Singleton<CoreGameController>.Instance.resumeCommands ();
			nextMessage = messages.Count;

			TimeSpan timeOffset = DateTime.Now - time;

			if (triggers.Count > 0) {
				time = time.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
				Singleton<CoreGameController>.Instance.createSystemPush(time.Add(timeOffset));
				Singleton<CoreGameController>.Instance.addCommand(time, ()=>{
					Singleton<CoreGameController>.Instance.clearBackgrounMsgs ();

					Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(true);
					Singleton<CoreGameController>.Instance.ui_audiosource.playTriggers ();
					
					for (int i = 0; i < triggers.Count; ++i) {
						Singleton<CoreGameController>.Instance.view.createTriggerButton (triggers [i].text, triggers [i].next);
					}
				});
			} else if (block_type == -1) {
				time = time.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
				Singleton<CoreGameController>.Instance.addCommand(time, ()=>{
					Singleton<CoreGameController>.Instance.view.createCell (SystemBox.buildWINData(time, -1), false, true);
				});
				
				time = time.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
				Singleton<CoreGameController>.Instance.addCommand(time, ()=>{
					Singleton<CoreGameController>.Instance.clearBackgrounMsgs ();

					Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(true);
					Singleton<CoreGameController>.Instance.ui_audiosource.playTriggers ();
					Singleton<CoreGameController>.Instance.view.createTriggerButton (Singleton<CoreGameController>.Instance.texts["replay_msg"].str, ()=>{

						Singleton<CoreGameController>.Instance.ui_audiosource.playButtonClick();
						
						Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(true);
						List<IAction>_menuCommand = new List<IAction>();
						_menuCommand.Add(DelayTime.create(2f));
						_menuCommand.Add (CallFunction.create (obj2=> {
							Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(false);
							Singleton<CoreGameController>.Instance.current_quest.start();
						}) );
						actionManager.runAction(Singleton<CoreGameController>.Instance.gameObject, Sequence.create (_menuCommand));
						
					}, true);

					Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(true);
					Singleton<CoreGameController>.Instance.view.createTriggerButton (Singleton<CoreGameController>.Instance.texts["share"].str, Singleton<CoreGameController>.Instance.share, false);
				});
			} else if (block_type == -2) {
				time = time.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
				Singleton<CoreGameController>.Instance.addCommand(time, ()=>{
				Singleton<CoreGameController>.Instance.view.netStatus.text = Singleton<CoreGameController>.Instance.texts["offline"].str;
					Singleton<CoreGameController>.Instance.view.createCell (SystemBox.buildLOSTData(time, -2), false, true);
				});
				
				time = time.AddSeconds (1f * Singleton<CoreGameController>.Instance.speed);
				Singleton<CoreGameController>.Instance.addCommand(time, ()=>{
					Singleton<CoreGameController>.Instance.clearBackgrounMsgs ();

					Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(true);
					Singleton<CoreGameController>.Instance.ui_audiosource.playTriggers ();

					Singleton<CoreGameController>.Instance.view.createTriggerButton (Singleton<CoreGameController>.Instance.texts["replay_msg"].str, ()=>{

						Singleton<CoreGameController>.Instance.ui_audiosource.playButtonClick();
						
						Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(true);
						List<IAction>_menuCommand = new List<IAction>();
						_menuCommand.Add(DelayTime.create(2f));
						_menuCommand.Add (CallFunction.create (obj2=> {
							Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(false);
							Singleton<CoreGameController>.Instance.current_quest.start();
						}) );
						actionManager.runAction(Singleton<CoreGameController>.Instance.gameObject, Sequence.create (_menuCommand));

					}, true);

					Singleton<CoreGameController>.Instance.view.createTriggerButton (Singleton<CoreGameController>.Instance.texts["checkpoint_msg"].str, Singleton<CoreGameController>.Instance.restartFromCheckpoint, false);
				});
			}

			saveProgress ();

			return block_id;
		}

		public void restart(){
			// Rewinds the cursor and resets every message, so the next show schedules the whole
			// block again.
			nextMessage = 0;
			for (int i = 0; i < messages.Count; ++i) {
				messages [i].restart();
			}
		}

		void saveProgress(){
			// Builds an entry of type "LogickBlock" holding the block id and checkpoint flag,
			// appends it to the quest progress and saves through the controller.
			Json progress = new Json ();
			progress.AddField ("type", "LogickBlock");
			Json data = new Json ();
			data.AddField ("block_id", block_id);
			data.AddField ("checkpoint", is_checkpoint);
			progress.AddField ("data", data);
			Singleton<CoreGameController>.Instance.current_quest.quest_progress.Add (progress);
			Singleton<CoreGameController>.Instance.saveProgress ();
		}

		//превышено ли оффлайн время у сообщения под номером idx
		public bool isMessageWithOffline(int idx){
			// An index at or past the end gives false, and so does an offlineTime of zero or
			// below.
			if (idx < messages.Count && messages[idx].offlineTime > 0.0f) {
				return true;
			} else {
				return false;
			}
		}

		//gets url of the file
		public string findUrlByFile(string file){
			// Asks each message in order and returns the first non-empty URL; with no match or no
			// messages the result is an empty string.
			string result = string.Empty;
			for (int i = 0; i < messages.Count; ++i) {
				result = messages[i].getFileUrl (file);
				if (result != string.Empty) {
					break;
				}
			}
			return result;
		}
	}
