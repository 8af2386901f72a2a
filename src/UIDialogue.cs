using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIDialogue : MonoBehaviour {
	
	//basic dialogue script for the game
	
	public TextMeshProUGUI title;
	public TextMeshProUGUI message;
	public GameObject background;
	public GameObject dialogue;
	public GameObject okButton;
	public GameObject buttonsSingle;
	public GameObject buttonsYesNo;
	Color bgcolor;
	Vector3 scale;

	/// <summary>
	/// caches the starting colour and scale so each Show can reset them before animating, otherwise
	/// a repeat show would start from the previous animation's end state.
	/// </summary>
	void Awake() {
		bgcolor = background.GetComponent<Image>().color;
		scale = dialogue.transform.localScale;
	}
	
	//ok button
	public void okClick() {
		gameObject.SetActive(false);
	}
	
	//yes button
	public void yesClick() {
		if (_yesFunction != null) {
			_yesFunction();
		}
		// runs after the callback so the confirm action sees the dialogue still active.
		gameObject.SetActive(false);
	}
	
	//show yes/no dialogue
	FunctionDelegate _yesFunction = null;
	public void Show(FunctionDelegate yesFunction) {
		// null means no confirm action, and yesClick then just closes.
		_yesFunction = yesFunction;
		gameObject.SetActive(true);
		//reset the stuff so that it animates
		background.GetComponent<Image>().color = bgcolor;
		dialogue.transform.localScale = scale;
		//animate in
		StartCoroutine (GameState.Instance.EaseIn (dialogue, 0.3f));
		GameState.Instance.gameUI.PlayDialogueSfx(true);
	}

}
