/*
 * Finds and caches, on first property access, the Button on this object and the first Text in it
 * or its children.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LButton : MonoBehaviour {
	private Button m_button;
	private Text m_text;

	public Button button{
		get{
			if (null == m_button){
				m_button = GetComponent<Button>();
			}
			return m_button;
		}
	}

	public Text text{
		get{
			if (null == m_text){
				m_text = transform.GetComponentInChildren<Text>();
			}
			return m_text;
		}
	}

	void Start () {
	
	}
}
