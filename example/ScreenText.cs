// The host's part: shows the screen as text, since the stand-in engine draws nothing.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class ScreenText {
	/// <summary>
	/// Active texts and pictures in scene order, one a line; active buttons numbered from 1 with
	/// their labels, sliders numbered apart.
	/// </summary>
	public static string Render(List<Button> buttons, List<Slider> sliders) {
		StringBuilder screen = new StringBuilder();
		foreach (GameObject root in EngineLoop.roots) {
			visit(root, screen, buttons, sliders);
		}
		return screen.ToString();
	}

	static void visit(GameObject go, StringBuilder screen, List<Button> buttons, List<Slider> sliders) {
		if (!go.activeInHierarchy) {
			return;
		}
		Button button = go.GetComponent<Button>();
		Slider slider = go.GetComponent<Slider>();
		if (button != null) {
			buttons.Add(button);
			StringBuilder label = new StringBuilder();
			foreach (Text t in go.GetComponentsInChildren<Text>()) {
				label.Append(t.text + " ");
			}
			screen.AppendLine("[" + buttons.Count + "] " + label + picture(button.image));
			return;
		}
		if (slider != null) {
			sliders.Add(slider);
			screen.AppendLine("<slider " + sliders.Count + ": " + slider.value.ToString("0.0") + " of " + slider.maxValue.ToString("0.0") + ">");
			return;
		}
		Text text = go.GetComponent<Text>();
		if (text != null && text.text != "") {
			screen.AppendLine(text.text);
		}
		string pic = picture(go.GetComponent<Image>());
		if (pic != "") {
			screen.AppendLine(pic);
		}
		foreach (Transform child in go.transform) {
			visit(child.gameObject, screen, buttons, sliders);
		}
	}

	static string picture(Image image) {
		if (image == null || image.sprite == null) {
			return "";
		}
		Sprite s = image.sprite;
		return "(picture " + (s.name != "" ? s.name : s.texture.width + "x" + s.texture.height) + ")";
	}
}
