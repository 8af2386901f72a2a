/*
 * Writes the GameState gem count and the star and three token counts into the header labels, with
 * stars shown against 12 and tokens against 10, each time the object is enabled or Refresh is
 * called.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Header bar with the player's gems, stars and outfit tokens.
/// </summary>
public class UIInfo : MonoBehaviour
{
	public GameObject gemImage;
	public TextMeshProUGUI gemsText;
	public TextMeshProUGUI starsText;
	public TextMeshProUGUI commonTokensText;
	public TextMeshProUGUI rareTokensText;
	public TextMeshProUGUI epicTokensText;

	void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		gemsText.text = GameState.gemsCount.ToString();
		starsText.text = GameState.starsCount + "/12";
		commonTokensText.text = GameState.commonTokenCount + "/10";
		rareTokensText.text = GameState.rareTokenCount + "/10";
		epicTokensText.text = GameState.epicTokenCount + "/10";
	}
}
