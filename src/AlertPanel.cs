/*
 * Shows a modal message with either a yes/no button pair or a single confirm button, and wires the
 * caller's actions to those buttons. Button labels come from CoreGameController's text table. Each
 * init call first clears the earlier listeners, so reusing the panel never stacks old actions, and
 * hideView can close the panel after the chosen action.
 */
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public class AlertPanel : MonoBehaviour
{
	public Text alertText;
	public Text yesText;
	public Text noText;
	public Text onlyYesText;
	public Button yesBtn;
	public Button noBtn;
	public Button onlyYesBtn;

	// Use this for initialization
	void Start ()
	{
		yesText.text = CoreGameController.Instance.texts["yes"].str;
		onlyYesText.text = CoreGameController.Instance.texts["yes"].str;
		noText.text = CoreGameController.Instance.texts["no"].str;

	}

	// Update is called once per frame
	void Update ()
	{

	}

	/// <summary>
	/// A non-null noAction selects the two-button layout; a null one shows only the single button,
	/// bound to yesAction. With withRemove set, hideView is added after the action, so the action
	/// runs first and then the panel plays a click and deactivates.
	/// </summary>
	public void init(string str, UnityAction yesAction, UnityAction noAction, bool withRemove = true){
		yesText.text = CoreGameController.Instance.texts["yes"].str;
		onlyYesText.text = CoreGameController.Instance.texts["yes"].str;
		noText.text = CoreGameController.Instance.texts["no"].str;
		alertText.gameObject.SetActive(true);
		alertText.text = str;
		if(noAction != null){
			onlyYesBtn.gameObject.SetActive(false);
			noBtn.gameObject.SetActive(true);
			noBtn.onClick.RemoveAllListeners();
			noBtn.onClick.AddListener(noAction);
			if(withRemove == true){
				noBtn.onClick.AddListener(hideView);
			}
			yesBtn.gameObject.SetActive(true);
			yesBtn.onClick.RemoveAllListeners();
			yesBtn.onClick.AddListener(yesAction);
			if(withRemove == true){
				yesBtn.onClick.AddListener(hideView);
			}
		}else{
			noBtn.gameObject.SetActive(false);
			yesBtn.gameObject.SetActive(false);
			onlyYesBtn.gameObject.SetActive(true);
			onlyYesBtn.onClick.RemoveAllListeners();
			onlyYesBtn.onClick.AddListener(yesAction);
			if(withRemove == true){
				onlyYesBtn.onClick.AddListener(hideView);
			}
		}
	}

	public void init2(string str, string btn_str, UnityAction yesAction, bool withRemove = true){
		alertText.gameObject.SetActive(true);
		alertText.text = str;
		noBtn.gameObject.SetActive(false);
		yesBtn.gameObject.SetActive(false);
		onlyYesBtn.gameObject.SetActive(true);
		// This custom label lasts only until the next init call, which resets it to the shared yes
		// text.
		onlyYesText.text = btn_str;
		onlyYesBtn.onClick.RemoveAllListeners();
		onlyYesBtn.onClick.AddListener(yesAction);
		if(withRemove == true){
			onlyYesBtn.onClick.AddListener(hideView);
		}
	}

	public void hideView(){
		CoreGameController.Instance.ui_audiosource.playButtonClick();
		this.gameObject.SetActive(false);
	}


}
