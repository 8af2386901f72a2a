using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Results of a round, the course's rating, and the ways on: next course or map, retry, back to
/// the editor and publish after a test, and the vote on a test level.
/// </summary>
public class UIGameOver : MonoBehaviour
{
	public GameObject results;
	public TextMeshProUGUI titleText;
	public TextMeshProUGUI shotsText;
	public TextMeshProUGUI timeText;
	public TextMeshProUGUI goalsText;
	public GameObject[] stars;

	public GameObject courseRating;
	public TextMeshProUGUI upvotesText;
	public TextMeshProUGUI downvotesText;
	public Image upvotesImage;
	public GameObject rateHolder;

	public GameObject nextButton;
	public GameObject retryButton;
	public GameObject editButton;
	public GameObject publishButton;

	// Set right after the change to GameOver when a round is left unfinished: the results are
	// skipped and only the rating is shown.
	public bool skipShow;
	private bool rated;

	void OnEnable()
	{
		StartCoroutine(ShowResults());
	}

	IEnumerator ShowResults()
	{
		TrackManager tm = TrackManager.Instance;
		GameState gs = GameState.Instance;
		levelType type = TrackManager.currentTrackType;
		TrackManager.Track track = type == levelType.InGame && !tm.goodBadTrack ? tm.GetInGameTrackWithId(TrackManager.currentTrackId) : null;
		bool rateable = tm.goodBadTrack || (type == levelType.Downloaded && !tm.tournamentTrack);
		rated = false;

		titleText.text = gs.editorTesting ? "Test Complete!" : "Course Complete!";
		shotsText.text = "Shots: " + gs.shotsCount + (track != null ? " / par " + track.par : string.Empty);
		timeText.text = string.Format("Time: {0:F1}s", gs.shotsCount > 0 ? Time.time - gs.firstShotTime : 0f);
		if (tm.tournamentTrack && GameState.currentTournamentTime < float.MaxValue)
		{
			timeText.text += string.Format("\nBest: {0:F3}s", GameState.currentTournamentTime);
		}
		int goals = 0;
		for (int i = 0; i < stars.Length; i++)
		{
			bool earned = track != null && i < 3 && track.goalUnlocked[i];
			stars[i].SetActive(earned);
			goals += earned ? 1 : 0;
		}
		goalsText.text = track != null ? goals + "/3 stars" : string.Empty;

		nextButton.SetActive(type == levelType.InGame && !tm.goodBadTrack && !tm.tournamentTrack && !gs.editorTesting && tm.GetNextInGameTrack(TrackManager.currentTrackId) != null);
		retryButton.SetActive(true);
		editButton.SetActive(gs.editorTesting);
		publishButton.SetActive(gs.editorTesting);
		rateHolder.SetActive(rateable);
		if (rateable || type == levelType.Shared)
		{
			// A shared level is rated under the id its code stands for, and hashed from its editor file.
			GameState.LevelInfo info = tm.GetEditorTrackInfo(TrackManager.currentTrackId);
			int levelId = type == levelType.Shared && info != null ? TrackManager.LevelCodeToLevelId(info.levelCode) : TrackManager.currentTrackId;
			tm.GetCurrentLevelRating(levelId, TrackManager.currentTrackId, type, upvotesText, downvotesText, upvotesImage, courseRating, true);
		}
		results.SetActive(true);

		yield return null;
		if (skipShow)
		{
			skipShow = false;
			results.SetActive(false);
			nextButton.SetActive(false);
			retryButton.SetActive(false);
		}
	}

	/// <summary>
	/// Leaves to where the course was started from. Right after an unfinished test level it stays
	/// for the vote instead.
	/// </summary>
	public void MapButton()
	{
		TrackManager tm = TrackManager.Instance;
		if (skipShow && tm.goodBadTrack && !rated)
		{
			return;
		}
		if (tm.goodBadTrack && !tm.testedLevelIds.Contains(TrackManager.currentTrackId))
		{
			tm.testedLevelIds.Add(TrackManager.currentTrackId);
			tm.SaveGoals();
		}
		if (GameState.Instance.editorTesting)
		{
			GameState.Instance.gameUI.ChangeState(gameState.Editor);
		}
		else if (tm.tournamentTrack)
		{
			GameState.Instance.gameUI.ChangeState(gameState.Tournament);
		}
		else if (tm.goodBadTrack || TrackManager.currentTrackType == levelType.InGame)
		{
			GameState.Instance.gameUI.ChangeState(gameState.Map);
		}
		else
		{
			GameState.Instance.gameUI.ChangeState(gameState.EditorMenu);
		}
	}

	/// <summary>
	/// The next course when it is already open; otherwise the map, which plays the unlock.
	/// </summary>
	public void NextButton()
	{
		TrackManager.Track next = TrackManager.Instance.GetNextInGameTrack(TrackManager.currentTrackId);
		if (next != null && next.unlocked)
		{
			TrackManager.Instance.TrackSelected(next.trackId);
		}
		else
		{
			MapButton();
		}
	}

	public void RetryButton()
	{
		TrackManager tm = TrackManager.Instance;
		tm.TrackSelected(TrackManager.currentTrackId, true, TrackManager.currentTrackType == levelType.InGame, TrackManager.currentTrackType, tm.goodBadTrack, tm.tournamentTrack);
	}

	public void EditButton()
	{
		GameState.Instance.gameUI.ChangeState(gameState.Editor);
	}

	public void PublishButton()
	{
		GameState.Instance.gameUI.UIPublish.GetComponent<UIPublish>().Show();
	}

	/// <summary>
	/// 1 votes the level up, 0 down.
	/// </summary>
	public void RateButton(int _rating)
	{
		if (!rated)
		{
			rated = true;
			TrackManager.Instance.UploadLevelRating(TrackManager.currentTrackId, _rating);
			rateHolder.SetActive(false);
		}
	}
}
