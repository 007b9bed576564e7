/*
 * Settings screen whose buttons change the sound and speed-mode flags in the shared progress Json,
 * restart the quest, start store purchases, and open mail or external pages. Start fills every
 * label from the localized text table and decides which buttons are visible from the ad_flag and
 * speed_mode_payed fields. reload repeats that visibility logic. Flag changes are written into
 * progress in memory, and closeBtn saves them. Speed-mode changes take effect by clearing queued
 * commands and calling reShow on the current quest.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Soomla.Store;
using Soomla;

public class SettingsPanel : MonoBehaviour {
	
	public Text optionsText, soundText, speedModeText, offText, onText, offSpeedModeText, onSpeedModeText;
	public Text replayText, shareText, supportText, removeAdText, speedModePayText, recoveryText, weInSocText, thankText;
	public Text new_button_Text;

	public Image sound_btn_img, speed_mode_btn_img, switch_off_img, switch_on_img;
	public GameObject removeAdObj, speedModePayObj, speedModeObj, recoveryObj, block;

	/// <summary>
	/// Mirrors progress["sound"]; soundBtn flips it and writes it back.
	/// </summary>
	private bool isEnabledSound;

	// Use this for initialization
	void Start () {
		
		optionsText.text = CoreGameController.Instance.texts ["options"].str;
		soundText.text = CoreGameController.Instance.texts ["sound"].str;
		speedModeText.text = CoreGameController.Instance.texts ["speed_mode"].str;
		offText.text = CoreGameController.Instance.texts ["off"].str;
		onText.text = CoreGameController.Instance.texts ["on"].str;
		offSpeedModeText.text = CoreGameController.Instance.texts ["off"].str;
		onSpeedModeText.text = CoreGameController.Instance.texts ["on"].str;
		replayText.text = CoreGameController.Instance.texts ["replay_msg"].str;
		shareText.text = CoreGameController.Instance.texts ["share"].str;
		supportText.text = CoreGameController.Instance.texts ["support"].str;
		removeAdText.text = CoreGameController.Instance.texts ["remove_ad"].str;
		speedModePayText.text = CoreGameController.Instance.texts ["speed_mode_pay"].str;
		weInSocText.text = CoreGameController.Instance.texts ["we_in_social_network"].str;
		thankText.text = CoreGameController.Instance.texts ["thank"].str;
		recoveryText.text = CoreGameController.Instance.texts ["restore_purchase"].str;
		new_button_Text.text = CoreGameController.Instance.texts ["new_button_link"].str;

		// A missing "sound" field is created as true, so sound starts on.
		if (CoreGameController.Instance.progress.HasField ("sound")) {
			isEnabledSound = CoreGameController.Instance.progress["sound"].b;
		} else {
			CoreGameController.Instance.progress.AddField ("sound", true);
			isEnabledSound = true;
		}

		sound_btn_img.sprite = isEnabledSound ? switch_on_img.sprite : switch_off_img.sprite;

		// The remove-ad and restore buttons are shown only while ad_flag is true. ad_flag and
		// speed_mode_payed are read directly, so they must already exist in progress.
		if (CoreGameController.Instance.progress ["ad_flag"].b) {
			removeAdObj.SetActive(true);
			recoveryObj.SetActive (true);
		} else {
			removeAdObj.SetActive(false);
			recoveryObj.SetActive (false);
		}

		// Once speed mode is paid for, the pay button is replaced by the on/off switch, whose
		// sprite follows speed_mode_flag.
		if (CoreGameController.Instance.progress ["speed_mode_payed"].b) {
			speedModePayObj.SetActive (false);
			speedModeObj.SetActive (true);
			speed_mode_btn_img.sprite = CoreGameController.Instance.progress ["speed_mode_flag"].b ? switch_on_img.sprite : switch_off_img.sprite;
		} else {
			speedModePayObj.SetActive (true);
			speedModeObj.SetActive (false);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Saving here stores the sound and speed-mode changes made through this panel.
	/// </summary>
	public void closeBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		gameObject.SetActive (false);
		CoreGameController.Instance.saveProgress ();
	}

	public void soundBtn() {
		isEnabledSound = !isEnabledSound;
		sound_btn_img.sprite = isEnabledSound ? switch_on_img.sprite : switch_off_img.sprite;
		// Ambient volume is 0.1 while sound is on and 0 while it is off.
		CoreGameController.Instance.ambient_sound.setVolume (isEnabledSound ? 0.1f : 0f);
		CoreGameController.Instance.progress.SetField ("sound", isEnabledSound);
		CoreGameController.Instance.ui_audiosource.setVolume ();
	}

	/// <summary>
	/// Flips speed_mode_flag, clears every queued command, and asks the current quest to reShow so
	/// its block is shown again under the new flag. current_quest must already be set.
	/// </summary>
	public void speedModeBtn() {
		CoreGameController.Instance.progress ["speed_mode_flag"].b = !CoreGameController.Instance.progress ["speed_mode_flag"].b;
		speed_mode_btn_img.sprite = CoreGameController.Instance.progress ["speed_mode_flag"].b ? switch_on_img.sprite : switch_off_img.sprite;
		CoreGameController.Instance.removeAllCommands ();
		CoreGameController.Instance.current_quest.reShow ();
	}


	/// <summary>
	/// Opens the privacy policy page in the browser.
	/// </summary>
	public void EULA() {		

		Application.OpenURL ("http://support.studio.example/privacy_policy/");

	}

	/// <summary>
	/// Asks for confirmation first. On confirm it clears background messages, queued commands and
	/// the chat, pauses commands, hides the chat and shows the splash. After 2 seconds it repeats
	/// the cleanup, so anything added during the delay is removed too, then plays the video screen
	/// and calls start, which resumes commands. The cancel callback does nothing.
	/// </summary>
	public void replayBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		CoreGameController.Instance.view.openAlertPanel(CoreGameController.Instance.texts["alert_replay"].str,() => {
			CoreGameController.Instance.clearBackgrounMsgs();
			CoreGameController.Instance.removeAllCommands ();
			CoreGameController.Instance.pauseCommands ();
			CoreGameController.Instance.view.removeAllMessages ();
			CoreGameController.Instance.view.removeAllTriggerButtons ();
			CoreGameController.Instance.view.call_panel.clean ();

			CoreGameController.Instance.view.m_tableView.gameObject.SetActive (false);
			CoreGameController.Instance.view.triggersPanel.SetActive (false);

			CoreGameController.Instance.ui_audiosource.playButtonClick ();

			CoreGameController.Instance.view.splashScreen.gameObject.SetActive(true);

			List<IAction> actions = new List<IAction>();
			actions.Add(DelayTime.create(2f));
			actions.Add(CallFunction.create((GameObject obj) => {
				CoreGameController.Instance.clearBackgrounMsgs();
				CoreGameController.Instance.removeAllCommands ();
				CoreGameController.Instance.pauseCommands ();
				CoreGameController.Instance.view.removeAllMessages ();
				CoreGameController.Instance.view.removeAllTriggerButtons ();
				CoreGameController.Instance.view.call_panel.clean ();

				CoreGameController.Instance.view.splashScreen.gameObject.SetActive(false);

				CoreGameController.Instance.view.showVideoScreen(CoreGameController.Instance.current_quest.start);

			}));
			actionManager.runAction(CoreGameController.Instance.gameObject, Sequence.create(actions));

			// The panel closes right after scheduling; the sequence runs on the controller's game
			// object, not on this panel.
			gameObject.SetActive (false);
		},() => {

		}, true);

	}

	/// <summary>
	/// Opens a share mail with no recipient and a localized subject and body.
	/// </summary>
	public void shareBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		CoreGameController.sendEmail(string.Empty, CoreGameController.Instance.texts["mailto_share_sub"].str,  CoreGameController.Instance.texts["mailto_share_body"].str);
	}

	/// <summary>
	/// Opens a support mail with a fixed subject and an empty body.
	/// </summary>
	public void supportBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		CoreGameController.sendEmail("support@studio.example","Support",string.Empty);
	}

	/// <summary>
	/// Starts a purchase of the ad-removal item through StoreInventory.
	/// </summary>
	public void removeAdBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		StoreInventory.BuyItem ("com.teldelix.hotelsilence.adfree");
	}

	/// <summary>
	/// Starts a purchase of the speed-mode item.
	/// </summary>
	public void paySpeedMode() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		StoreInventory.BuyItem ("com.teldelix.hotelsilence.fast");
	}

	/// <summary>
	/// Asks the store to restore earlier purchases.
	/// </summary>
	public void reconeryBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		SoomlaStore.RestoreTransactions ();
	}

	/// <summary>
	/// Each social button plays the click sound and opens an external page in the browser.
	/// </summary>
	public void twitterBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		Application.OpenURL ("https://twitter.com/Teldelix");
	}

	public void fbBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		Application.OpenURL ("http://www.facebook.com/studiouser");
	}

	public void vkBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		Application.OpenURL("https://vk.com/public100000000");
	}

	public void odnBtn() {
		CoreGameController.Instance.ui_audiosource.playButtonClick ();
		Application.OpenURL("https://www.youtube.com/user/teldelix");

	}

	/// <summary>
	/// Reapplies Start's visibility rules for the paid flags. When speed mode is paid, it also
	/// clears queued commands and calls reShow on the current quest, as speedModeBtn does, so
	/// current_quest must be set.
	/// </summary>
	public void reload() {

		if (CoreGameController.Instance.progress ["ad_flag"].b) {
			removeAdObj.SetActive(true);
			recoveryObj.SetActive (true);
		} else {
			removeAdObj.SetActive(false);
			recoveryObj.SetActive (false);
		}

		if (CoreGameController.Instance.progress ["speed_mode_payed"].b) {
			speedModePayObj.SetActive (false);
			speedModeObj.SetActive (true);
			speed_mode_btn_img.sprite = CoreGameController.Instance.progress ["speed_mode_flag"].b ? switch_on_img.sprite : switch_off_img.sprite;
			CoreGameController.Instance.removeAllCommands ();
			CoreGameController.Instance.current_quest.reShow ();
		} else {
			speedModePayObj.SetActive (true);
			speedModeObj.SetActive (false);
		}
	}
}
