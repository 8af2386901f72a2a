/*
 * Builds a grid of floor tiles sized to a track's bounds, centres it on the track, and scatters
 * seeded chalk marks and paw-print trails across it. ResizeToBounds sets the grid size and grows
 * or shrinks the pooled tile list. DecorateFloor then positions those tiles by index and rebuilds
 * every decoration, so it relies on the tile count from the last resize. Recalculate marks the
 * tiles under track pieces and runs VertexDirt over just those.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening; 

public partial class FloorAO : MonoBehaviour {

    private Coroutine coroutine;

    public int floorWidth;
    public int floorHeight;
    public GameObject floorSample;

    /// <summary>
    /// Start overwrites this default with the object's own height, which every tile and paw trail
    /// then uses.
    /// </summary>
    private float floorY = -0.5f;

    /// <summary>
    /// Tile (i, j) sits at index i * (floorHeight + 1) + j.
    /// </summary>
    private List<GameObject> floorPieces = new List<GameObject>();

    // Decorations
    private List<GameObject> floorDecorations = new List<GameObject>();

    // Use this for initialization
    void Start () {
        floorY = transform.position.y;
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void Init() {


    }

    public void Clear() {

    }

    public void ResizeToBounds (Bounds _bounds, int _padding) {
        // Tiles needed to cover the bounds, plus padding on each side; e.g. 10 units wide with
        // tiles scaled 2 and padding 1 gives ceil(5) + 2 = 7.
        floorWidth = Mathf.CeilToInt(_bounds.size.x / floorSample.transform.localScale.x) + _padding * 2;
        floorHeight = Mathf.CeilToInt(_bounds.size.z / floorSample.transform.localScale.z) + _padding * 2;

        // The grid spans 0..floorWidth inclusive on each axis, hence the +1; a 7 by 5 grid holds 8
        // * 6 = 48 tiles.
        int numPieces = (floorWidth + 1) * (floorHeight + 1);

        if(numPieces > floorPieces.Count) {
            int amountToAdd = numPieces - floorPieces.Count;
            for(int i = 0; i < amountToAdd; i++) {
                GameObject s = Instantiate(Resources.Load(GameState.prefabsPath + "FloorPlane"), Vector3.zero, Quaternion.identity) as GameObject;
                s.transform.SetParent(transform, false);
                s.SetActive(true);

                floorPieces.Add(s);
            }
        }else if(numPieces < floorPieces.Count) {
            // Removes from the end so the indices of the kept tiles stay valid.
            for(int i = floorPieces.Count - 1; i >= numPieces; i--) {
                DestroyImmediate(floorPieces[i]);
                floorPieces.RemoveAt(i);
            }
        }
    }

    public void DecorateFloor() {
        Bounds bounds = TrackManager.Instance.CalculateCurrentTrackBounds(true);

        // Delete original decorations
        for(int i = 0; i < floorDecorations.Count; i++) {
            DestroyImmediate(floorDecorations[i]);
        }
        floorDecorations.Clear();

        // Position Floor Pieces
        for (int i = 0; i <= floorWidth; i++) {
            for (int j = 0; j <= floorHeight; j++) {
                // The bounds centre snaps down to a tile multiple, then tiles are offset by (i -
                // floorWidth/2) with integer division; e.g. centre x 5.3, scale 2 and width 7 snap
                // to 4 and place tiles from -2 up to 12.
                Vector3 p = new Vector3(Mathf.FloorToInt(bounds.center.x / floorSample.transform.localScale.x) * floorSample.transform.localScale.x + (i - floorWidth/2)*floorSample.transform.localScale.x, floorY, Mathf.FloorToInt(bounds.center.z / floorSample.transform.localScale.z) * floorSample.transform.localScale.z + (j - floorHeight/2)*floorSample.transform.localScale.z);
                floorPieces[i * (floorHeight + 1) + j].transform.position = p;
            }
        }

        // Add bits of chalk all around the board
        int numPieces = (floorWidth + 1) * (floorHeight + 1);
        // Seeding from the track data gives the same track the same decorations each time.
        Random.InitState(TrackManager.Instance.currentTrackData.seed);

        // One chalk attempt per ten tiles, rounded up; 48 tiles gives 5.
        int numChalkMarks = Mathf.CeilToInt(numPieces / 10f); 
        for(int i = 0; i < numChalkMarks; i++) {
            Vector3 randomPos;
            bool shouldSpawn = GetRandomChalkPos(bounds, out randomPos);
            if (shouldSpawn) {
                GameObject go = Instantiate(Resources.Load(GameState.prefabsPath + "FloorChalk01"), Vector3.zero, Quaternion.identity) as GameObject;
                go.transform.SetParent(transform, false);
                float scale = Random.Range(1.8f, 2.4f);
                go.transform.localScale = new Vector3(scale, scale, scale);
                go.transform.localRotation = Quaternion.Euler(0.0f, Random.value * 360f, 0.0f);
                go.transform.position = randomPos;
                // Integer Random.Range excludes its upper bound, so textures run from
                // floor_chalk01 to floor_chalk22.
                go.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load(GameState.texturesPath + "floor_chalk" + Random.Range(1, 23).ToString("D2")) as Texture;
                floorDecorations.Add(go);
            }
        }

        // Add paw print trails as decorations
        for (int i = 0; i < 3; i++) {
            // Each trail starts within a sixth of the floor's width or height either side of the
            // bounds centre.
            Vector3 pos = new Vector3(
                    Random.Range(bounds.center.x - floorWidth / 6f * floorSample.transform.localScale.x, bounds.center.x + floorWidth / 6f * floorSample.transform.localScale.x),
                    floorY,
                    Random.Range(bounds.center.z - floorHeight / 6f * floorSample.transform.localScale.z, bounds.center.z + floorHeight/ 6f * floorSample.transform.localScale.z));

            float angle = Random.value * 360;
            Vector3 prevPawPos = pos;

            // Between 15 and 29 paws, since the upper bound is exclusive.
            int numPaws = Random.Range(15, 30);
            for (int j = 0; j < numPaws; j++) {
                angle += Random.Range(-20, 20);

                Vector3 dir = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), 0, Mathf.Sin(angle * Mathf.Deg2Rad)).normalized;

                GameObject go = Instantiate(Resources.Load(GameState.prefabsPath + "FloorPaw01"), Vector3.zero, Quaternion.identity) as GameObject;
                go.transform.SetParent(transform, false);
                go.transform.localRotation = Quaternion.Euler(0.0f, -angle, 0.0f);
                Vector3 paw = prevPawPos + dir * Random.Range(1.0f, 1.3f); 
                // Paws alternate sides of the path by a perpendicular offset, while prevPawPos
                // keeps the unoffset centreline so the zigzag does not build up.
                go.transform.position = paw + (j % 2 == 0 ? 1 : -1) * new Vector3(-dir.z,dir.y,dir.x) * Random.Range(0.1f,0.3f);
                prevPawPos = paw;
                go.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load(GameState.texturesPath + "floor_paw" + Random.Range(1,3).ToString("D2")) as Texture;
                Color c = go.GetComponent<MeshRenderer>().sharedMaterial.color;
                // Alpha fades over the first and last four paws: j = 0 subtracts 1, j = 2
                // subtracts 0.5, and paws four or more from both ends keep full alpha.
                float fade = 1 - Mathf.Clamp(Mathf.Min(j, numPaws - j)/4f, 0, 1);
                go.GetComponent<MeshRenderer>().sharedMaterial.color = new Color(c.r, c.g, c.b, c.a - fade);
                floorDecorations.Add(go);
            }
        }
    }

    /// <summary>
    /// Returns false if any decoration lies closer than the given distance; with no decorations it
    /// returns true.
    /// </summary>
    bool FreeAndClear(Vector3 randomPos, float _acceptableDistance) {
        for(int i = 0; i < floorDecorations.Count; i++) {
            if((randomPos - floorDecorations[i].transform.position).magnitude < _acceptableDistance) {
                return false;
            }
        }
        return true;
    }

    public void Recalculate() {
        if (coroutine != null) {
            StopCoroutine(coroutine);
        }

        coroutine = StartCoroutine(RecalculateCoroutine());
    }

    public IEnumerator RecalculateCoroutine() {
        List<Transform> floor = new List<Transform>();
        for (int i = 0; i < floorPieces.Count; i++) {
            bool containsTrack = false;
            foreach (TrackManager.TrackPiece piece in TrackManager.Instance.currentTrackData.trackPieces.Values) {
                // Tiles without a Collider never count as under track, so their VDColorHandler
                // ends up disabled.
                if (floorPieces[i].GetComponent<Collider>() != null) {
                    Bounds b = floorPieces[i].GetComponent<MeshRenderer>().bounds;
                    b.extents = new Vector3(b.extents.x, 1, b.extents.z);
                    if (b.Intersects(piece.bounds)) {
                        floorPieces[i].GetComponent<VDColorHandler>().enabled = true;
                        floor.Add(floorPieces[i].transform);
                        containsTrack = true;
                        break;
                    }
                }
            }

            if (!containsTrack) {
                floorPieces[i].GetComponent<VDColorHandler>().enabled = false;
            }
        }




        Transform[] children = new Transform[floor.Count];
        for (int i = 0; i < floor.Count; i++) {
            children[i] = floor[i];
        }

        if (children.Length > 0) {
            VertexDirt.Dirt(children);
        }

        // All work runs before this single yield, so the pass completes in the frame it starts.
        yield return null;
    }

    public void deleteTri(GameObject _go, int _index) {

        Debug.Log("deleteTri on " + _go.name + " with index " + _index);

        // The collider is removed and re-added afterwards so it is rebuilt from the edited mesh.
        DestroyImmediate(_go.GetComponent<MeshCollider>());

        Mesh m = _go.transform.GetComponent<MeshFilter>().mesh;
        int[] old_tris = m.triangles;
        int[] new_tris = new int[m.triangles.Length - 3];
        int i = 0;
        int j = 0;
        while (j < m.triangles.Length)
        {
            // Copies every triangle except the one at _index; e.g. _index 2 skips entries 6, 7 and
            // 8.
            if (j != _index * 3)
            {
                new_tris[i++] = old_tris[j++];
                new_tris[i++] = old_tris[j++];
                new_tris[i++] = old_tris[j++];
            }
            else
            {
                j += 3;
            }
        }
        _go.transform.GetComponent<MeshFilter>().mesh.triangles = new_tris;
        _go.AddComponent<MeshCollider>();
    }
}
