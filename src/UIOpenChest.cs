/*
 * Runs the chest-opening screen: a 3D chest is spawned, the first call to Open lifts the lid and
 * reveals a reward, and each later call reveals one more until itemsCount rewards have been shown.
 * After that, one final call saves and leaves for the map or the tournament screen. OnEnable shows
 * the shared main menu scene and calls Init, which calls Show to reset the counters and spawn the
 * chest prefab. Three flags keep Open from starting a new step while the lid or a reward card is
 * still animating: chestOpening, chestOpened and itemOpening. Every reward is applied to GameState
 * at the moment it is revealed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using TMPro;

public class UIOpenChest : MonoBehaviour
{
	/// <summary>
	/// Total rewards in this chest. It is set from outside before the screen is enabled and is only
	/// read here.
	/// </summary>
	public int itemsCount = 0;
	/// <summary>
	/// Rewards revealed so far. It is incremented at the start of each GetItemCoroutine, before
	/// that reward animates.
	/// </summary>
	public int itemsOpened = 0;
	public int chestType = -1; //common, rare, epic
	public int chestMode = 0; //normal ; star; ads; tournament
	public Button chestButton;
	public GameObject chestLid;
    public GameObject chestModel;
	/// <summary>
	/// True only while OpenCoroutine is rotating the lid. Open ignores every call while it is set.
	/// </summary>
	private bool chestOpening = false;
	/// <summary>
	/// True from the start of a reward reveal until its flip animation ends. This stops a second
	/// reveal from overlapping the first.
	/// </summary>
	private bool itemOpening = false;
	private bool chestOpened = false;
	public TextMeshProUGUI countText;
	public GameObject countHolder;
    public GameObject itemHolder;
    public GameObject decorationHolder;
    public GameObject itemDescriptionHolder;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemCategoryText;
    public TextMeshProUGUI itemCountText;
	public Image itemImage;
    public GameObject itemFillCountHolder;
    public TextMeshProUGUI itemFillCountText;
    public Image itemFillImage;
    public TextMeshProUGUI itemCardNameText;
	public Sprite[] tokenSprites;
	public Sprite emptySprite;
    public Sprite gemSprite;
    public GameObject tapToOpenText;
    public GameObject itemBgEffect;
	/// <summary>
	/// Zero-based index of the next reward passed to GetItemFromChest. It is reset in Show and
	/// incremented once per reveal.
	/// </summary>
	private int itemCounter = 0;
	/// <summary>
	/// The chest's spawned scale, captured in Show. Every bump tween shrinks from this value and
	/// returns to it.
	/// </summary>
	private Vector3 chestScale = Vector3.zero;
    private float lastBumpTime = 0.0f;

    /// <summary>
    /// Sum of all token counts handed out by this chest so far. It is fed back into
    /// GetItemFromChest for each later reward.
    /// </summary>
    private int tokensCount;
	
	private void Init ()
	{
		chestButton.enabled = true;
        tapToOpenText.SetActive(false);
        Show();
	}
	
	/// <summary>
	/// Does nothing while chestType is -1, so the screen is neither populated nor activated until a
	/// type has been set.
	/// </summary>
	public void Show ()
	{
		if (chestType > -1) {
			itemCounter = 0;
			itemsOpened = 0;
            tokensCount = 0;
			countHolder.SetActive(true);
			itemHolder.SetActive(false);
            itemDescriptionHolder.SetActive(false);
            itemBgEffect.SetActive(false);
			chestOpening = false;
			chestOpened = false;
            // The prefab name is one-based, so chestType 0 loads "Chest01" and chestType 2 loads
            // "Chest03". A chest left from an earlier Show (the activation below reruns Show) goes
            // first, so it is not orphaned.
            if (chestModel != null)
            {
                DestroyImmediate(chestModel);
            }
            chestModel = Instantiate(Resources.Load(GameState.prefabsPath + "Chest0" + (chestType + 1).ToString()), Vector3.zero, Quaternion.Euler(0.0f, 0, 0)) as GameObject;
            // The lid is the prefab's Chest hinge. Its rotation is reset to closed because
            // OpenCoroutine later swings it to 150 degrees.
            chestLid = chestModel.GetComponent<Chest>().hinge;
            chestLid.transform.localRotation = Quaternion.identity;
            // Parenting with worldPositionStays false makes the position and rotation set next
            // local to the main menu scene.
            chestModel.transform.SetParent(GameState.Instance.mainMenuScene.transform, false);
			chestModel.SetActive(true);
            chestModel.transform.localPosition = new Vector3(0.32f, -0.01f, -1.4f);
            chestModel.transform.localRotation = Quaternion.Euler(0, 20.0f, 0) ;
            chestScale = chestModel.transform.localScale;
            countText.text = itemsCount.ToString();
			// When Show is called from OnEnable, the object is already active, so this line has no
			// effect on that path.
			gameObject.SetActive(true);
            tapToOpenText.SetActive(true);
        }
	}

	void Update ()
	{
		// While the chest is still unopened, it bumps every 1.5 seconds. Each bump shrinks to 80%
		// in 0.1 s and springs back over 0.5 s, so 0.6 s in total, and bumps never overlap.
		// Because lastBumpTime starts at 0, the first bump fires once Time.time passes 1.5.
		if (!chestOpened && !chestOpening) {
            if(Time.time - lastBumpTime > 1.5f)
            {
                lastBumpTime = Time.time;
                Sequence mySequence = DOTween.Sequence();
                mySequence.Append(chestModel.transform.DOScale(chestScale * 0.8f, 0.1f));
                mySequence.Append(chestModel.transform.DOScale(chestScale, 0.5f).SetEase(Ease.OutElastic));
            }
		}
	}
	
	public void OnEnable ()
	{
        // The chest model lives under this scene, so the scene has to be visible before Show
        // spawns the chest into it.
        GameState.Instance.mainMenuScene.SetActive(true);
        Init();
	}
	
	void OnDisable ()
	{
        // The GameState null check lets this method run while objects are being torn down, for
        // example at shutdown.
        if (GameState.Instance != null)
        {
            GameState.Instance.mainMenuScene.SetActive(false);
        }

        if (chestModel != null)
        {
            DestroyImmediate(chestModel);
        }

        gameObject.SetActive(false);
    }

	/// <summary>
	/// Called repeatedly, each call advances the screen one step. The first call opens the chest,
	/// later calls reveal the next reward, and the call after the last reward finishes and leaves.
	/// </summary>
	public void Open ()
	{
		if (!chestOpening) {
            itemBgEffect.SetActive(false);
			if (!chestOpened) {
                tapToOpenText.SetActive(false);
				// Mode effects are applied on the first call, before any reward is shown. Mode 0
				// marks the path chest opened in both GameState and UIMap, mode 1 resets the star
				// count, and mode 3 claims the tournament prize and requests a new tournament.
				// Mode 2 changes nothing here.
				if (chestMode == 0) {
					GameState.pathChestOpened = true;
					GameState.Instance.gameUI.UIMap.GetComponent<UIMap> ().chestOpened = true;
				} else if (chestMode == 1) {
					GameState.starsCount = 0;
				} else if (chestMode == 3) {
					GameState.tournamentPrizeClaimed = true;
					TrackManager.Instance.GetNewTournament ();
				}
				// Both coroutines start in the same frame, so the lid opening and the first reward
				// reveal play together.
				StartCoroutine (OpenCoroutine ());
				StartCoroutine (GetItemCoroutine ());
			} else {
				if (itemsOpened < itemsCount) {
					if (!itemOpening) {
						StartCoroutine (GetItemCoroutine ());
					}
				} else {
					if (chestMode == 0) {

					} else if (chestMode == 1) {
						// Random.Range with int bounds excludes the maximum, so the next star or
						// ads chest type is always 0 or 1, never 2.
						GameState.starChestType = Random.Range (0, 2);
					} else if (chestMode == 2) {
						GameState.adsChestType = Random.Range (0, 2);
						// The next ads chest becomes available 240 minutes from now. The
						// notification delay is the remaining time in minutes, which is just under
						// 240.
						GameState.Instance.timeOfAdsChest = System.DateTime.UtcNow.AddMinutes(240);
						GameState.Instance.WriteTimestamp("unbiasedads", GameState.Instance.timeOfAdsChest);
						GameState.Instance.SetChestNotification((float)(GameState.Instance.timeOfAdsChest - System.DateTime.UtcNow).TotalMinutes);
					}else if (chestMode == 3) {

					}
					GameState.Instance.SaveBase ();
					GameState.Instance.gameUI.UIInfo.GetComponent<UIInfo> ().Refresh ();
					// A tournament chest returns to the tournament screen, and every other mode
					// returns to the map.
					if (chestMode == 3) {
						GameState.Instance.gameUI.ChangeState (gameState.Tournament);
					} else {
						GameState.Instance.gameUI.ChangeState (gameState.Map);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reveals one reward. It fetches the reward, applies it to GameState, fills the card, then
	/// flips the card out from the chest position. The chest button stays disabled until the flip
	/// ends.
	/// </summary>
	IEnumerator GetItemCoroutine ()
	{
		itemOpening = true;
		chestButton.enabled = false;
		itemsOpened++;
		// The badge shows how many rewards are left after this one. With itemsCount 3, the first
		// reveal shows 2, the second shows 1, and the third hides the badge.
		if (itemsCount - itemsOpened > 0) {
            countText.text = (itemsCount - itemsOpened).ToString();
		} else {
			countHolder.SetActive(false);
		}
		itemHolder.SetActive(true);
        itemDescriptionHolder.SetActive(true);
        // The description starts at zero scale and pops in later through the delayed tween below.
        itemDescriptionHolder.transform.localScale = Vector3.zero;
		itemHolder.transform.position = Vector3.zero;
		itemHolder.transform.localScale = Vector3.one * 0.2f;
        int itemType;
        int count;
        int itemId;
        // Because itemCounter is incremented only after this call, the first reward is requested
        // with index 0.
        GameState.Instance.GetItemFromChest (chestType, itemCounter, tokensCount, out itemType, out count, out itemId);
		itemCounter++;
        // Removes the previous reward's decoration model so that only the current one is
        // displayed.
        if(decorationHolder.transform.childCount > 0)
        {
            DestroyImmediate(decorationHolder.transform.GetChild(0).gameObject);
        }
		// Type 0 is tokens. itemId 0, 1 or 2 selects the sprite and the global counter, and the
		// bar shows progress toward 10, capped at full. For example, a common count of 7 plus a
		// reward of 4 shows "11/10" with a fill of 1.0. Any other itemId leaves the name empty and
		// the sprite unchanged.
		if (itemType == 0) {
            tokensCount += count;
            itemFillCountHolder.SetActive(true);
			itemImage.transform.localScale = Vector3.one;
			string tokenName = string.Empty;
			if (itemId == 0) {
                tokenName = "Common Token";
                itemImage.sprite = tokenSprites[0];
                GameState.commonTokenCount+= count;
                itemFillCountText.text = GameState.commonTokenCount + "/10";
                itemFillImage.fillAmount = Mathf.Min(1.0f, GameState.commonTokenCount / 10f);
			}
			if (itemId == 1) {
                tokenName = "Rare Token";
                itemImage.sprite = tokenSprites[1];
                GameState.rareTokenCount+= count;
                itemFillCountText.text = GameState.rareTokenCount + "/10";
                itemFillImage.fillAmount = Mathf.Min(1.0f, GameState.rareTokenCount / 10f);
            }
			if (itemId == 2) {
                tokenName = "Epic Token";
                itemImage.sprite = tokenSprites[2];
                GameState.epicTokenCount+= count;
                itemFillCountText.text = GameState.epicTokenCount + "/10";
                itemFillImage.fillAmount = Mathf.Min(1.0f, GameState.epicTokenCount / 10f);
			}
            itemCardNameText.enabled = false;
            itemNameText.text = tokenName;
			itemCountText.text = "+"+count.ToString();
            itemCategoryText.text = "OUTFITS";
        } else if (itemType == 1) {
            itemFillCountHolder.SetActive(false);
            itemCardNameText.enabled = true;
            itemCardNameText.text = "Gem";
            itemImage.transform.localScale = Vector3.one * 0.8f;
            itemImage.sprite = gemSprite;
            itemNameText.text = "Gem";
            // Type 1 is gems: the count is added straight to the global gem total.
            GameState.gemsCount+= count;
            itemCountText.text = "+"+count.ToString();
            itemCategoryText.text = "RESOURCES";
        } else if (itemType == 2) {
            BuildingPieces.BuildingPiece buildingPiece = GameState.buildingPieces.GetBuildingPiece (pieceTab.Decoration, itemId);
            // Type 2 is a decoration. Its allowance is raised but capped at 999, so 997 plus 5
            // gives 999.
            buildingPiece.maxCount = Mathf.Min(999, buildingPiece.maxCount + count);
            itemImage.transform.localScale = Vector3.one;
            itemFillCountHolder.SetActive(false);
            itemCardNameText.enabled = true;
            itemCardNameText.text = buildingPiece.name.ToUpperInvariant();
            itemImage.sprite = emptySprite;
            itemNameText.text = buildingPiece.name.ToUpperInvariant();
            itemCountText.text = "+"+count.ToString();
            itemCategoryText.text = "DECORATIONS";

            // A fixed tilted parent is used for the preview. Its local position and rotation are
            // set before parenting with worldPositionStays false, so those values become local to
            // decorationHolder.
            GameObject pieceParent = new GameObject("TrackPiece");
            pieceParent.transform.localPosition = new Vector3(0, 0, -100f);
            pieceParent.transform.localRotation = Quaternion.Euler(-20, -20, 10);
            pieceParent.transform.SetParent(decorationHolder.transform, false);
            GameObject piece = Instantiate (Resources.Load (GameState.prefabsPiecesPath [(int)pieceTab.Decoration] + buildingPiece.name), Vector3.zero, Quaternion.identity) as GameObject;
            piece.SetActive(true);
            piece.layer = LayerMask.NameToLayer("UI");
            // GetComponentsInChildren with true includes the root and any inactive children, so
            // the whole model ends up on the UI layer.
            Transform[] trs = piece.GetComponentsInChildren<Transform>(true);
            foreach(Transform tr in trs)
            {
                tr.gameObject.layer = LayerMask.NameToLayer("UI");
            }
            
            float containerScale = 1.0f;
            Quaternion rotationSnapshot = piece.transform.rotation;
            // The rotation is zeroed while the bounds are measured, so the size comes from the
            // unrotated model. The original rotation is restored after measuring.
            piece.transform.rotation = Quaternion.Euler(0,0,0);
            // The bounds start as a zero-size box at the piece's position, so that point is always
            // inside the measured bounds.
            Bounds scaleBounds = new Bounds(piece.transform.position, Vector3.zero);
            MeshRenderer[] renderers = piece.transform.GetComponentsInChildren<MeshRenderer>(false);
            foreach (MeshRenderer mr in renderers)
            {
                // Renderers tagged Particles are left out of the size. Only active renderers are
                // visited, and grass, slope grass and wall materials are swapped for the UI
                // editor's versions.
                if (!mr.tag.Equals("Particles"))
                {
                    scaleBounds.Encapsulate(mr.bounds);
                }

                if (mr.sharedMaterial.name.Equals(GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().originalGrassMaterial.name))
                {
                    mr.material = GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().uiGrassMaterial;
                }
                if (mr.sharedMaterial.name.Equals(GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().originalGrassMaterialSlope.name))
                {
                    mr.material = GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().uiGrassMaterial;
                }
                if (mr.sharedMaterial.name.Equals(GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().originalWallMaterial.name))
                {
                    mr.material = GameState.Instance.gameUI.UIEditor.GetComponent<UIEditor>().uiWallMaterial;
                }
            }
            // Makes the bounds center relative to the piece, so it can be used as an offset for
            // centering.
            Vector3 realCenter = scaleBounds.center - piece.transform.position;
            scaleBounds.center = realCenter;
            piece.transform.rotation = rotationSnapshot;

            Vector3 center = scaleBounds.center;
            Vector3 size = scaleBounds.size;
            // Fits the model by dividing its width by 3 and its height and depth by 2, then taking
            // the largest. For a size of (6, 1, 2) that is max(2, 0.5, 1) = 2, so ratio is 0.5 and
            // unitScale is 25. Very small or very large models are held between ratios of 0.3 and
            // 10.
            float maximum = Mathf.Max(size.x / 3f, size.y/2f, size.z/2f);
            float ratio = Mathf.Clamp(1 / maximum, 0.3f, 10f);

            float unitScale = 50.0f * ratio;
            unitScale *= containerScale;
            // Shifting by the scaled center places the model's visual middle at the parent's
            // origin.
            piece.transform.localPosition -= (center * unitScale);
            piece.transform.localScale = new Vector3(piece.transform.localScale.x * unitScale, piece.transform.localScale.y*unitScale, piece.transform.localScale.z * unitScale);
            piece.transform.SetParent(pieceParent.transform, false);
            GameState.Instance.CleanTrackPiece(piece);

            // The holder starts at zero scale and pops to full size through the tween 0.3 s into
            // the reveal.
            decorationHolder.transform.localScale = Vector3.zero;
            GameState.buildingPieces.SaveBuildingPieces();
        }

        // Converts the chest's viewport position to canvas coordinates measured from the canvas
        // center, then raises it by 80. On a 1080x1920 canvas, a chest at viewport (0.5, 0.5)
        // gives (0, 80).
        RectTransform CanvasRect =  GameState.Instance.gameUI.GetComponent<Canvas>().GetComponent<RectTransform>();
        Vector2 ViewportPosition=GameState.Instance.mainCamera.GetComponent<Camera>().WorldToViewportPoint(chestModel.transform.position);
        Vector2 WorldObject_ScreenPosition = new Vector2(
        ((ViewportPosition.x*CanvasRect.sizeDelta.x)-(CanvasRect.sizeDelta.x*0.5f)),
        ((ViewportPosition.y*CanvasRect.sizeDelta.y)-(CanvasRect.sizeDelta.y*0.5f)) + 80.0f);

        itemHolder.GetComponent<RectTransform>().anchoredPosition=WorldObject_ScreenPosition;

        // The last reward plays a different clip from the others.
        if (itemsOpened < itemsCount) {
			SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiChestReward, Vector3.zero, sfxCategory.UI, sfxPriority.High);
		} else {
			SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiChestRewardFinal, Vector3.zero, sfxCategory.UI, sfxPriority.High);
		}

        Sequence mySequence = DOTween.Sequence();
        mySequence.Append(chestModel.transform.DOScale(chestScale * 0.8f, 0.1f));
        mySequence.Append(chestModel.transform.DOScale(chestScale, 0.5f).SetEase(Ease.OutElastic));

        // The card starts flipped 180 degrees on x at 0.2 scale and at the chest position. It
        // flips upright in 0.5 s while growing and moving to local (-150, 200).
        itemHolder.transform.localRotation = Quaternion.Euler (180.0f, 0, 0);
        Tween animationTween = itemHolder.transform.DOLocalRotate (new Vector3 (0, 0, 0), 0.5f, RotateMode.Fast).SetEase (Ease.OutBack);
        itemHolder.transform.DOScale (Vector3.one, 0.4f).SetEase (Ease.OutBack);
        itemHolder.transform.DOLocalMove (new Vector3 (-150, 200, 0), 0.5f, false).SetEase (Ease.OutBack);
        itemDescriptionHolder.transform.DOScale(Vector3.one, 0.05f).SetDelay(0.4f).SetEase(Ease.OutBack);
        decorationHolder.transform.DOScale(Vector3.one, 0.1f).SetDelay(0.3f).SetEase(Ease.OutBack);
        // Only the 0.5 s rotation is awaited. The other tweens end by then, since the description
        // finishes at 0.45 s and the decoration at 0.4 s.
        yield return animationTween.WaitForCompletion ();
        itemBgEffect.SetActive(true);

        itemOpening = false;
		chestButton.enabled = true;
		yield return null;
	}

	/// <summary>
	/// Swings the lid to 150 degrees over 0.5 s. chestOpened is set only after the swing, so Open
	/// keeps treating the chest as unopened until then.
	/// </summary>
	IEnumerator OpenCoroutine ()
	{
		chestOpening = true;
		SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiChestOpen, Vector3.zero, sfxCategory.UI, sfxPriority.High);
        Tween animationTween = chestLid.transform.DOLocalRotate(new Vector3(150, 0, 0), 0.5f, RotateMode.Fast).SetEase(Ease.OutBack);
		yield return animationTween.WaitForCompletion ();
		chestOpening = false;
		chestOpened = true;
		yield return null;
	}
}
