/*
 * Runs a name-change dialog backed by the shared GameState. Awake caches the background color and
 * dialog scale, and each Show restores them before easing the dialog in. Show uses the stored name
 * "None" to choose a first-time prompt. Change sends the field text to a GameState coroutine, and
 * NameChanged refreshes the label, confirms and hides.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using TMPro;

public class UIChangeName : MonoBehaviour
{
	public GameObject background;
	public GameObject dialogue;
	public TextMeshProUGUI currentNameText;
	Color bgcolor;
	Vector3 scale;
	public TMP_InputField nameField;
	void Awake() {
		bgcolor = background.GetComponent<Image>().color;
		scale = dialogue.transform.localScale;
	}
	public void Show() {
		if(GameState.Instance.playerName.Equals("None")) {
			currentNameText.text = "What's your name?";
		} else {
			currentNameText.text = "Current name: "+GameState.Instance.playerName;
		}
		gameObject.SetActive(true);
		background.GetComponent<Image>().color = bgcolor;
		dialogue.transform.localScale = scale;
		StartCoroutine(GameState.Instance.EaseIn(dialogue, 0.3f));
		GameState.Instance.gameUI.PlayDialogueSfx(true);
	}
	public void Hide() {
		GameState.Instance.mixController.setParameterValue("paused", 0.0f);
		gameObject.SetActive(false);
	}
	public void NameInputOnSelected(string _text) {
		// Clears the field whenever it is selected, so earlier text is dropped.
		nameField.text = string.Empty;
	}

	public void Change() {
		// Passes the text unchecked, even when empty.
		string newName = nameField.text;
		StartCoroutine(GameState.Instance.ChangePlayerNameCoroutine(newName, true));
	}

	public void NameChanged(){
		currentNameText.text = "Current name: "+GameState.Instance.playerName;
		GameState.Instance.gameUI.ShowDialogue("Name Changed!","Your new name is "+GameState.Instance.playerName);
		Hide();
	}
}
