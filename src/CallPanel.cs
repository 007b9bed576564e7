/*
 * Runs an incoming audio call. The panel rings, and the player accepts or declines; an accepted
 * call plays its clip and then a short gudok phase before it ends. Each ending except
 * hideFromBackground adds a call-end cell to the view. Every ending resumes the current quest from
 * message_idx and hides the panel. call_process marks a call in progress and exsist_decline marks
 * one already ended, so the hide methods act only on a call that was neither accepted nor ended.
 */
using System;
using System.IO;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public class CallPanel : MonoBehaviour
{
	public Text numberText;
	public Text incomingCallText;
	public Image image;
	public GameObject declineBtn;
	public GameObject declineOnlyBtn;
	public GameObject acceptBtn;
	int message_idx;
	AudioClip audio_clip;
	bool call_process;
	bool exsist_decline;
	bool start_gudok;
	/// <summary>
	/// Seconds left in the gudok phase; it is restarted from gudok_time, 2.0 seconds, each time
	/// that phase begins.
	/// </summary>
	float gudok_timer;
	float gudok_time = 2.0f;

	// Use this for initialization
	void Start ()
	{
		numberText.text = CoreGameController.Instance.texts["unknown_number"].str;
		incomingCallText.text = CoreGameController.Instance.texts["incoming_call"].str;
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Once an accepted call's clip has stopped, the gudok phase starts; start_gudok keeps it
		// from restarting on every frame.
		if(call_process){
			if(!CoreGameController.Instance.message_audiosource.isPlaying && !start_gudok){
				start_gudok = true;
				gudok_timer = gudok_time;
				CoreGameController.Instance.ui_audiosource.playGudki();
			}
		}
		if(start_gudok){
			gudok_timer -= Time.deltaTime;
			// The timer counts down by frame time, so the phase ends after about 2 seconds,
			// roughly 120 frames at 60 fps. Clearing call_process and setting exsist_decline then
			// turns later hide calls into no-ops.
			if(gudok_timer <= 0){
				gudok_timer = gudok_time;
				start_gudok = false;
				call_process = false;
				exsist_decline = true;
				CoreGameController.Instance.view.createCell(SystemBox.buildCallEndData(CoreGameController.Instance.currentServerTime, message_idx), true, true);
				CoreGameController.Instance.current_quest.continueFromMessage(message_idx);
				this.gameObject.SetActive(false);
			}
		}
	}

	public void initAudioCall(AudioClip clip, Texture2D tex2d, int mi){
		CoreGameController.Instance.view.hideFullscreenImage();
		message_idx = mi;
		this.gameObject.SetActive(true);
		start_gudok = false;
		audio_clip = clip;
		// Builds a sprite over the whole texture, pivoted at its centre, at 150 pixels per unit.
		image.sprite = Sprite.Create(tex2d, new Rect(0f, 0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f), 150.0f);
		image.preserveAspect = true;
		CoreGameController.Instance.ui_audiosource.playCall();
	}


	public static Json backgroundInfo(DateTime time, string audioPath, string imagePath, int messageIdx){
		Json info = new Json();
		info.AddField("type", "CallPanel");
		info.AddField("time", time.ToFileTime().ToString());
		Json data = new Json();
		data.AddField("msg_idx", messageIdx);
		data.AddField("audioPath", audioPath);
		data.AddField("imagePath", imagePath);
		info.AddField("data", data);
		return info;
	}

	/// <summary>
	/// Loads the audio first and the image only after the audio arrives, so the panel appears only
	/// when both are ready. A failed load calls no handler, and the panel stays hidden.
	/// </summary>
	public void loadFromBackground(Json info){
		NetworkConnection.Instance.LoadAudioClip(info["audioPath"].str, 
			(clip) => { 
				NetworkConnection.Instance.LoadTexture(info["imagePath"].str, (tex2d) =>{
					message_idx = (int)info["msg_idx"].n;
					CoreGameController.Instance.view.hideFullscreenImage();
					this.gameObject.SetActive(true);
					start_gudok = false;
					audio_clip = clip;
					image.sprite = Sprite.Create(tex2d, new Rect(0f, 0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f), 150.0f);
					image.preserveAspect = true;
					CoreGameController.Instance.ui_audiosource.playCall();
				});
			});
	}

	/// <summary>
	/// Resets the state and the button layout for the next call, without adding a cell or resuming
	/// the quest.
	/// </summary>
	public void clean(){
		call_process = false;
		exsist_decline = false;
		start_gudok = false;
		gudok_timer = 0.0f;
		message_idx = 0;
		CoreGameController.Instance.ui_audiosource.stopCall();
		
		declineBtn.SetActive(true);
		acceptBtn.SetActive(true);
		declineOnlyBtn.SetActive(false);
		this.gameObject.SetActive(false);
	}

	public void hideIfNotAcceptLongTime(){
		if(!call_process && !exsist_decline){
			this.gameObject.SetActive(false);
			CoreGameController.Instance.ui_audiosource.stopCall();
			CoreGameController.Instance.view.createCell(SystemBox.buildCallEndData(CoreGameController.Instance.currentServerTime, message_idx), true, true);
			CoreGameController.Instance.current_quest.continueFromMessage(message_idx);
		}
	}

	public void hideFromBackground(){
		if(!call_process && !exsist_decline){
			this.gameObject.SetActive(false);
			CoreGameController.Instance.ui_audiosource.stopCall();
			CoreGameController.Instance.current_quest.continueFromMessage(message_idx);
		}
	}

	public void acceptCallback(){
		CoreGameController.Instance.ui_audiosource.playButtonClick();
		CoreGameController.Instance.ui_audiosource.stopCall();
		declineBtn.SetActive(false);
		acceptBtn.SetActive(false);
		// Swaps to the lone decline button so the player can cut the call off while the clip
		// plays.
		declineOnlyBtn.SetActive(true);
		call_process = true;
		exsist_decline = false;
		CoreGameController.Instance.message_audiosource.clip = audio_clip;
		CoreGameController.Instance.message_audiosource.Play();
	}

	public void declineCallback(){
		CoreGameController.Instance.ui_audiosource.playButtonClick();
		CoreGameController.Instance.ui_audiosource.stopCall();
		call_process = false;
		exsist_decline = true;
		CoreGameController.Instance.message_audiosource.Stop();
		CoreGameController.Instance.view.createCell(SystemBox.buildCallEndData(CoreGameController.Instance.currentServerTime, message_idx), true, true);
		CoreGameController.Instance.current_quest.continueFromMessage(message_idx);
		this.gameObject.SetActive(false);
	}
}
