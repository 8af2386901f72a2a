using System.Collections.Generic;
using UnityEngine;

// The editor's catalogue: every placeable piece (prefab name), its tab, its limit and its sidebar button.
public class BuildingPieces
{
	// A maxCount of 1000 or more is unlimited (no count shown).
	public const int Unlimited = 1000;

	public class BuildingPiece
	{
		public string name;
		public pieceType type;
		public pieceTab tab;
		public int currentCount;
		public int maxCount;
		public bool snapOnlyToFloor;
		public bool enabled = true;
		public TrackPieceButton button;

		public BuildingPiece(string _name, pieceType _type, pieceTab _tab, int _maxCount, bool _snapOnlyToFloor)
		{
			name = _name;
			type = _type;
			tab = _tab;
			maxCount = _maxCount;
			snapOnlyToFloor = _snapOnlyToFloor;
		}
	}

	public List<BuildingPiece> pieces = new List<BuildingPiece>();

	public BuildingPieces()
	{
		InitBuildingPieces();
	}

	public void InitBuildingPieces()
	{
		pieces.Clear();
		string[] tiles = { "Tile01", "Tile02", "Tile03", "Tile04" };
		foreach (string tile in tiles)
		{
			pieces.Add(new BuildingPiece(tile, pieceType.Track, pieceTab.TrackStraight, Unlimited, false));
		}
		pieces.Add(new BuildingPiece("Hole", pieceType.Track, pieceTab.TrackStraight, 1, false));
		pieces.Add(new BuildingPiece("Ramp", pieceType.Track, pieceTab.TrackSpecial, Unlimited, false));
		pieces.Add(new BuildingPiece("Pipe", pieceType.Track, pieceTab.TrackSpecial, 10, false));
		pieces.Add(new BuildingPiece("MovingPlatform", pieceType.Track, pieceTab.TrackSpecial, 10, false));

		pieces.Add(new BuildingPiece("Start", pieceType.Obstacle, pieceTab.Obstacle, 1, false));
		// Golden carrots: a Pick Them All course needs all three.
		pieces.Add(new BuildingPiece("Coin", pieceType.Obstacle, pieceTab.Obstacle, 3, false));
		pieces.Add(new BuildingPiece("Teleport", pieceType.Obstacle, pieceTab.Obstacle, 2, false));
		string[] obstacles = { "Fan", "Magnet", "Spring", "Spinner", "SpeedPad", "Bomb", "BoostPickup", "CardboardBox", "WoodenBox", "Ice", "IceSquare", "Spikes" };
		foreach (string obstacle in obstacles)
		{
			pieces.Add(new BuildingPiece(obstacle, pieceType.Obstacle, pieceTab.Obstacle, 10, false));
		}

		// Decorations start with a few each; chests raise the limits.
		string[] decorations = { "Tree", "Bush", "Rock", "Clock" };
		foreach (string decoration in decorations)
		{
			pieces.Add(new BuildingPiece(decoration, pieceType.Decoration, pieceTab.Decoration, 3, true));
		}
	}

	public BuildingPiece GetBuildingPiece(string _name, pieceType _type)
	{
		return pieces.Find(p => p.name == _name && p.type == _type);
	}

	public BuildingPiece GetBuildingPiece(pieceTab _tab, int _index)
	{
		List<BuildingPiece> list = pieces.FindAll(p => p.tab == _tab);
		return _index >= 0 && _index < list.Count ? list[_index] : null;
	}

	// The index comes from the sidebar's drag maths; a slot past the tab's pieces holds none.
	public BuildingPiece GetEnabledBuildingPiece(pieceTab _tab, int _index)
	{
		List<BuildingPiece> list = pieces.FindAll(p => p.tab == _tab && p.enabled);
		return _index >= 0 && _index < list.Count ? list[_index] : null;
	}

	public int GetEnabledBuildingPiecesCount(pieceTab _tab)
	{
		return pieces.FindAll(p => p.tab == _tab && p.enabled).Count;
	}

	public void SetEnabled(string _name, pieceType _type, bool _enabled)
	{
		BuildingPiece piece = GetBuildingPiece(_name, _type);
		if (piece != null)
		{
			piece.enabled = _enabled;
		}
	}

	// Shows each sidebar button's remaining count, and greys it out at the limit (as UIEditor builds it).
	public void RefreshCurrentCounts()
	{
		foreach (BuildingPiece piece in pieces)
		{
			if (piece.button == null)
			{
				continue;
			}
			bool limited = piece.maxCount < Unlimited;
			piece.button.countText.enabled = limited;
			piece.button.disabledOverlayImage.enabled = limited && piece.currentCount >= piece.maxCount;
			if (limited)
			{
				piece.button.countText.text = "x" + (piece.maxCount - piece.currentCount);
			}
		}
	}

	public void ClearCurrentCounts()
	{
		foreach (BuildingPiece piece in pieces)
		{
			piece.currentCount = 0;
		}
		RefreshCurrentCounts();
	}

	// The editor destroys the buttons themselves.
	public void ClearButtons()
	{
		foreach (BuildingPiece piece in pieces)
		{
			piece.button = null;
		}
	}

	// Only decoration limits change (chest rewards), so only they are kept.
	public void SaveBuildingPieces()
	{
		foreach (BuildingPiece piece in pieces.FindAll(p => p.tab == pieceTab.Decoration))
		{
			PlayerPrefs.SetInt("bp_m_" + piece.name, piece.maxCount);
		}
	}

	public void LoadBuildingPieces()
	{
		foreach (BuildingPiece piece in pieces.FindAll(p => p.tab == pieceTab.Decoration))
		{
			piece.maxCount = PlayerPrefs.GetInt("bp_m_" + piece.name, piece.maxCount);
		}
	}
}
