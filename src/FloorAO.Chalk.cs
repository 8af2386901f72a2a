using UnityEngine;

public partial class FloorAO
{
	// A random spot on the floor grid (two Random draws, so a seeded floor repeats); false when it
	// lies under a track tile or near another decoration.
	bool GetRandomChalkPos(Bounds _bounds, out Vector3 _pos)
	{
		Vector3 tile = floorSample.transform.localScale;
		float x0 = Mathf.FloorToInt(_bounds.center.x / tile.x) * tile.x - (floorWidth / 2) * tile.x;
		float z0 = Mathf.FloorToInt(_bounds.center.z / tile.z) * tile.z - (floorHeight / 2) * tile.z;
		_pos = new Vector3(Random.Range(x0, x0 + floorWidth * tile.x), floorY, Random.Range(z0, z0 + floorHeight * tile.z));
		foreach (TrackManager.TrackPiece piece in TrackManager.Instance.currentTrackData.trackPieces.Values)
		{
			Bounds b = piece.bounds;
			if (piece.type == pieceType.Track && Mathf.Abs(_pos.x - b.center.x) <= b.extents.x && Mathf.Abs(_pos.z - b.center.z) <= b.extents.z)
			{
				return false;
			}
		}
		return FreeAndClear(_pos, 2f);
	}
}
