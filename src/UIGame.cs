/*
 * Runs the in-game HUD. Update refreshes the timer each frame: a countdown against the track's
 * time for built-in tracks and good/bad downloaded tracks, and a count-up otherwise. It also shows
 * the carrots picked up out of three. OnEnable shows the timer for mode 0 and the carrot counter
 * for mode 1, and shows the edit button only while editorTesting is set. UpdateArrowGuide sizes
 * and colours the aiming arrow from a power value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UIGame : MonoBehaviour {

    public TextMeshProUGUI parText;
    public TextMeshProUGUI shotsCountText;
    public TextMeshProUGUI powerText;
    public GameObject powerTextBg;

    public GameObject timerHolder;
    public TextMeshProUGUI timerText;

    public GameObject carrotHolder;
    public TextMeshProUGUI carrotText;

    public GameObject arrow;
    public GameObject arrowHead;
    public GameObject arrowHeadShadow;
    public GameObject arrowBody;
    public GameObject arrowBodyShadow;
    public GameObject circle;
    public GameObject circleShadow;

    public Gradient powerGradient;

    public GameObject buttonEdit;

    public Color colorRed;

    public GameObject UITutorial;

    private void Start () {
        powerTextBg.SetActive(false); 
    }

    private void Update () {
        // The countdown runs for built-in tracks, and for downloaded tracks only while
        // goodBadTrack is set; in that case the time comes from currentGoodBadTrack.
        if (TrackManager.currentTrackType == levelType.InGame || (TrackManager.currentTrackType == levelType.Downloaded && TrackManager.Instance.goodBadTrack)) {
            TrackManager.Track trackRef = TrackManager.Instance.GetInGameTrackWithId(TrackManager.currentTrackId);

            if (TrackManager.Instance.goodBadTrack) {
                trackRef = TrackManager.Instance.currentGoodBadTrack;
            }
            // Before the first shot the full target time is shown in white.
            if (GameState.Instance.shotsCount == 0) {
                timerText.color = Color.white;
                timerText.text = string.Format("{0:F1}s", trackRef.time);
            } else {
                // Time left is the track time minus the time since the first shot. Once it goes
                // below zero it shows with a "+" in red, and below 3 it is yellow. Example: time
                // 20 at 22.34 s shows "+2.3s" in red.
                float timeToReach = (trackRef.time - (Time.time-GameState.Instance.firstShotTime));

                timerText.text = (timeToReach < 0 ? "+" : string.Empty) + string.Format("{0:F1}s", Mathf.Abs(timeToReach));
                timerText.color = timeToReach < 0 ? colorRed :
                    (timeToReach < 3) ? Color.yellow : Color.white;
            }
        } else {
            if (GameState.Instance.shotsCount == 0) {
                timerText.text = string.Format("{0:F1}s", 0f);
                timerText.color = Color.white;
            } else {
                // Tracks without a target time count up from the first shot.
                float timeCounter = (Time.time-GameState.Instance.firstShotTime);

                timerText.text = string.Format("{0:F1}s", timeCounter);
                timerText.color = Color.white;
            }
        }

        // Shows the carrot count out of three.
        carrotText.text = TrackManager.Instance.GetPickedUpCoinsCount() + "/3";
        
    }
    private void OnEnable () {
        timerHolder.SetActive(TrackManager.Instance.currentTrackData.levelMode == 0);
        carrotHolder.SetActive(TrackManager.Instance.currentTrackData.levelMode == 1);

        buttonEdit.SetActive(GameState.Instance.editorTesting);
    }

    public void PauseButton () {
        GameState.Instance.gameUI.ChangeState(gameState.Paused);
    }

    /// <summary>
    /// While testing from the editor it goes back to the editor state; otherwise TrackManager opens
    /// the current track for editing.
    /// </summary>
    public void EditButton () {
        if (GameState.Instance.editorTesting) {
            GameState.Instance.gameUI.ChangeState(gameState.Editor);
        }
        else {
            TrackManager.Instance.EditCurrentTrack();
        }
    }

    /// <summary>
    /// With _power 0 to 1, the head scales from 0.5 to 0.7, the body from 30 to 1000 high and the
    /// shadow from 40 to 1010. Example: 0.5 gives a head of 0.6, a body of 515 and "50%".
    /// </summary>
    public void UpdateArrowGuide (float _power) {
        arrowHead.GetComponent<RectTransform>().localScale = new Vector2(Mathf.Lerp(0.5f, 0.7f, _power), Mathf.Lerp(0.5f, 0.7f, _power));
        arrowHeadShadow.GetComponent<RectTransform>().localScale = arrowHead.GetComponent<RectTransform>().localScale;

        arrowBodyShadow.GetComponent<RectTransform>().sizeDelta = new Vector2(arrowBodyShadow.GetComponent<RectTransform>().sizeDelta.x,
            Mathf.Lerp(40, 1010, _power));
        arrowBody.GetComponent<RectTransform>().sizeDelta = new Vector2(arrowBody.GetComponent<RectTransform>().sizeDelta.x,
            Mathf.Lerp(30, 1000, _power));

        // The circle sits 90 units past the end of the body, scaled by the body's y scale.
        circle.GetComponent<RectTransform>().localPosition = new Vector2(0, -(90 + arrowBody.GetComponent<RectTransform>().sizeDelta.y) * arrowBody.GetComponent<RectTransform>().localScale.y);
        // The shadow sits 5 units above the circle.
        circleShadow.GetComponent<RectTransform>().localPosition = new Vector2(0, circle.GetComponent<RectTransform>().localPosition.y + 5);

        arrowHead.GetComponent<Image>().color = powerGradient.Evaluate(_power);
        arrowBody.GetComponent<Image>().color = powerGradient.Evaluate(_power);
        circle.GetComponent<Image>().color = powerGradient.Evaluate(_power);

        powerTextBg.SetActive(true);
        // Rounded up, so any power above zero shows at least 1%.
        powerText.text = Mathf.CeilToInt(_power * 100) + "%";
        powerText.color = powerGradient.Evaluate(_power);
    }
}
