using System;
using UnityEngine;
using TMPro;

// One slot of the career path: a course hole or a chest. UIMap drives it.
public class MapLevel : MonoBehaviour
{
	public int levelId;
	public bool isChest;
	public bool unlocked;
	public bool active;
	public int chestType;
	public bool chestOpened;
	// Set by UIMap (the dots leading to this slot); not an inspector value.
	[NonSerialized]
	public GameObject[] dots = new GameObject[0];

	public TextMeshPro numberText;
	public GameObject lockedObject;
	public GameObject activeObject;
	public GameObject[] stars = new GameObject[0];
	public GameObject[] chestModels = new GameObject[0];
	public GameObject openedObject;
	public Material dotLockedMaterial;
	public Material dotUnlockedMaterial;

	private TextMeshProUGUI chestTimerText;
	private TextMeshProUGUI chestGemsText;

	void Update()
	{
		if (chestTimerText == null || !active)
		{
			return;
		}
		TimeSpan dif = GameState.Instance.timeOfMainChest - DateTime.UtcNow;
		if (dif.TotalSeconds > 0)
		{
			chestTimerText.text = dif.Hours < 1 ? string.Format("{0}m {1:D2}s", dif.Minutes, dif.Seconds) : string.Format("{0}h {1:D2}m", dif.Hours, dif.Minutes);
			// One gem per started 10 minutes, as the star chest prices it.
			chestGemsText.text = "Open " + Mathf.CeilToInt((float)dif.TotalMinutes / 10);
		}
	}

	public void SetUnlockedAndActive(bool _unlocked, bool _active)
	{
		unlocked = _unlocked;
		active = _active;
		lockedObject.SetActive(!_unlocked);
		activeObject.SetActive(_active);
		for (int i = 0; i < dots.Length; i++)
		{
			SetDotUnlocked(i, _unlocked);
		}
	}

	public void SetNumber(string _number)
	{
		numberText.text = _number;
	}

	public void SetStars(bool _star1, bool _star2, bool _star3)
	{
		bool[] lit = { _star1, _star2, _star3 };
		for (int i = 0; i < stars.Length && i < 3; i++)
		{
			stars[i].SetActive(lit[i]);
		}
	}

	public void SetChestType(int _chestType)
	{
		chestType = _chestType;
		for (int i = 0; i < chestModels.Length; i++)
		{
			chestModels[i].SetActive(i == _chestType && !chestOpened);
		}
	}

	public void SetChestOpened(bool _opened)
	{
		chestOpened = _opened;
		openedObject.SetActive(_opened);
		SetChestType(chestType);
	}

	public void SetDotUnlocked(int _dotIndex, bool _unlocked)
	{
		dots[_dotIndex].GetComponentInChildren<MeshRenderer>().sharedMaterial = _unlocked ? dotUnlockedMaterial : dotLockedMaterial;
	}

	// The path's current chest shows its countdown and skip price in the map's chest bubble.
	public void ActivateChest(TextMeshProUGUI _timerText, TextMeshProUGUI _gemsText)
	{
		chestTimerText = _timerText;
		chestGemsText = _gemsText;
	}
}
