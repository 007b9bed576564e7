/*
 * Drives the chat screen. It feeds message cells to the table view, animates a typing indicator,
 * keeps the list scrolled to the newest row and builds answer buttons on the triggers panel. Rows
 * live in m_RowsData under the row index the table view hands out. createCell adds them, the table
 * asks GetCellForRowInTableView for each row, and RemoveCell or Clear drop them again. Update ties
 * autoscroll, the delayed snap to the bottom and the dot animation together each frame.
 * showVideoScreen must run before startVideo, since it stores the callback that startVideo passes
 * on.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DL;
using System;
using System.Collections.Generic;

public class GameView : MonoBehaviour, ITableSourceHandler {
	public Image splashScreen;

	public GameObject blackScreen;
	public GameObject videoScreen;

	public GameObject topPanel;
	public CallPanel call_panel;
	public SettingsPanel settings_panel;
	public AlertPanel alert_panel;
	public Image pauseImage;
	public Image playImage;
	public GameObject[] banners;
	public Image avatar;
	public Text nickName;
	public Text netStatus;
	public Text writeLineText;
	public Text pointsText;

	public TextBox textBoxPrefab;
	public TextBox playerTextBoxPrefab;
	public SystemBox systemBoxPrefab;
	public AudioBox audioBoxPrefab;
	public VideoBox videoBoxPrefab;
	public ImageBox imageBoxPrefab;
	public UrlBox urlBoxPrefab;
	public GameObject triggerButtonPrefab;

	public Image fullscreenImage;

	public RectTransform rectTransform;
	public TableView m_tableView;
	/// <summary>
	/// Row data keyed by the index returned from m_tableView.createRow; each entry's "type" string
	/// selects both the cell prefab and its reuse pool.
	/// </summary>
	Dictionary<int, Json> m_RowsData;
	public GameObject triggersPanel;

	public Text answersText;
	/// <summary>
	/// Length in seconds of one full cycle of the typing dots; writeLineTimer counts down from it
	/// to zero and then starts over.
	/// </summary>
	float writeLineTime = 1f; 
	float writeLineTimer = 1f;
	float repositionTime = 0.2f;
	/// <summary>
	/// Seconds left before the list snaps to the bottom; zero means no snap is pending. Each
	/// request resets it to repositionTime (0.2 s) instead of adding to it.
	/// </summary>
	float needReposition;

	//autoscroll
	public bool isEnabledAutoscroll = false;

	Action videoComplition;

	/// <summary>
	/// initText runs first because the splash sprite name below reads texts["local"]; the row
	/// dictionary is created here so it exists before any Start.
	/// </summary>
	void Awake ()
	{
		Singleton<CoreGameController>.Instance.initText();
		Singleton<CoreGameController>.Instance.view = this;
		m_RowsData = new Dictionary<int, Json>();
		splashScreen.gameObject.SetActive(true);
		videoScreen.SetActive(false);
		// The sprite is loaded from Resources by a fixed prefix plus the locale string, so each
		// locale needs its own sprite asset; Resources.Load gives null when none matches.
		splashScreen.sprite = Resources.Load<Sprite>("2048x1152_" + Singleton<CoreGameController>.Instance.texts["local"].str);
	}

	void Start () {
		fullscreenImage.transform.parent.gameObject.SetActive(false);

		nickName.text = Singleton<CoreGameController>.Instance.texts["name"].str;
		answersText.text = Singleton<CoreGameController>.Instance.texts["answers"].str;
		topPanel.SetActive(false);
		// Registers this object as the table's cell source while the table itself is still hidden.
		m_tableView.sourceData = this;
		m_tableView.gameObject.SetActive(false);
	}

	public void setActiveFlagForBanner(bool flag){
		for (int i = 0; i < banners.Length; ++i) {
			banners [i].SetActive (flag);
		}
	}

	/// <summary>
	/// Looks the row up in m_RowsData (a row with no entry throws KeyNotFoundException) and
	/// branches on its "type" string. Each branch first asks the table for a spare cell whose reuse
	/// identifier is that same string, and only instantiates the prefab when none is free, tagging
	/// the new cell so it returns to the same pool. The cell is then filled from the row's Json. A
	/// type that matches no branch returns null.
	/// </summary>
	public TableViewCell GetCellForRowInTableView(TableView tableView, int row) {
		Json data = m_RowsData[row];

		if (data["type"].str == "TextBoxLeft") {
			TextBox tb = tableView.GetReusableCell(data["type"].str) as TextBox;

			if (null == tb) {
				tb = GameObject.Instantiate(textBoxPrefab);
				tb.reusableIdentifier = data["type"].str;
			}
			tb.initFromData(data);

			return tb;
		}
		else if (data["type"].str == "TextBoxRight") {
			// TextBoxLeft and TextBoxRight share the TextBox class but use different prefabs;
			// keying reuse by the type string keeps a left bubble from being recycled as a right
			// one.
			TextBox tb = tableView.GetReusableCell(data["type"].str) as TextBox;
			
			if (null == tb) {
				tb = GameObject.Instantiate(playerTextBoxPrefab);
				tb.reusableIdentifier = data["type"].str;
			}
			tb.initFromData(data);
			
			return tb;
		}
		else if (data["type"].str == "SystemBox") {
			SystemBox sB = tableView.GetReusableCell(data["type"].str) as SystemBox;
			
			if (null == sB) {
				sB = GameObject.Instantiate(systemBoxPrefab);
				sB.reusableIdentifier = data["type"].str;
			}
			sB.initFromData(data);
			
			return sB;
		}
		else if (data["type"].str == "AudioBox") {
			AudioBox ab = tableView.GetReusableCell(data["type"].str) as AudioBox;
			
			if (null == ab) {
				ab = GameObject.Instantiate(audioBoxPrefab);
				ab.reusableIdentifier = data["type"].str;
			}
			ab.initFromData(data);
			
			return ab;
		}
		else if (data["type"].str == "ImageBox") {
			ImageBox ib = tableView.GetReusableCell(data["type"].str) as ImageBox;
			
			if (null == ib) {
				ib = GameObject.Instantiate(imageBoxPrefab);
				ib.reusableIdentifier = data["type"].str;
			}
			ib.initFromData(data);
			
			return ib;
		}
		else if (data["type"].str == "UrlBox") {
			UrlBox ub = tableView.GetReusableCell(data["type"].str) as UrlBox;
			
			if (null == ub) {
				ub = GameObject.Instantiate(urlBoxPrefab);
				ub.reusableIdentifier = data["type"].str;
			}
			ub.initFromData(data);
			
			return ub;
		}
		else if (data["type"].str == "VideoBox") {
			VideoBox vb = tableView.GetReusableCell(data["type"].str) as VideoBox;
			
			if (null == vb) {
				vb = GameObject.Instantiate(videoBoxPrefab);
				vb.reusableIdentifier = data["type"].str;
			}
			vb.initFromData(data);
			
			return vb;
		}

		return null;
	}

	/// <summary>
	/// Table view callback that keeps m_RowsData in step when the table drops a row.
	/// </summary>
	public void RemoveCell(TableView tableView, int row){
		m_RowsData.Remove (row);
	}

	public void Clear(TableView tableView){
		m_RowsData.Clear ();
	}

	/// <summary>
	/// The table view allocates the row index and the Json is stored under it; Dictionary.Add
	/// throws if that index is already present. With needSave the row is also appended to the quest
	/// progress, saved, and announced with a sound.
	/// </summary>
	public void createCell(Json data, bool needSave, bool isDeferred) {
		int row = m_tableView.createRow(isDeferred);
		m_RowsData.Add(row,data);
		if (needSave) {
			Singleton<CoreGameController>.Instance.current_quest.quest_progress.Add(data); 
			Singleton<CoreGameController>.Instance.saveProgress ();
			Singleton<CoreGameController>.Instance.ui_audiosource.playPushMessage ();
		}
		// A TextBoxRight row jumps the list to the bottom (normalized y of 0) and turns autoscroll
		// on, regardless of where the user had scrolled.
		if (data["type"].str == "TextBoxRight") {
			m_tableView.scroll.normalizedPosition = new Vector2(0f, 0f);
			isEnabledAutoscroll = true;
		}
		m_tableView.RebuildData();

		// The snap is scheduled only while autoscroll is on, so incoming rows do not pull down a
		// list that Update has marked as scrolled away from the bottom.
		if (isEnabledAutoscroll) {
			needReposition = repositionTime;
		}
	}

	public void showWriteLine(){
		writeLineText.gameObject.SetActive (true);
		netStatus.text = Singleton<CoreGameController>.Instance.texts["online"].str;
		if (isEnabledAutoscroll) {
			needReposition = repositionTime;
		}
	}

	public void hideWriteLine(){
		writeLineText.gameObject.SetActive (false);
	}

	/// <summary>
	/// SetParent keeps world scale by default, so local scale is reset to 1 afterwards. Backslashes
	/// are stripped from the label. Listeners run in the order added, so with withRemove the given
	/// action runs first and then every non-persistent button is destroyed. answersText is moved to
	/// sibling index 0 so it stays first among the panel's children.
	/// </summary>
	public void createTriggerButton(string str, UnityAction action, bool withRemove = true){
		GameObject obj = GameObject.Instantiate (triggerButtonPrefab, m_tableView.transform.position, m_tableView.transform.rotation);
		RectTransform rT = obj.GetComponent<RectTransform> ();
		rT.SetParent (triggersPanel.transform);
		rT.localScale = new Vector3 (1, 1, 1);
		needReposition = repositionTime;

		LButton l_btn = obj.GetComponent<LButton> ();
		l_btn.text.text = str.Replace ("\\", "");
		l_btn.button.onClick.AddListener (action);
		if (withRemove) {
			l_btn.button.onClick.AddListener (removeAllTriggerButtons);
		}
		answersText.rectTransform.SetSiblingIndex (0);
	}

	/// <summary>
	/// Unity's Destroy takes effect at the end of the frame, so until then the children still exist
	/// and isEmptyTriggersPanel still counts them.
	/// </summary>
	public void removeAllTriggerButtons(){
		foreach (Transform child in triggersPanel.transform) {
			if (child.tag != "persistentObject"){
				Destroy (child.gameObject);
			}
		}
	}

	/// <summary>
	/// Counts only children not tagged persistentObject; LogickBlock.show calls this to avoid
	/// queueing answer buttons while some are still present.
	/// </summary>
	public bool isEmptyTriggersPanel(){
		int i = 0;
		foreach (Transform child in triggersPanel.transform) {
			if (child.tag != "persistentObject"){
				++i;
			}
		}
		if (i == 0) {
			return true;
		} else {
			return false;
		}
	}

	public void removeAllMessages(){
		m_tableView.clear();
	}

	void Update(){
		if (writeLineText.gameObject.activeSelf) {
			// The dots grow as writeLineTimer falls through quarters of writeLineTime: above 0.75
			// s no dots, from 0.5 s one, from 0.25 s two, below that three. With the default 1 s
			// cycle, a timer of 0.6 s shows one dot. The != checks skip rewriting text that
			// already matches.
			if (writeLineTimer > writeLineTime * 3 / 4 && pointsText.text != "") {
				pointsText.text = "";
			} else if (writeLineTimer >= writeLineTime * 2 / 4 && writeLineTimer < writeLineTime * 3 / 4 && pointsText.text != ".") {
				pointsText.text = ".";
			} else if (writeLineTimer >= writeLineTime * 1 / 4 && writeLineTimer < writeLineTime * 2 / 4 && pointsText.text != "..") {
				pointsText.text = "..";
			} else if (writeLineTimer >= 0 && writeLineTimer < writeLineTime * 1 / 4 && pointsText.text != "...") {
				pointsText.text = "...";
			}
			writeLineTimer -= Time.deltaTime;
			if (writeLineTimer <= 0) {
				writeLineTimer = writeLineTime;
			}
		}

		// Autoscroll follows the scroll position: normalized y times the content height is
		// compared with 20% of this view's height. Example: a view 1000 high gives a limit of 200;
		// content 3000 high at y 0.05 gives 150, so autoscroll turns on, while at y 0.1 (300) it
		// turns off.
		if (m_tableView.scroll.normalizedPosition.y *  m_tableView.scroll.content.rect.size.y <= 0.2f * rectTransform.sizeDelta.y && !isEnabledAutoscroll) {
			isEnabledAutoscroll = true;
		} else if (m_tableView.scroll.normalizedPosition.y *  m_tableView.scroll.content.rect.size.y > 0.2f * rectTransform.sizeDelta.y && isEnabledAutoscroll) {
			isEnabledAutoscroll = false;
		}
			
		// The snap countdown only advances while vertical scroll velocity is under 0.01, so a drag
		// or fling in progress holds it back; on reaching zero the list jumps to the bottom and
		// autoscroll is switched on.
		if (needReposition > 0){
			if (Mathf.Abs (m_tableView.scroll.velocity.y) < 0.01f) {
				needReposition -= Time.deltaTime;
				if (needReposition <= 0) {
					needReposition = 0;
					m_tableView.scroll.normalizedPosition = new Vector2 (0, 0);
					isEnabledAutoscroll = true;
				}
			}
		}

		// The final flag is pushed to the table view every frame, after all the changes above.
		m_tableView.changeAutoscroll (isEnabledAutoscroll);

		if (triggersPanel.activeSelf) {
			// Goes through the controller's view, which Awake set to this object; the online text
			// is rewritten every frame while the panel is active.
			Singleton<CoreGameController>.Instance.view.netStatus.text = Singleton<CoreGameController>.Instance.texts["online"].str;
		}
	}

	public void hideFullscreenImage(){
		// The sprite is cleared as well as hidden, so reopening the viewer shows nothing until a
		// new sprite is assigned.
		fullscreenImage.sprite = null;
		fullscreenImage.transform.parent.gameObject.SetActive(false);
	}

	public void openSettingsPanel(){
		Singleton<CoreGameController>.Instance.ui_audiosource.playButtonClick ();
		settings_panel.gameObject.SetActive (true);
		settings_panel.block.SetActive (false);
	}

	public void openAlertPanel(string str, UnityAction yesAction, UnityAction noAction = null, bool withRemove = true){
		alert_panel.gameObject.SetActive (true);
		alert_panel.init (str, yesAction, noAction, withRemove);
	}

	public void openAlertPanel2(string str, string btn_str, UnityAction yesAction, bool withRemove = true){
		alert_panel.gameObject.SetActive (true);
		alert_panel.init2 (str, btn_str, yesAction, withRemove);
	}

	/// <summary>
	/// Stores the callback for startVideo, hides the banner, stops ambient sound and sets
	/// isLockCall, then requests landscape; the black and video screens appear only when
	/// changeOrientation finishes.
	/// </summary>
	public void showVideoScreen(Action complition){
		videoComplition = complition;

		Singleton<CoreGameController>.Instance.ad.hideBanner();
		Singleton<CoreGameController>.Instance.ambient_sound.Stop ();
		Singleton<CoreGameController>.Instance.isLockCall = true;
		StartCoroutine(changeOrientation(()=>{
			blackScreen.SetActive(true);
			videoScreen.SetActive(true);
		}));
	}

	/// <summary>
	/// Hands the stored callback to the controller's playVideo and hides both screens; called
	/// before showVideoScreen, it passes null.
	/// </summary>
	public void startVideo(){
		Singleton<CoreGameController>.Instance.playVideo(videoComplition);
		blackScreen.SetActive (false);
		videoScreen.SetActive (false);
	}

	/// <summary>
	/// The callback runs only after four frame ends have passed since the orientation request, not
	/// in the frame the request was made.
	/// </summary>
	IEnumerator changeOrientation(Action complition){
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		complition();
	}
}
