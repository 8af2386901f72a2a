/*
 * Shows the current tournament: time left, the player's time and rank, and a leaderboard, with
 * buttons to play or claim a prize. OnEnable resets the widgets, asks TrackManager for tournament
 * info and, on success, calls Refresh. Refresh fetches the player's rank asynchronously, then
 * either loads the leaderboard and shows Play while time remains or, after the end, offers the
 * prize once. RefreshLeaderboards downloads the board, and LoadLeaderboards rebuilds the rows from
 * the saved file and records the leader's id, whose replay is then downloaded. PlayButton loads
 * that replay as a transparent ghost and starts the level. Update counts down and re-runs OnEnable
 * once when the tournament ends.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITournament : MonoBehaviour
{
	public GameObject prizeButton;
	public GameObject playButton;
	public TextMeshProUGUI timerText;
	public TextMeshProUGUI infoText;
	public TextMeshProUGUI positionLabelText;
	public TextMeshProUGUI positionText;
	public TextMeshProUGUI timeText;

	public Image positionChangeImage;
	public Sprite[] positionChangeSprites;

	public GameObject scrollViewContent;

	/// <summary>
	/// Filled by GetTournamentInfo in OnEnable; PlayButton does nothing while it is zero or below.
	/// </summary>
	private int levelId;
	/// <summary>
	/// Only index 0 is written and read here: LoadLeaderboards sets it to the first row's player
	/// id.
	/// </summary>
	private int[] playerIds = new int[3];
	private int prevMilliseconds;
	private int previousPosition;

	private void OnEnable()
	{
		// The main menu scene stays active while this screen is open and is switched off again in
		// OnDisable.
		GameState.Instance.mainMenuScene.SetActive(true);

		playButton.SetActive(false);
		prizeButton.SetActive(false);
		positionChangeImage.gameObject.SetActive(false);
		positionText.text = "N/A";

		// float.MaxValue stands for "no time recorded yet", so both the time label and the rank
		// update in Refresh depend on this check.
		if (GameState.currentTournamentTime < float.MaxValue)
		{
			timeText.text = string.Format("{0:F3}s", GameState.currentTournamentTime);
		}
		else
		{
			timeText.text = "N/A";
		}

		// Walks backwards because DestroyImmediate removes each child at once, shrinking
		// childCount while the loop runs.
		for (int i = scrollViewContent.transform.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(scrollViewContent.transform.GetChild(i).gameObject);
		}

		infoText.text = "Loading..";

		string LeaderboardId;
		int localLevelId;
		string ReplayCode;

		// A result above zero means tournament info is available; otherwise only the offline
		// message is shown and Refresh is not called.
		if (TrackManager.Instance.GetTournamentInfo(out LeaderboardId, out localLevelId, out levelId, out ReplayCode)>0)
		{
			DateTime timeNow = DateTime.UtcNow;
			TimeSpan span = GameState.currentTournamentEnd - timeNow;
			// Seeded here, so a screen opened after the end is not rebuilt by Update on its first frame.
			prevMilliseconds = (int)span.TotalMilliseconds;
			Debug.Log("span: " + span + " GameState.currentTournamentEnd:" + GameState.currentTournamentEnd);
			if (span.TotalSeconds > 0)
			{
				// Time remaining
				timerText.text = "Ends in " + string.Format("{0:D2}h {1:D2}m {2:D2}s", (int)span.TotalHours, span.Minutes, span.Seconds);

				positionLabelText.text = "Current position";
			}
			else
			{
				timerText.text = "Tournament is over.";
				positionLabelText.text = "Final position";
			}

			Refresh();
		}
		else
		{
			infoText.text = "No internet connection. Connect to the internet and try again please.";
		}
	}

	private void OnDisable()
	{
		// Skipped when GameState.Instance is null.
		if (GameState.Instance != null)
		{
			GameState.Instance.mainMenuScene.SetActive(false);
		}
	}

	void Start()
	{
	}

	void Update()
	{
		DateTime nowTime = DateTime.UtcNow;

		TimeSpan span = GameState.currentTournamentEnd - nowTime;
		// Hours come from TotalHours, so they do not wrap at a day: 1 day, 2 h, 3 min and 4 s
		// shows as "26h 03m 04s".
		if (span.TotalSeconds > 0)
		{
			// Time remaining
			timerText.text = "Ends in " + string.Format("{0:D2}h {1:D2}m {2:D2}s", (int)span.TotalHours, span.Minutes, span.Seconds);
		}
		else
		{
			timerText.text = "Tournament is over.";
		}

		// prevMilliseconds keeps last frame's remaining milliseconds; when it crosses from non-negative to
		// negative the screen rebuilds once in its ended state. The int cast overflows past about
		// 24 days remaining.
		if (prevMilliseconds >= 0 && span.TotalMilliseconds < 0)
		{
			OnEnable();
		}
		prevMilliseconds = (int)span.TotalMilliseconds;
	}


	public void PlayButton()
	{
		DateTime currentTime = DateTime.UtcNow;
		TimeSpan timeLeft = GameState.currentTournamentEnd - currentTime;

		// Playing is refused once time has run out or when no level id was obtained.
		if (timeLeft.TotalSeconds <= 0 || levelId <= 0)
			return;

		//Load playthroughs
		for (int i = 0; i < 1; ++i)
		{
			// The file name is built from the tournament id and playerIds[0], the player whose
			// replay RefreshLeaderboards requests.
			string localTournamentPath = GameState.persistentDataPath + "/downloaded/tournament_replay_" + GameState.currentTournamentId + "_" + playerIds[i] + ".bytes";
			if (File.Exists(localTournamentPath))
			{
				//Process Data
				TrackManager.Instance.tournamentPlaythrough[i] = new TrackManager.Playthrough();
				// A missing file, a failed load or too few events all leave this slot null.
				if (TrackManager.Instance.tournamentPlaythrough[i].LoadFromFile(localTournamentPath))
				{

					// At least two events are needed because indices 0 and 1 are read below as the
					// current and next replay events.
					if (TrackManager.Instance.tournamentPlaythrough[i].events.Count > 1)
					{
						if (GameState.Instance.replayBall[i] == null)
						{
							// The ghost is created once and reused. SetTransparent runs while the
							// Ball component still exists; then the Rigidbody, Ball and
							// SphereCollider are removed, leaving a visual with no physics.
							GameState.Instance.replayBall[i] = Instantiate(Resources.Load(GameState.charactersPath + "Bunny"), Vector3.zero, Quaternion.identity) as GameObject;
							GameState.Instance.replayBall[i].GetComponent<Ball>().selfieStick.SetActive(false);
							GameState.Instance.replayBall[i].GetComponent<Ball>().SetTransparent(true);

							DestroyImmediate(GameState.Instance.replayBall[i].GetComponent<Rigidbody>());
							DestroyImmediate(GameState.Instance.replayBall[i].GetComponent<Ball>());
							DestroyImmediate(GameState.Instance.replayBall[i].GetComponent<SphereCollider>());
						}
						// The replay restarts at its first event pair, with the ghost placed at
						// the first recorded pose and kept hidden.
						GameState.Instance.replayIndex[i] = 0;
						GameState.Instance.currentReplayEvent[i] = TrackManager.Instance.tournamentPlaythrough[i].events[GameState.Instance.replayIndex[i]];
						GameState.Instance.nextReplayEvent[i] = TrackManager.Instance.tournamentPlaythrough[i].events[GameState.Instance.replayIndex[i] + 1];
						GameState.Instance.replayBall[i].transform.position = GameState.Instance.currentReplayEvent[i].playerPos;
						GameState.Instance.replayBall[i].transform.rotation = GameState.Instance.currentReplayEvent[i].playerRot;
						GameState.Instance.replayBall[i].SetActive(false);
					}
					else
					{
						TrackManager.Instance.tournamentPlaythrough[i] = null;
					}
				}
				else
				{
					TrackManager.Instance.tournamentPlaythrough[i] = null;
				}
			}
			else
			{
				TrackManager.Instance.tournamentPlaythrough[i] = null;
			}
		}

		//Load level
		TrackManager.Instance.TrackSelected(levelId, true, false, levelType.Downloaded, false, true);
	}

	public void ClaimPrize()
	{
		int chestType = 0;
		// Tiers match the leaderboard row types: positions up to 10 give chest type 2, up to 50
		// give 1, and any other position gives 0. For example, position 37 gives 1.
		if (GameState.currentTournamentPosition <= 10)
		{
			chestType = 2;
		}
		else if (GameState.currentTournamentPosition <= 50)
		{
			chestType = 1;
		}

		GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().OpenChest(chestType, 3);
		GameState.Instance.SaveBase();
	}

	public void SetPositionChange(int _change)
	{
		// The change is new position minus old. For example, moving from #12 to #9 gives -3, which
		// shows sprite 0; a worse rank shows sprite 1, and no change hides the image.
		if (_change < 0)
		{
			positionChangeImage.gameObject.SetActive(true);
			positionChangeImage.sprite = positionChangeSprites[0];
		}
		else if (_change == 0)
		{
			positionChangeImage.gameObject.SetActive(false);
		}
		else
		{
			positionChangeImage.gameObject.SetActive(true);
			positionChangeImage.sprite = positionChangeSprites[1];
		}
	}

	public void Refresh()
	{
		// The callback runs later, after the request completes, so the widgets it touches may have
		// been reset by OnEnable in the meantime.
		TrackManager.Instance.GetTournamentPosition(GameState.currentTournamentId, GameState.tournamentSecret, (int position,bool error) =>
		{
			if (error)
			{
				infoText.text = "No internet connection. Connect to the internet and try again please.";
			}
			else
			{
				if (GameState.currentTournamentTime < float.MaxValue)
				{
					// A rank of zero or below is ignored, leaving the shown position at "N/A" and
					// the stored one untouched.
					if (position > 0)
					{
						SetPositionChange(position - GameState.currentTournamentPosition);

						GameState.currentTournamentPosition = position;
						positionText.text = "#" + GameState.currentTournamentPosition;
						GameState.Instance.SaveBase();
					}
				}

				DateTime timeNow = DateTime.UtcNow;
				TimeSpan span = GameState.currentTournamentEnd - timeNow;
				if (span.TotalSeconds > 0)
				{
					// Still Going
					RefreshLeaderboards();
					playButton.SetActive(true);
				}
				else
				{
					// Tournament is over

					if (!GameState.tournamentPrizeClaimed && GameState.currentTournamentTime < float.MaxValue)
					{
						if (position > 0)
						{
							RefreshLeaderboards();
							prizeButton.SetActive(true);
						}
						else
						{
							// Without a valid rank, the prize is marked claimed and saved, so this
							// branch is not taken again for the same tournament.
							GameState.tournamentPrizeClaimed = true;
							GameState.Instance.SaveBase();
							infoText.text = "New tournament is not ready yet.\nCheck back later.";
						}
					}
					else
					{
						infoText.text = "New tournament is not ready yet.\nCheck back later.";
					}
				}
			}
		});
	}

	public void RefreshLeaderboards() 
	{
		// Old rows are removed before the download so they vanish while it runs; LoadLeaderboards
		// clears them again before rebuilding.
		for (int i = scrollViewContent.transform.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(scrollViewContent.transform.GetChild(i).gameObject);
		}

		TrackManager.Instance.DownloadTournamentLeaderboards(GameState.currentTournamentId, (bool errorCode) =>
		{
			if (errorCode)
			{
				infoText.text = "Can't load leaderboard.\nConnect to the internet and try again please.";
			}
			else
			{
				infoText.text = string.Empty;
				// The leader's replay is the ghost PlayButton loads.
				if (LoadLeaderboards())
					TrackManager.Instance.DownloadTournamentReplay(GameState.currentTournamentId, playerIds[0]);
			}
		});
	}
	public bool LoadLeaderboards()
	{
		// Each line is space-separated: field 0 is the rank, fields 1 and 2 go to SetInfo, field 3
		// is a player id, and fields 4 onward are rejoined with single spaces as the name. For
		// example, "3 a b 17 Jo Ann" gives rank 3, id 17 and name "Jo Ann".
		string localLeaderboardPath = GameState.persistentDataPath + "/downloaded/leaderboard.bytes";
		Debug.Log("Loading leaderboard info from " + localLeaderboardPath);
		if (!File.Exists(localLeaderboardPath))
			return false;

		for (int i = scrollViewContent.transform.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(scrollViewContent.transform.GetChild(i).gameObject);
		}

		float leaderboardLineHeight = 40f;
		int position = 0;
		scrollViewContent.transform.localPosition = Vector2.zero;
		StreamReader reader = new StreamReader(File.OpenRead(localLeaderboardPath));
		while (!reader.EndOfStream)
		{
			string line = reader.ReadLine();
			string[] splitInputs = line.Split(new string[] { " " }, StringSplitOptions.None);
			Debug.Log(line);
			string name = string.Empty;
			for (int i = 4; i < splitInputs.Length; ++i)
			{
				name += (i > 4 ? " " : string.Empty) + splitInputs[i];
			}

			// Rows are created at y = 1970 - 40 × index, so row 0 sits at 1970 and row 1 at 1930.
			// SetParent with worldPositionStays false then keeps these values as local coordinates
			// inside the scroll content.
			GameObject leaderboardLine = Instantiate(Resources.Load(GameState.prefabsPath + "LeaderboardLine"), new Vector3(0, -position * leaderboardLineHeight + 1970f, 0), Quaternion.identity) as GameObject;
			int rank = int.Parse(splitInputs[0]);
			int type = ((rank <= 10) ? 2 : ((rank <= 50) ? 1 : 0));
			// The last argument marks the row that belongs to the local player.
			leaderboardLine.GetComponent<LeaderboardLine>().SetInfo("#" + rank, name, splitInputs[2], splitInputs[1], int.Parse(splitInputs[3]) == GameState.Instance.playerId, type);
			leaderboardLine.SetActive(true);
			leaderboardLine.transform.SetParent(scrollViewContent.transform, false);
			if (position == 0)
            {
				playerIds[0] = int.Parse(splitInputs[3]);
            }
			++position;
		}
		reader.Close();

		// An empty file still returns true, leaving playerIds[0] at its previous value (0
		// initially).
		return true;
	}
}
