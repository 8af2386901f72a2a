/*
 * Only holds an assigned text label and overlay image; no logic.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class TrackPieceButton : MonoBehaviour
{
	public TextMeshProUGUI countText;
	public Image disabledOverlayImage;
}
