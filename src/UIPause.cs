/*
 * Runs the in-game pause panel. On enable it shows the course type and, for map tracks, the star
 * goals, earned stars and a skip offer when the next map step is still locked. MenuButton leaves
 * to a UI state chosen from the editor-testing flag and the kind of track. SkipLevelButton repeats
 * the skip check and spends 3 gems to unlock that next step.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class UIPause : MonoBehaviour
{
	public GameObject editButton;
	public GameObject skipButton;
	public Text modeText;
	public GameObject info;
	public GameObject[] stars;
    public TextMeshProUGUI[] starsText;
    public Material[] starMaterial;

	void Start ()
	{
		// The edit button is hidden once when the panel first starts, and it is not shown again
		// anywhere in this class.
		editButton.SetActive(false);
    }
	
	void Update ()
	{
	}

    public void OnEnable()
    {
        skipButton.SetActive(false);
        // levelMode 1 is labelled "Pick Them All", and every other value is labelled "Time
        // Attack".
        modeText.text = "Course Type: " + (TrackManager.Instance.currentTrackData.levelMode == 1 ? "Pick Them All" : "Time Attack");
        if (TrackManager.currentTrackType == levelType.InGame)
        {
            TrackManager.Track track = null;
            if(TrackManager.currentTrackType == levelType.InGame)
            {
                track = TrackManager.Instance.GetInGameTrackWithId(TrackManager.currentTrackId);
            }
            if(track != null)
            {
                // Only starsText[1] and starsText[2] are written. A par of 1 gets singular
                // wording, and any other par reads "finish in N or less shots".
                if (track.par == 1)
                {
                    starsText[1].text = "finish in one shot";
                }
                else
                {
                    starsText[1].text = "finish in " + track.par + " or less shots";
                }

                // This checks for mode 0 and treats every other value as the carrots goal, the
                // reverse of the label test above. For modes 0 and 1 the two tests agree.
                if(TrackManager.Instance.currentTrackData.levelMode == 0)
                {
                    starsText[2].text = "finish before time runs out";
                }
                else
                {
                    starsText[2].text = "collect all golden carrots";
                }
                info.SetActive(true);
                // The first three entries of goalUnlocked drive the three star models.
                SetStars(track.goalUnlocked[0], track.goalUnlocked[1], track.goalUnlocked[2]);
                // Skipping is offered only when the map's current path button is this track's
                // button. The skip button then appears if the next step is a chest that is not yet
                // active, or a track that is not yet unlocked.
                if (GameState.currentPathButton == GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().GetPathIndexForTrack(TrackManager.currentTrackId))
                {
                    MapLevel nextLevel = GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().GetNextPathButtonForTrack(TrackManager.currentTrackId);
                    if(nextLevel != null)
                    {
                        if(nextLevel.isChest && !nextLevel.active)
                        {
                            skipButton.SetActive(true);
                        }
                        else if(!nextLevel.isChest && !nextLevel.unlocked)
                        {
                            skipButton.SetActive(true);
                        }
                    }
                }
            }
            else
            {
                info.SetActive(false);
            }
        }
        else
        {
            info.SetActive(false);
        }
    }

    /// <summary>
    /// Earned stars use starMaterial[1] and unearned stars use starMaterial[0]. This needs at least
    /// three stars and two materials.
    /// </summary>
    public void SetStars(bool _s1, bool _s2, bool _s3)
    {
        bool[] earned = { _s1, _s2, _s3 };
        for (int i = 0; i < 3; i++)
        {
            stars[i].GetComponent<MeshRenderer>().material = earned[i] ? starMaterial[1] : starMaterial[0];
        }
    }

    public void MenuButton ()
	{
        // Editor playtests always return to the editor. Otherwise goodBadTrack is checked first,
        // then tournament, then the track type. A type outside InGame, Shared, Downloaded and WIP
        // causes no state change.
        if (!GameState.Instance.editorTesting)
        {

            if (TrackManager.Instance.goodBadTrack)
            {
                // If the player has shot or tried playing, the route goes through the game-over
                // screen. It fetches the rating there, sets skipShow and then calls MapButton.
                // Otherwise it goes straight to the map.
                if (GameState.Instance.shotsCount > 0 || GameState.Instance.triedPlaying)
                {
                    UIGameOver gameOverScreen = GameState.Instance.gameUI.UIGameOver.GetComponent<UIGameOver>();
                    gameOverScreen.courseRating.SetActive(false);
                    TrackManager.Instance.GetCurrentLevelRating(TrackManager.currentTrackId, TrackManager.currentTrackId, TrackManager.currentTrackType, gameOverScreen.upvotesText, gameOverScreen.downvotesText, gameOverScreen.upvotesImage, gameOverScreen.courseRating, false);
                    GameState.Instance.gameUI.ChangeState(gameState.GameOver);
                    GameState.Instance.gameUI.UIGameOver.GetComponent<UIGameOver>().skipShow = true;
                    GameState.Instance.gameUI.UIGameOver.GetComponent<UIGameOver>().MapButton();
                }
                else
                {
                    GameState.Instance.gameUI.ChangeState(gameState.Map);
                }
            }
            else if (TrackManager.Instance.tournamentTrack)
            {
                GameState.Instance.gameUI.ChangeState(gameState.Tournament);
            }
            else if (TrackManager.currentTrackType == levelType.InGame)
            {
                GameState.Instance.gameUI.ChangeState(gameState.Map);
            }
            else if (TrackManager.currentTrackType == levelType.Shared || TrackManager.currentTrackType == levelType.Downloaded || TrackManager.currentTrackType == levelType.WIP)
            {
                GameState.Instance.gameUI.ChangeState(gameState.EditorMenu);
            }
        }
        else
        {
            GameState.Instance.gameUI.ChangeState(gameState.Editor);
        }
    }

    public void SkipLevelButton ()
    {
        // Uses the same next-step test as OnEnable and sets the matching unlock flag. Gems are
        // spent only when a step can be skipped. With 3 or more gems but nothing to skip, nothing
        // happens.
        if(GameState.gemsCount >= 3)
        {
            bool skipAble = false;
            if (GameState.currentPathButton == GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().GetPathIndexForTrack(TrackManager.currentTrackId))
            {
                MapLevel nextLevel = GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().GetNextPathButtonForTrack(TrackManager.currentTrackId);
                if (nextLevel != null)
                {
                    if (nextLevel.isChest && !nextLevel.active)
                    {
                        GameState.Instance.newChestUnlocked = true;
                        skipAble = true;
                    }
                    else if (!nextLevel.isChest && !nextLevel.unlocked)
                    {
                        GameState.Instance.newTrackUnlocked = true;
                        skipAble = true;
                    }
                }
            }

            if (skipAble)
            {
                GameState.gemsCount -= 3;
                GameState.Instance.gameUI.ChangeState(gameState.Map);
            }
        }else
        {
            GameState.Instance.gameUI.ShowDialogue("Not enough Gems", "You need 3 gems to skip this level.");
        }
    }
}
