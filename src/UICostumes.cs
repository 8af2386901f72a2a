/*
 * Builds the outfits screen's costume grid once, on its first enable, and redraws each button's
 * lock and token badge from the Costumes catalogue after every tap. Enabling also brings up the
 * menu stage and places the player's ball on it with its current costume, and disabling hides that
 * stage again. A tap either spends a tier's tokens to unlock a costume or hands an unlocked one to
 * CostumeSelected, then saves and refreshes the token counts.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Outfits screen: one CostumeButton per costume, built from the Costumes catalogue. A locked
/// costume is unlocked for 10 tokens of its tier, an unlocked one is equipped or taken off.
/// </summary>
public class UICostumes : MonoBehaviour
{
	public CostumeButton buttonTemplate;
	public Transform buttonHolder;
	public Vector2 buttonSpacing = new Vector2(220f, 220f);
	public int buttonsPerRow = 4;
	public TextMeshProUGUI commonTokensText;
	public TextMeshProUGUI rareTokensText;
	public TextMeshProUGUI epicTokensText;
	public TextMeshProUGUI costumeText;
	public int unlockPrice = 10;

	private List<CostumeButton> buttons = new List<CostumeButton>();

	void OnEnable()
	{
		// The dressed bunny stands on the menu stage, as on the main menu.
		GameState.Instance.mainMenuScene.SetActive(true);
		GameState.Instance.ResetCharacter(true);
		GameObject ball = GameState.Instance.ball;
		ball.transform.SetParent(GameState.Instance.mainMenuScene.transform, false);
		ball.SetActive(true);
		ball.GetComponent<Ball>().EquipCurrentCostume();
		// Freezing every axis holds the ball still at the spot set next, so physics can't move it
		// off the stage.
		ball.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
		ball.transform.localPosition = new Vector3(0.32f, 0.15f, -1.4f);

		// Buttons are kept after the first build, so later enables only refresh them and don't
		// duplicate the grid.
		if (buttons.Count == 0)
		{
			BuildButtons();
		}
		costumeText.text = string.Empty;
		Refresh();
	}

	void OnDisable()
	{
		// Skipped when no GameState instance exists.
		if (GameState.Instance != null)
		{
			GameState.Instance.mainMenuScene.SetActive(false);
		}
	}

	// Catalogue order is menu order. Each button is named after its costume ("Hat-Cap"), the
	// three "None" entries after their slot ("Eye-None").
	private void BuildButtons()
	{
		List<Costumes.Costume> costumes = GameState.Instance.costumes.costumes;
		for (int i = 0; i < costumes.Count; i++)
		{
			CostumeButton button = Instantiate(buttonTemplate);
			button.transform.SetParent(buttonHolder, false);
			button.gameObject.name = costumes[i].id == 0 ? costumes[i].type + "-None" : costumes[i].name;
			// Grid cells fill rows left to right, using integer division for the row: with 4 per
			// row and 220 spacing, i = 5 sits at (220, -220).
			button.GetComponent<RectTransform>().anchoredPosition = new Vector2(i % buttonsPerRow * buttonSpacing.x, -(i / buttonsPerRow) * buttonSpacing.y);
			button.costumeType = costumes[i].type;
			button.costumeName = costumes[i].name;
			button.costumeDescription = costumes[i].description;
			button.facebook = costumes[i].facebook;
			button.twitter = costumes[i].twitter;
			button.gameObject.SetActive(true);
			buttons.Add(button);
		}
	}

	private void Refresh()
	{
		foreach (CostumeButton button in buttons)
		{
			Costumes.Costume costume = GameState.Instance.costumes.GetCostume(button.costumeName, button.costumeType);
			// Entries with id 0 always count as unlocked, so they never show a token or cost
			// anything.
			bool unlocked = costume.unlocked || costume.id == 0;
			button.SetUnlocked(unlocked);
			// -1 marks an unlocked button with no token; otherwise the tier's enum value picks the
			// badge.
			button.SetToken(unlocked ? -1 : (int)costume.tokenCategory);
		}
		RefreshTokens();
	}

	public void RefreshTokens()
	{
		commonTokensText.text = GameState.commonTokenCount + "/10";
		rareTokensText.text = GameState.rareTokenCount + "/10";
		epicTokensText.text = GameState.epicTokenCount + "/10";
	}

	private static int Tokens(tokenCategory _category)
	{
		// Any tier other than Common or Rare reads the epic count.
		return _category == tokenCategory.Common ? GameState.commonTokenCount : _category == tokenCategory.Rare ? GameState.rareTokenCount : GameState.epicTokenCount;
	}

	/// <summary>
	/// A tap on a costume button (CostumeButton.Pressed).
	/// </summary>
	public void CostumePressed(CostumeButton _button)
	{
		Costumes.Costume costume = GameState.Instance.costumes.GetCostume(_button.costumeName, _button.costumeType);
		GameObject body = GameState.Instance.ball.GetComponent<Ball>().body;
		if (!costume.unlocked && costume.id != 0)
		{
			if (Tokens(costume.tokenCategory) < unlockPrice)
			{
				GameState.Instance.gameUI.ShowDialogue("Not enough tokens", "You need " + unlockPrice + " " + costume.tokenCategory.ToString().ToUpper() + " tokens to unlock " + costume.description + ". Find them in chests and in the shop!");
				// Nothing is spent when the check fails.
				return;
			}
			if (costume.tokenCategory == tokenCategory.Common)
			{
				GameState.commonTokenCount -= unlockPrice;
			}
			else if (costume.tokenCategory == tokenCategory.Rare)
			{
				GameState.rareTokenCount -= unlockPrice;
			}
			else
			{
				GameState.epicTokenCount -= unlockPrice;
			}
			costume.unlocked = true;
			SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiOutfitBoxOpen, Vector3.zero, sfxCategory.UI, sfxPriority.High);
			GameState.Instance.costumes.CostumeSelected(costume.name, costume.type, body, false);
			GameState.Instance.SaveBase();
			GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo>().Refresh();
		}
		else
		{
			SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiOutfitSelect, Vector3.zero, sfxCategory.UI, sfxPriority.High);
			GameState.Instance.costumes.CostumeSelected(costume.name, costume.type, body, true);
		}
		// Reads equipped after CostumeSelected, so the message shows the state that call left.
		costumeText.text = costume.description + (costume.equipped ? " equipped" : " taken off");
		// Redraws every button so a newly unlocked costume drops its token badge and the counts
		// match what was spent.
		Refresh();
	}
}
