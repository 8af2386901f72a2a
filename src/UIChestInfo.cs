using System;
using UnityEngine;
using TMPro;

/// <summary>
/// Chest dialog over the map: the wait left on a timed chest and its open-now price in gems, or
/// the ad that opens the free chest.
/// </summary>
public class UIChestInfo : MonoBehaviour
{
	public GameObject dialogue;
	public TextMeshProUGUI titleText;
	public TextMeshProUGUI timerText;
	public TextMeshProUGUI priceText;
	public GameObject openButton;
	public GameObject adButton;

	private int chestType;
	private int chestMode;
	private DateTime readyAt;
	private Vector3 scale;

	void Awake()
	{
		scale = dialogue.transform.localScale;
	}

	/// <summary>
	/// _mode is 0 for the path chest, 1 for the star chest and 2 for the free chest.
	/// </summary>
	public void Show(int _type, int _mode, DateTime _readyAt)
	{
		chestType = _type;
		chestMode = _mode;
		readyAt = _readyAt;
		string[] kinds = { "Common", "Rare", "Epic" };
		string[] modes = { " Chest", " Star Chest", " Free Chest" };
		titleText.text = kinds[Mathf.Clamp(_type, 0, 2)] + modes[Mathf.Clamp(_mode, 0, 2)];
		openButton.SetActive(_mode != 2);
		adButton.SetActive(_mode == 2);
		gameObject.SetActive(true);
		Update();
		dialogue.transform.localScale = scale;
		StartCoroutine(GameState.Instance.EaseIn(dialogue, 0.3f));
		GameState.Instance.gameUI.PlayDialogueSfx(true);
	}

	// One gem per started 10 minutes left: 25 minutes cost 3.
	private int Price()
	{
		return Mathf.Max(0, Mathf.CeilToInt((float)(readyAt - DateTime.UtcNow).TotalMinutes / 10f));
	}

	void Update()
	{
		TimeSpan span = readyAt - DateTime.UtcNow;
		if (chestMode == 2)
		{
			timerText.text = "Watch an ad to open it!";
		}
		else if (span.TotalSeconds > 0)
		{
			timerText.text = "Ready in " + string.Format("{0:D2}h {1:D2}m {2:D2}s", (int)span.TotalHours, span.Minutes, span.Seconds);
		}
		else
		{
			timerText.text = "Ready!";
		}
		priceText.text = chestMode == 2 ? string.Empty : Price() > 0 ? "Open now for " + Price() : "Open";
	}

	public void OpenButton()
	{
		int price = Price();
		if (GameState.gemsCount < price)
		{
			GameState.Instance.gameUI.ShowDialogue("Not enough Gems", "You need " + price + " gems to open this chest now.");
			return;
		}
		GameState.gemsCount -= price;
		GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo>().Refresh();
		if (chestMode == 0)
		{
			GameState.Instance.timeOfMainChest = DateTime.UtcNow;
			GameState.Instance.WriteTimestamp("unbiasedmain", GameState.Instance.timeOfMainChest);
			TrackManager.Instance.DownloadNewPack(GameState.Instance.gameUI.UIEditorMenu.GetComponent<UIEditorMenu>().downloadInfoText, false);
		}
		else if (chestMode == 1)
		{
			GameState.Instance.timeOfStarsChest = DateTime.UtcNow;
			GameState.Instance.WriteTimestamp("unbiasedstar", GameState.Instance.timeOfStarsChest);
		}
		GameState.Instance.SaveBase();
		GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().OpenChest(chestType, chestMode);
	}

	// The ad panel calls GameState.AdFinished when it closes, which opens the free chest.
	public void AdButton()
	{
		gameObject.SetActive(false);
		GameState.Instance.gameUI.UIDebugAd.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
