/*
 * Runs the shop dialog, where gems bought through in-app purchases are spent on common, rare and
 * epic tokens. Show fills each gem price from the Android purchase inventory, or shows "N/A"
 * before the inventory has loaded, refreshes the token counts and eases the dialog in. GemsButton
 * only starts a purchase; GemsPurchased takes a zero-based pack index and plays an animation of
 * the gems flying into the info panel's gem icon. TokenButton deducts gems, saves, and animates
 * the token into its counter. Both animations end by refreshing displayed counts, including the
 * costume screen when it is open.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIShop : MonoBehaviour
{

	public GameObject dialogue;
	private Vector3 scale;

	/// <summary>
	/// Parallel arrays indexed by gem pack: button, product id, price label and gem amount must
	/// line up entry for entry, and gemIapPriceText needs at least as many entries as gemIapIds.
	/// </summary>
	public Button[] gemButtons;
	public string[] gemIapIds;
	public TextMeshProUGUI[] gemIapPriceText;
	public int[] gemValues;

	public GameObject gemHolder;
	public TextMeshProUGUI gemCountText;

	public TextMeshProUGUI shopCommonCountText;
	public TextMeshProUGUI shopRareCountText;
	public TextMeshProUGUI shopEpicCountText;

	public GameObject tokenHolder;
	public Image tokenImage;
	public GameObject[] tokenButtons;
	public Image[] tokenImages;
	public Sprite[] tokenSprites;

	public TextMeshProUGUI shopGemsText;

	public void Awake()
	{
		// Stored once so every Show can reset the dialog before easing it in again.
		scale = dialogue.transform.localScale;
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	void Update()
	{
	}

	public void Show()
	{

		RefreshTokens();
		for (int i = 0; i < gemIapIds.Length; i++)
		{
			// Checked for each pack; the labels get the store's localised price string as is.
			if (AndroidInAppPurchaseManager.Client.IsInventoryLoaded)
			{
				gemIapPriceText[i].text = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(gemIapIds[i]).LocalizedPrice;
			}
			else
			{
				gemIapPriceText[i].text = "N/A";
			}
		}

		// Both flying icons start hidden; the coroutines show them only while their animation
		// runs.
		gemHolder.SetActive(false);
		tokenHolder.SetActive(false);

		gameObject.SetActive(true);

		dialogue.transform.localScale = scale;
		StartCoroutine(GameState.Instance.EaseIn(dialogue, 0.3f));
		GameState.Instance.gameUI.PlayDialogueSfx(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);

		// Token counts may have changed while the shop was open, so an open costume screen is
		// brought up to date.
		if (GameState.Instance.gameUI.UICostumes.activeSelf)
		{
			GameState.Instance.gameUI.UICostumes.GetComponent<UICostumes>().RefreshTokens();
		}
	}

	public void GemsButton(int _index)
	{
		// Buttons pass a one-based index, so button 1 buys gemIapIds[0].
		string sku = gemIapIds[_index - 1];
		GameState.Instance.PurchaseItem(sku);
	}

	public void GemsPurchased(int _id)
	{
		// Unlike GemsButton, _id here indexes gemValues and gemButtons directly from zero.
		StartCoroutine(GemCoroutine(_id));
	}

	public IEnumerator GemCoroutine(int _id)
	{
		gemCountText.text = "+" + gemValues[_id];
		gemHolder.SetActive(true);
		SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiRewardGem, Vector3.zero, sfxCategory.UI, sfxPriority.High);
		var mySequence = DOTween.Sequence();

		gemHolder.transform.position = gemButtons[_id].transform.position;
		gemHolder.transform.localScale = Vector3.zero;

		var gemScale = 1f;

		// Timeline: a 0.1 s wait, then a 0.5 s elastic pop to full size ending at 0.6 s, then a
		// 0.5 s hold until 1.1 s. From 1.1 s to 1.4 s the icon moves in X with InCubic, while the
		// inserted tweens move it in Y and shrink it to 0.3 scale over the same span.
		mySequence.PrependInterval(0.1f);
		mySequence.Append(gemHolder.transform.DOScale(gemScale, 0.5f).SetEase(Ease.OutElastic,1f,0f));
		mySequence.AppendInterval(0.5f);
		float moveDuration = 0.3f;
		mySequence.Append(gemHolder.transform.DOMoveX(GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo>().gemImage.transform.position.x, moveDuration).SetEase(Ease.InCubic));
		mySequence.Insert(1.1f, gemHolder.transform.DOMoveY(GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo>().gemImage.transform.position.y, moveDuration));
		mySequence.Insert(1.1f, gemHolder.transform.DOScale(gemScale * 0.3f, moveDuration).SetEase(Ease.OutCubic));

		// Counters update only after the icon lands, so the new total appears as it arrives.
		yield return mySequence.WaitForCompletion();
		gemHolder.SetActive(false);
		GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo>().Refresh();
		shopGemsText.text = GameState.gemsCount.ToString();
		yield return null;
	}

	public void TokenButton(int _index)
	{
		// Costs are 1, 2 and 4 gems for indices 0, 1 and 2. A purchase goes through only when the
		// balance covers it; with 3 gems, index 2 changes nothing but still refreshes the labels
		// below.
		if (_index == 0 && GameState.gemsCount >= 1)
		{
			GameState.commonTokenCount++;
			GameState.gemsCount -= 1;
			// Saved immediately, before the animation starts, so the new counts are stored even if
			// the dialog closes mid-flight.
			GameState.Instance.SaveBase();
			StartCoroutine(TokenCoroutine(_index));
		}
		else if (_index == 1 && GameState.gemsCount >= 2)
		{
			GameState.rareTokenCount++;
			GameState.gemsCount -= 2;
			GameState.Instance.SaveBase();
			StartCoroutine(TokenCoroutine(_index));
		}
		else if (_index == 2 && GameState.gemsCount >= 4)
		{
			GameState.epicTokenCount++;
			GameState.gemsCount -= 4;
			GameState.Instance.SaveBase();
			StartCoroutine(TokenCoroutine(_index));
		}
		// Runs whether or not a token was bought.
		if (GameState.Instance.gameUI.UIInfo.activeSelf)
		{
			GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo>().Refresh();
		}
		shopGemsText.text = GameState.gemsCount.ToString();
	}

	public IEnumerator TokenCoroutine(int _id)
	{
		// tokenSprites, tokenButtons and tokenImages are all indexed by the same token type as
		// TokenButton's index.
		tokenImage.sprite = tokenSprites[_id];
		tokenHolder.SetActive(true);
		SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiRewardGem, Vector3.zero, sfxCategory.UI, sfxPriority.High);
		var mySequence = DOTween.Sequence();

		tokenHolder.transform.position = tokenButtons[_id].transform.position;
		tokenHolder.transform.localScale = Vector3.zero;

		var tokenScale = 1f;

		mySequence.PrependInterval(0.1f);
		mySequence.Append(tokenHolder.transform.DOScale(tokenScale, 0.5f).SetEase(Ease.OutElastic, 1f, 0f));
		mySequence.AppendInterval(0.5f);
		float moveDuration = 0.3f;
		mySequence.Append(tokenHolder.transform.DOMoveX(tokenImages[_id].transform.position.x, moveDuration).SetEase(Ease.InCubic));
		mySequence.Insert(1.1f, tokenHolder.transform.DOMoveY(tokenImages[_id].transform.position.y, moveDuration));
		mySequence.Insert(1.1f, tokenHolder.transform.DOScale(tokenScale * 0.3f, moveDuration).SetEase(Ease.OutCubic));
		yield return mySequence.WaitForCompletion();
		tokenHolder.SetActive(false);
		RefreshTokens();
		if (GameState.Instance.gameUI.UICostumes.activeSelf)
		{
			GameState.Instance.gameUI.UICostumes.GetComponent<UICostumes>().RefreshTokens();
		}
		yield return null;
	}

	public void RefreshTokens()
	{
		// The "/10" is fixed text; the counts themselves are not limited here.
		shopCommonCountText.text = GameState.commonTokenCount + "/10";
		shopRareCountText.text = GameState.rareTokenCount + "/10";
		shopEpicCountText.text = GameState.epicTokenCount + "/10";
		shopGemsText.text = GameState.gemsCount.ToString();
	}

}
