/*
 * Runs the track editor's per-frame input loop. Each frame it turns keyboard, mouse-wheel, mouse
 * and two-finger touch input into camera pans, zooms and turns, sidebar scrolling, picking of
 * pieces and moving or rotating them, and it hands finished edits to TrackManager and saves the
 * track. The shared state is selectedId, which is int.MinValue when nothing is selected, plus the
 * drag flags draggingSidebar, draggingCamera and moveButtonDown. Update sets them on press, reads
 * them while the button is held and clears them on release. Selecting a piece swaps its materials
 * and keeps the originals on OriginalMaterialScript components, and deselecting restores them.
 * InitEditorTrack loads or creates the track and builds the sidebar buttons, and Quit clears the
 * track and destroys those buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Start picks the straight-track tab, Update handles input, and LateUpdate keeps the edit UI over
/// the selected piece; the public methods perform single edits and most of them save the track
/// right away.
/// </summary>
public class UIEditor : MonoBehaviour {

	// Track identification
	public int fileId;
	/// <summary>
	/// When true, InitEditorTrack loads the track at TrackManager.currentTrackId, saves it under
	/// fileId, and then sets this flag back to false.
	/// </summary>
	public bool inGameLevel;
	/// <summary>
	/// Passed to every LoadTrack, SaveTrack and SaveTrackScreenshot call, together with fileId.
	/// </summary>
	public levelType levelType;
	/// <summary>
	/// Copied into currentTrackData only when InitEditorTrack creates a new track; InitEditorTrack
	/// disables Coin in the sidebar when the track's mode is 0 and enables it otherwise.
	/// </summary>
	public int levelMode;

	// Stuff for moving the camera around
	public Vector3 cursorPos = Vector3.zero;
	/// <summary>
	/// Screen position of the pointer on the previous frame of a camera drag; both this and the
	/// current position are projected onto the y = 0 plane to get the pan step.
	/// </summary>
	private Vector3 prevMousePos;
	/// <summary>
	/// Previous pointer position, used for the sidebar scroll delta and, in MoveSelectedObject, for
	/// the move delta of the edit UI; it is updated after each use, so every delta covers one
	/// frame.
	/// </summary>
	private Vector2 dragStart;
	/// <summary>
	/// Set when a press starts inside buttonDrawer. It is cleared on release, or as soon as the
	/// pointer leaves the drawer, whether or not a piece was taken.
	/// </summary>
	private bool draggingSidebar;
	private bool draggingCamera;
	/// <summary>
	/// Sum of sidebar scroll and camera pan movement since the last press; a release with exactly 0
	/// counts as a click that picks a piece.
	/// </summary>
	private float dragAmount;
	/// <summary>
	/// Last frame's sidebar scroll step; after release it keeps scrolling the holder as momentum
	/// that decays by 0.9 per frame.
	/// </summary>
	private float lastDiff;

	// Stuff for the tabs in the Edit interface
	private float buttonHeight = 140f;
	public RectTransform buttonDrawer;
	public GameObject[] tabButtons; // Set index to the same as pieceTab enum listing
	public GameObject[] tabHolders; // Set index to the same as pieceTab enum listing
	public Color[] tabColors;
	/// <summary>
	/// Holder of the visible tab. Update dereferences it on every frame without a held button, so
	/// Start sets it through TabButtonPressed before the first Update.
	/// </summary>
	private GameObject activeTabHolder;
	public pieceTab activeTabType;
	/// <summary>
	/// Enabled piece count of the active tab; together with buttonHeight it sets how far the holder
	/// may scroll.
	/// </summary>
	private int activeTabPiecesCount;

	// Stuff for the UI for selected editor track piece
	public bool moveButtonDown;
	/// <summary>
	/// Set on the first MoveSelectedObject call of a move, so the move sound plays once and the
	/// release saves only when something actually moved.
	/// </summary>
	public bool objectMoved;
	/// <summary>
	/// While true and the button is held, circling the pointer around the edit UI turns the
	/// selected piece about its own up axis.
	/// </summary>
	public bool rotateButtonDown;
	public GameObject editObjectUI;
	public GameObject editObjectUICircle;
	public GameObject editUIRotateButton;
	public GameObject editUIUpButton;
	public GameObject editUIDownButton;
	public GameObject editUICloneButton;
	public GameObject editUIMirrorButton;
	/// <summary>
	/// Key into currentTrackData.trackPieces; any negative value, in practice int.MinValue, means
	/// nothing is selected.
	/// </summary>
	public int selectedId;
	public Material selectedMaterial;
	/// <summary>
	/// Used instead of selectedMaterial for meshes whose shader name contains Alpha or Particle.
	/// </summary>
	public Material selectedMaterialCutout;
	/// <summary>
	/// Height given to newly created Track pieces; it is updated when a Track piece is selected and
	/// when a height change is made.
	/// </summary>
	public float lastTrackYPos;
	/// <summary>
	/// Pointer position at the last applied move or rotation step; a held pointer that has not
	/// moved from it does nothing.
	/// </summary>
	private Vector3 lastDragButtonPos = Vector3.zero;

	// Geometry and collider helper lists
	public List<GameObject> dockButtons = new List<GameObject>();

	// Special materials for the top UI that recreate the UI preview
	// For grass materials, you also need to enable _Tiling and _Colormix in the material to re-enable _MainTex 
	public Material originalGrassMaterial;
	/// <summary>
	/// Materials are matched by name in InitSidebarTab; a preview mesh whose material carries one
	/// of the original names gets the matching ui material.
	/// </summary>
	public Material originalGrassMaterialSlope;
	public Material uiGrassMaterial;
	public Material originalWallMaterial;
	public Material uiWallMaterial;

	// Time of the last touch or mouse click
	private float lastTouchTime;

	private void OnEnable() {
	}

	// Use this for initialization
	private void Start() {

		// Selection id from the editor track pieces
		selectedId = int.MinValue;

		// Arranging and switching to the activeTabs
		ArrangeTabs();
		// Besides highlighting the tab, this sets activeTabHolder and activeTabPiecesCount, which
		// Update needs on every frame.
		TabButtonPressed(pieceTab.TrackStraight);

	}
	// Update is called once per frame
	private void Update() {

		// While the editor pause panel is showing, all editor input handling and edit-time
		// counting stop.
		if (GameState.Instance.gameUI.UIEditorPause.activeSelf) {
			return;
		}

		// Edit time grows only within 10 seconds of the last input; for example, after a 12 second
		// idle stretch nothing is added until the next touch.
		if (Time.time - lastTouchTime < 10f) {
			TrackManager.Instance.currentTrackData.editTime += Time.deltaTime;
		}

		// Speed and sensitivity parameters
		float zoomS = 0.05f;
		// zoomS scales both the pinch distance and the wheel value. With zoomL at 0, any change in
		// finger spacing zooms. rotateL is a threshold in degrees and rotateS a gain, so a 0.4°
		// twist is ignored and a 2° twist turns the camera by about 3.14.
		float zoomL = 0.0f;
		float rotateL = 0.5f;
		float rotateS = Mathf.PI / 2f;

		// Desktop key camera rotation and zoom
		if (Input.GetKey(KeyCode.Q)) {
			// Q and E turn the camera by a fixed 3 per frame in opposite directions, so the
			// turning speed depends on the frame rate.
			GameState.Instance.mainCamera.GetComponent<MainCamera>().SetCameraEditorAngleY(3f, false);
		}
		if (Input.GetKey(KeyCode.E)) {
			GameState.Instance.mainCamera.GetComponent<MainCamera>().SetCameraEditorAngleY(-3f, false);
		}

		// Mobile camera zoom and rotation
		if (Input.touchCount == 2) {

			// With two touches, all single-pointer handling below is skipped for this frame.
			Touch touchZero = Input.GetTouch(0);
			Touch touchOne = Input.GetTouch(1);

			if (touchZero.phase == TouchPhase.Moved || touchOne.phase == TouchPhase.Moved) {

				// The previous finger positions are rebuilt from deltaPosition, so pinch and twist
				// are measured over this frame only.
				Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
				Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

				float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
				float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

				// Positive when the fingers move together. For example, a spacing of 300 px last
				// frame and 250 px now gives 50, and 2.5 is passed to SetEditorZoom.
				float zDist = prevTouchDeltaMag - touchDeltaMag;

				if (Mathf.Abs(zDist) > zoomL) {
					zDist *= zoomS;
					GameState.Instance.mainCamera.GetComponent<MainCamera>().SetEditorZoom(zDist);
				}

				// Two finger rotation
				float angle = GameState.Angle(touchZero.position, touchOne.position);
				float prevAngle = GameState.Angle(touchZero.position - touchZero.deltaPosition, touchOne.position - touchOne.deltaPosition);

				// DeltaAngle wraps around, so a line between the fingers that goes from 359° to 1°
				// yields 2, not -358.
				float diffAngle = Mathf.DeltaAngle(prevAngle, angle);
				if (Mathf.Abs(diffAngle) > rotateL) {
					diffAngle *= rotateS;
					GameState.Instance.mainCamera.GetComponent<MainCamera>().SetCameraEditorAngleY(diffAngle, false);
				}
			}

			// Stop one finger camera movement, record last touch time
			draggingCamera = false;
			GameState.Instance.mainCamera.GetComponent<MainCamera>().Drag(draggingCamera);
			lastTouchTime = Time.time;

		} else {

			// Desktop scroll wheel camera zoom
			float scroll = Input.GetAxis("Mouse ScrollWheel");
			if (scroll != 0) {
				// Negated so that wheel-up gives a negative value, the same sign as spreading two
				// fingers apart.
				scroll = -scroll;
				scroll *= zoomS;
				GameState.Instance.mainCamera.GetComponent<MainCamera>().SetEditorZoom(scroll);
			}

			// Mouse Input 
			if (Input.GetMouseButtonDown(0)) {

				// Record last touch
				lastTouchTime = Time.time;

				// Record start for drag
				dragStart = Input.mousePosition;

				// If the the user clicked down on the object sidebar
				if (RectTransformUtility.RectangleContainsScreenPoint(buttonDrawer, dragStart, GameState.Instance.gameUI.UICamera)) {
					// A press on the drawer neither deselects nor pans; it only arms sidebar
					// scrolling or piece taking.
					draggingSidebar = true;
				}

				// Deselect button or track piece
				else {

					// Check if you clicked on any of the buttons, before going to gameplay
					if (selectedId >= 0 && !GameState.Instance.IsPointerOverUIObject()) {

						// Measured from the screen centre, not from editObjectUI's position.
						// buttonSize is the circle's width converted to screen pixels; for
						// example, width 100, scale 1 and screenScale 2 give 200 px, so presses
						// within 100 px of the centre start a move.
						float buttonSize = editObjectUICircle.GetComponent<RectTransform>().rect.width * editObjectUICircle.GetComponent<RectTransform>().localScale.x * GameState.screenScale;
						float distanceFromCenter = Vector2.Distance(new Vector2(Screen.width / 2f, Screen.height / 2f), Input.mousePosition);

						// Toggle Move mode if center is clicked
						if (distanceFromCenter < buttonSize / 2) {
							MoveButton(true);
						}

						// Turn off move mode and deselect
						else {
							// Pressing anywhere else in the scene ends move mode, clears the
							// selection and hides the edit UI.
							MoveButton(false);
							DeselectAllTrackPieces();
							editObjectUI.SetActive(false);
							selectedId = int.MinValue;
						}

					}

					// Move mode is off if starting point in empty space
					if (selectedId < 0 && !GameState.Instance.IsPointerOverUIObject()) {
						// This check runs after the one above, so a press that has just cleared
						// the selection also starts a camera pan. A press over UI does neither.
						draggingCamera = true;
						GameState.Instance.mainCamera.GetComponent<MainCamera>().Drag(draggingCamera);
					}

				}

				// Reset camera drag
				prevMousePos = Input.mousePosition;
				// Resetting here makes the first held frame pan by zero and lets the release tell
				// a click from a drag.
				cursorPos = Vector3.zero;
				dragAmount = 0;
			}
		
			if (Input.GetMouseButtonUp(0)) {

				// Record last touch
				lastTouchTime = Time.time;

				// Selecting a new track piece with click and release
				if (draggingCamera) {

					// Only a press that began a camera pan can select; after the pan is stopped, a
					// release with no movement at all is treated as a click.
					draggingCamera = false;
					GameState.Instance.mainCamera.GetComponent<MainCamera>().Drag(draggingCamera);
					GameState.Instance.mainCamera.GetComponent<MainCamera>().Drift();

					if (dragAmount == 0 && !GameState.Instance.IsPointerOverUIObject()) {
						Ray ray = GameState.Instance.mainCamera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);

						// Deselect any trackpiece
						DeselectAllTrackPieces();

						// Raycast
						RaycastHit[] hits;
						hits = Physics.RaycastAll(ray);
						Debug.Log("got " + hits.Length + " hits");
						if (hits.Length > 0) {
							// RaycastAll returns hits in no guaranteed order, so they are sorted
							// nearest first.
							Array.Sort(hits, 0, hits.Length, RaycastHitDistanceComparer.Default);
							// Only the nearest hit decides: a track piece is selected, anything
							// else clears the selection, and the loop breaks either way.
							for (int i = 0; i < hits.Length; i++) {
								int objectId = TrackManager.Instance.GetTrackPieceId(hits[i].collider.gameObject);
								Debug.Log("objectId:" + objectId + " hits[i].collider.gameObject.name:" + hits[i].collider.gameObject.name);
								if (objectId >= 0) {
									selectedId = objectId;
									break;
								} else {
									selectedId = int.MinValue;
									editObjectUI.SetActive(false);
									break;
								}
							}

							// Select selected track piece
							if (selectedId >= 0) {
								// Passing true moves the camera to the picked piece and plays the
								// select sound.
								SelectTrackPiece(selectedId, true, false);
							}
						}

						// Deselect selection
						else {
							selectedId = int.MinValue;
							editObjectUI.SetActive(false);
						}
					}

				}
				// Release always ends a sidebar drag; lastDiff stays so the holder keeps coasting.
				draggingSidebar = false;

				// Moving trackpiece: move or cancel
				if (moveButtonDown) {

					// A press on the move button that is released without motion just leaves move
					// mode; only a real move plays the place sound, refits the floor and saves.
					if (objectMoved) {

						// Place down playsound
						SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectPlace, transform.position, sfxCategory.UI, sfxPriority.High);

						// Resize floor
						GameState.Instance.floor.ResizeToBounds(TrackManager.Instance.CalculateCurrentTrackBounds(true), TrackManager.trackFloorPadding);

						// Save the track on adjustment
						TrackManager.Instance.SaveTrack(fileId, levelType, TrackManager.Instance.currentTrackData);

					}
					MoveButton(false);
				}

				// if there's a new piece make camera look over it
				if (selectedId >= 0 && TrackManager.Instance.currentTrackData.trackPieces.ContainsKey(selectedId)) {
					// After any release while a piece is selected, whether it was picked, moved or
					// newly dropped, the camera recentres on it.
					GameState.Instance.mainCamera.GetComponent<MainCamera>().MoveTo(TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position, false);
				}

			}

			// Moving things forward: creating a new track piece OR dragging the camera around
			if (Input.GetMouseButton(0)) {

				// Record last touch
				lastTouchTime = Time.time;

				// If the the user dragged on from a button in the sidebar
				if (draggingSidebar) {

					Vector2 currentPos = Input.mousePosition;

					// Dragging up from the sidebar
					if (RectTransformUtility.RectangleContainsScreenPoint(buttonDrawer, currentPos, GameState.Instance.gameUI.UICamera)) 
					{
						float diffX;
						if (GameState.landscape) {
							// The frame delta is converted to canvas units. For example, in
							// landscape a pointer that rises 30 px with screenScale 1.5 gives
							// diffX = 20, and the holder moves up by 20.
							diffX = -(dragStart - currentPos).y / GameState.screenScale;
						} else {
							diffX = -(dragStart - currentPos).x / GameState.screenScale;
						}
						activeTabHolder.GetComponent<RectTransform>().localPosition += new Vector3(GameState.landscape ? 0 : diffX, GameState.landscape ? diffX : 0, 0);
						dragAmount += Mathf.Abs(diffX);
						lastDiff = diffX;
						dragStart = currentPos;

					} 

					// Creating a new track piece from the sidebar
					else {

						float offsetY;
						int pieceId;
						if (GameState.landscape) {
							// Landscape: offsetY is how far the holder sits from the first
							// button's snap position (half the screen height minus half a button),
							// and the pointer's distance from the top plus that offset, divided by
							// buttonHeight and floored, gives the slot.
							offsetY = activeTabHolder.GetComponent<RectTransform>().localPosition.y - (Screen.height / GameState.screenScale / 2f - buttonHeight / 2f);
							pieceId = Mathf.FloorToInt(((Screen.height - currentPos.y) / GameState.screenScale + offsetY) / buttonHeight);
						} else {
							offsetY = activeTabHolder.GetComponent<RectTransform>().localPosition.x - (Screen.width / GameState.screenScale / 2f - buttonHeight / 2f);
							// Portrait example: Screen.width 1080, screenScale 1 and the holder at
							// its x snap limit of -470 give offsetY -940. Leaving at x = 300 gives
							// ceil(-(780 - 940) / 140) = ceil(1.14) = 2.
							pieceId = Mathf.CeilToInt(-((Screen.width - currentPos.x) / GameState.screenScale + offsetY) / buttonHeight);
						}

						Debug.Log("offsetY:" + offsetY + " currentPos.y/screenScale:" + currentPos.y / GameState.screenScale + " pieceId:" + pieceId);
						// A slot index without a piece gives null here, and the check below then
						// takes nothing.
						BuildingPieces.BuildingPiece newTrackPiece = GameState.buildingPieces.GetEnabledBuildingPiece(activeTabType, pieceId);

						// A piece is created only from a slot that holds one, while it is under its
						// limit. Leaving the drawer always ends the sidebar drag, so one drag can
						// take at most one piece.
						if (newTrackPiece != null && newTrackPiece.currentCount < newTrackPiece.maxCount) {
							// NewTrackPiece sets selectedId, which MoveButton and
							// MoveSelectedObject index with, so it must come first.
							NewTrackPiece(newTrackPiece, Input.mousePosition);
							GameState.buildingPieces.RefreshCurrentCounts();

							// Get piece playsound
							SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectTake, transform.position, sfxCategory.UI, sfxPriority.High);
							MoveButton(true);
							// Passing true places the new piece under the pointer at once without
							// the move sound; the drag that follows is handled as a normal move.
							MoveSelectedObject(true);
							Debug.Log("pieceName:" + newTrackPiece.name);
						}
						draggingSidebar = false;
					}
				}

				// Reset camera drag if we're moving an object
				if (moveButtonDown || rotateButtonDown) {
					// While a piece is being moved or rotated, pointer motion goes only to the
					// piece and not to the camera.
					draggingCamera = false;
				}

				// Dragging around the camera
				if (draggingCamera) {

					// Cursor difference for camera pan
					Vector3 currentCursorPos = Vector3.zero;
					// If a ray misses the ground plane, for example because it points above the
					// horizon, that position stays zero for this frame.
					Vector3 oldCursorPos = Vector3.zero;
					Ray ray = GameState.Instance.mainCamera.ScreenPointToRay(Input.mousePosition);
					Plane plane = new Plane(Vector3.up, Vector3.zero);
					float distance = 0;
					if (plane.Raycast(ray, out distance)) {
						currentCursorPos = ray.GetPoint(distance);
					}
					ray = GameState.Instance.mainCamera.GetComponent<Camera>().ScreenPointToRay(prevMousePos);
					if (plane.Raycast(ray, out distance)) {
						oldCursorPos = ray.GetPoint(distance);
					}
					// Negated so the ground point under the pointer stays under it. For example, a
					// ground point that moves from (2,0,5) to (3,0,5) pans the camera by (-1,0,0).
					cursorPos = -(currentCursorPos - oldCursorPos);

					// Camera-pan
					dragAmount += Mathf.Abs(cursorPos.magnitude);
					GameState.Instance.mainCamera.GetComponent<MainCamera>().Move(cursorPos);
					prevMousePos = Input.mousePosition;
				}

				// Moving an object with the original move ring style button (keeping in case we need it)
				if (moveButtonDown && Vector3.Distance(Input.mousePosition, lastDragButtonPos) > 0f) {
					// The first call of a move plays the move sound; the later calls only
					// reposition.
					MoveSelectedObject(false);
				}

				// Rotating an object
				if (rotateButtonDown && Vector3.Distance(Input.mousePosition, lastDragButtonPos) > 0f) {
					Vector2 currentMousePos = Input.mousePosition;
					Vector3 uiPos = editObjectUI.GetComponent<RectTransform>().transform.position;
					uiPos = GameState.Instance.gameUI.UICamera.GetComponent<Camera>().WorldToScreenPoint(uiPos);

					// The angle is taken between the vectors from the edit UI's screen centre to
					// the last and the current pointer, laid out on x/z with y up. For example,
					// with the centre at (500,500), a pointer that goes from (600,500) to
					// (500,600) gives a 90° turn.
					float angle = GameState.SignedAngleBetween(new Vector3(lastDragButtonPos.x - uiPos.x, 0, lastDragButtonPos.y - uiPos.y), new Vector3(currentMousePos.x - uiPos.x, 0, currentMousePos.y - uiPos.y), new Vector3(0, 1, 0));
					Quaternion rotation = Quaternion.AngleAxis(angle, TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.up);

					// The rotation is pre-multiplied about the piece's own up axis, so a piece
					// tilted onto a slope spins around its tilted axis.
					TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation = rotation * TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation;
					TrackManager.Instance.currentTrackData.trackPieces[selectedId].UpdatePosRotScale();
					lastDragButtonPos = currentMousePos;
				}
			}

			// If mouse NOT down
			else {
				// Drag sidebar
				if (lastDiff != 0f) {
					// Momentum: a step of 20 shrinks to 18, then 16.2, and so on; after 22 frames
					// it falls below 2 and stops.
					lastDiff *= 0.9f;
					RectTransform trans = activeTabHolder.GetComponent<RectTransform>();
					trans.localPosition += new Vector3(GameState.landscape ? 0 : lastDiff, GameState.landscape ? lastDiff : 0, 0);
					if (Mathf.Abs(lastDiff) < 2f) {
						lastDiff = 0f;
					}
				}

				// Bounce off edges and snap for active holder
				if (GameState.landscape) {
					if (activeTabHolder.GetComponent<RectTransform>().localPosition.y < Screen.height / GameState.screenScale / 2 - buttonHeight / 2) {
						activeTabHolder.GetComponent<RectTransform>().localPosition = Vector3.Lerp(activeTabHolder.GetComponent<RectTransform>().localPosition, new Vector3(activeTabHolder.GetComponent<RectTransform>().localPosition.x, Screen.height / GameState.screenScale / 2 - buttonHeight / 2, activeTabHolder.GetComponent<RectTransform>().localPosition.z), 0.2f);
					}
					float scrollLimit = -Screen.height / GameState.screenScale / 2 - buttonHeight / 2 + buttonHeight * activeTabPiecesCount;
					if (activeTabHolder.GetComponent<RectTransform>().localPosition.y > scrollLimit) {
						activeTabHolder.GetComponent<RectTransform>().localPosition = Vector3.Lerp(activeTabHolder.GetComponent<RectTransform>().localPosition, new Vector3(activeTabHolder.GetComponent<RectTransform>().localPosition.x, scrollLimit, activeTabHolder.GetComponent<RectTransform>().localPosition.z), 0.2f);
					}
				} else {
					// Portrait mirrors landscape on x: the upper limit is the first button's snap
					// position, and the lower limit moves left by one buttonHeight per piece.
					float scrollLimit = -Screen.width / GameState.screenScale / 2 + buttonHeight / 2;
					if (activeTabHolder.GetComponent<RectTransform>().localPosition.x > scrollLimit) {
						activeTabHolder.GetComponent<RectTransform>().localPosition = Vector3.Lerp(activeTabHolder.GetComponent<RectTransform>().localPosition, new Vector3(scrollLimit, activeTabHolder.GetComponent<RectTransform>().localPosition.y, activeTabHolder.GetComponent<RectTransform>().localPosition.z), 0.2f);
					}
					scrollLimit = Screen.width / GameState.screenScale / 2 + buttonHeight / 2 - buttonHeight * activeTabPiecesCount;
					if (activeTabHolder.GetComponent<RectTransform>().localPosition.x < scrollLimit) {
						activeTabHolder.GetComponent<RectTransform>().localPosition = Vector3.Lerp(activeTabHolder.GetComponent<RectTransform>().localPosition, new Vector3(scrollLimit, activeTabHolder.GetComponent<RectTransform>().localPosition.y, activeTabHolder.GetComponent<RectTransform>().localPosition.z), 0.2f);
					}
				}

				// Camera drift
				if (cursorPos.magnitude != 0f) {
					// The pan vector decays by 0.9 per frame and is zeroed below 0.01.
					cursorPos *= 0.9f;
					if (Mathf.Abs(cursorPos.magnitude) < 0.01f) {
						cursorPos = Vector3.zero;
					}
				}
			}
		}

	}

	/// <summary>
	/// Runs after every Update, so the edit UI follows the piece after this frame's camera changes;
	/// during move mode MoveSelectedObject positions the UI from pointer deltas instead.
	/// </summary>
	private void LateUpdate() {

		// Editing tweaks to the position of the editObjectUI
		if (selectedId >= 0 && TrackManager.Instance.currentTrackData.trackPieces.ContainsKey(selectedId) && !moveButtonDown) {
			EditUIForId(selectedId, false);
		}
	}
	/// <summary>
	/// Turning move mode on records the pointer position, so the first move step has a zero delta.
	/// It needs selectedId to be a key in trackPieces, and it shows a Track piece's instance.
	/// </summary>
	public void MoveButton(bool _down) {
		moveButtonDown = _down;
		if (moveButtonDown) {
			dragStart = Input.mousePosition;
			lastDragButtonPos = Input.mousePosition;

			// Activate the selected support pillar 
			if (TrackManager.Instance.currentTrackData.trackPieces[selectedId].type == pieceType.Track) {
				TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.SetActive(true);
			}
		} else {
			objectMoved = false;
		}
	}
	/// <summary>
	/// Shifts the edit UI by the pointer delta in canvas units, then maps the UI's world position
	/// through the UI camera's viewport into a main-camera world point that becomes the aim point
	/// for the piece.
	/// </summary>
	private void MoveSelectedObject(bool _new) {
		Vector2 currentMousePos = Input.mousePosition;
		Vector2 dragButtonDif = -(dragStart - currentMousePos) / GameState.screenScale;
		RectTransform trans = editObjectUI.GetComponent<RectTransform>();
		trans.localPosition += new Vector3(dragButtonDif.x, dragButtonDif.y, 0);
		Vector3 ringPos = editObjectUI.GetComponent<RectTransform>().transform.position;
		ringPos = GameState.Instance.gameUI.UICamera.GetComponent<Camera>().WorldToViewportPoint(ringPos);
		ringPos = GameState.Instance.mainCamera.GetComponent<Camera>().ViewportToWorldPoint(ringPos);
		MoveSelectedObject(_new, ringPos);
		dragStart = currentMousePos;
		lastDragButtonPos = currentMousePos;
	}
	/// <summary>
	/// Casts a ray from the main camera through _piecePos and picks a target point for the piece
	/// according to its type and settings. Track pieces are snapped to whole x and z, and every
	/// step refits the floor.
	/// </summary>
	private void MoveSelectedObject(bool _new, Vector3 _piecePos) {

		if (!objectMoved) {
			if (!_new) {
				SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectMove, transform.position, sfxCategory.UI, sfxPriority.High);
			}
			objectMoved = true;
		}

		RaycastHit hit;
		Vector3 cameraDir = (_piecePos - GameState.Instance.mainCamera.GetComponent<Camera>().transform.position).normalized;
		Quaternion rotation = TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation;
		if (TrackManager.Instance.currentTrackData.trackPieces[selectedId].type == pieceType.Obstacle || TrackManager.Instance.currentTrackData.trackPieces[selectedId].type == pieceType.Decoration) {

			Ray ray = new Ray(GameState.Instance.mainCamera.GetComponent<Camera>().transform.position, cameraDir);

			// Determine the lowest point of the piece
			if (TrackManager.Instance.currentTrackData.trackPieces[selectedId].snapOnlyToFloor) {
				// bottomDistance becomes the height of the pivot above the piece's lowest vertex,
				// measured with the rotation cleared. For example, a pivot at y 3 with the lowest
				// vertex at 2.4 gives 0.6, so the piece sits on the floor plane raised by 0.6.
				float bottomDistance = float.MaxValue;

				Quaternion prevRot = TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation;
				TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation = Quaternion.identity;
				foreach (MeshRenderer mesh in TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.GetComponentsInChildren<MeshRenderer>(true)) {
					float newY = GetLowestPoint(mesh.gameObject).y;
					if (newY < bottomDistance) {
						bottomDistance = newY;
					}
				}
				TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation = prevRot;

				bottomDistance = TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position.y - bottomDistance;

				Vector3 floorPos = GameState.Instance.floor.transform.position;
				Plane floorPlane = new Plane(Vector3.up, floorPos + new Vector3(0, bottomDistance, 0));
				float distance = 0;
				if (floorPlane.Raycast(ray, out distance)) {
					_piecePos = ray.GetPoint(distance);
				} else {
					// If the ray never meets the raised floor plane, for example when looking
					// above the horizon, the piece goes to the floor's position at that height.
					_piecePos = floorPos + new Vector3(0, bottomDistance, 0);
				}
			}
			// Snapping to the floor, the nearest track piece, or the camera plane
			else {
				// The ray only tests colliders on the Floor layer.
				bool hitFloor = Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Floor"));

				// When the centre ray misses, a Fan retries the floor ray shifted half a unit along
				// each horizontal axis. Only the first ray that hits replaces hit, so a near miss
				// through a gap can still snap.
				if (!hitFloor && TrackManager.Instance.currentTrackData.trackPieces[selectedId].name.Equals("Fan")) {

					float delta = 0.5f;

					ray = new Ray(GameState.Instance.mainCamera.GetComponent<Camera>().transform.position + new Vector3(delta, 0, 0), cameraDir);
					if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Floor"))) {
						hitFloor = true;
					} else {
						ray = new Ray(GameState.Instance.mainCamera.GetComponent<Camera>().transform.position + new Vector3(-delta, 0, 0), cameraDir);
						if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Floor"))) {
							hitFloor = true;
						} else {
							ray = new Ray(GameState.Instance.mainCamera.GetComponent<Camera>().transform.position + new Vector3(0, 0, delta), cameraDir);
							if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Floor"))) {
								hitFloor = true;
							} else {
								ray = new Ray(GameState.Instance.mainCamera.GetComponent<Camera>().transform.position + new Vector3(0, 0, -delta), cameraDir);
								if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Floor"))) {
									hitFloor = true;
								}
							}
						}
					}
				}

				if (hitFloor) {

					// Same bottom offset as above, so the piece rests on the surface that was hit
					// instead of sinking into it by its pivot height.
					float bottomDistance = float.MaxValue;

					Quaternion prevRot = TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation;
					TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation = Quaternion.identity;
					foreach (MeshRenderer mesh in TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.GetComponentsInChildren<MeshRenderer>(true)) {
						float newY = GetLowestPoint(mesh.gameObject).y;
						if (newY < bottomDistance) {
							bottomDistance = newY;
						}
					}
					TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation = prevRot;
					bottomDistance = TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position.y - bottomDistance;

					// The hit distance is applied along the camera's centre ray; the plane through
					// that point, raised by the offset, is where the aim ray places the piece.
					Vector3 camForwardPos = GameState.Instance.mainCamera.GetComponent<Camera>().transform.position + cameraDir.normalized * hit.distance;
					Plane plane = new Plane(Vector3.up, camForwardPos + new Vector3(0, bottomDistance, 0));
					float distance = 0;
					if (plane.Raycast(ray, out distance)) {
						_piecePos = ray.GetPoint(distance);
					} else {
						_piecePos = camForwardPos + new Vector3(0, bottomDistance, 0);
					}

					// Also adjust the rotation of the piece to be vertical with the surface normal
					rotation = Quaternion.FromToRotation(TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.up, hit.normal) * TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation;
				} else {

					// Off the floor, a Decoration lands on the nearest hit that is neither itself
					// nor a direct child of it. Other types stay on a horizontal plane at their
					// own height rounded to half units; for example, a height of 1.3 becomes
					// round(2.6) / 2 = 1.5.
					if (TrackManager.Instance.currentTrackData.trackPieces[selectedId].type == pieceType.Decoration) {

						RaycastHit[] hits = Physics.RaycastAll(ray);
						if (hits.Length > 0) {

							Array.Sort(hits, 0, hits.Length, RaycastHitDistanceComparer.Default);

							for (int i = 0; i < hits.Length; i++) {
								if (hits[i].collider.gameObject != TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance &&
									hits[i].collider.gameObject.transform.parent.gameObject != TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance) {

									float bottomDistance = float.MaxValue;
									Quaternion prevRot = TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation;
									TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation = Quaternion.identity;
									foreach (MeshRenderer mesh in TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.GetComponentsInChildren<MeshRenderer>(true)) {
										float newY = GetLowestPoint(mesh.gameObject).y;
										if (newY < bottomDistance) {
											bottomDistance = newY;
										}
									}
									TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation = prevRot;
									bottomDistance = TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position.y - bottomDistance;

									Vector3 camForwardPos = GameState.Instance.mainCamera.GetComponent<Camera>().transform.position + cameraDir.normalized * hits[i].distance;
									Plane plane = new Plane(Vector3.up, camForwardPos + new Vector3(0, bottomDistance, 0));
									float distance = 0;
									if (plane.Raycast(ray, out distance)) {
										_piecePos = ray.GetPoint(distance);
									} else {
										_piecePos = camForwardPos + new Vector3(0, bottomDistance, 0);
									}
									break;
								}
							}
						} else {
							ray = new Ray(GameState.Instance.mainCamera.GetComponent<Camera>().transform.position, cameraDir);
							// With nothing hit at all, a Decoration slides on a horizontal plane
							// at its current height.
							Plane plane = new Plane(Vector3.up, TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position);
							float distance = 0;
							if (plane.Raycast(ray, out distance)) {
								_piecePos = ray.GetPoint(distance);
							}
						}
					} else {
						ray = new Ray(GameState.Instance.mainCamera.GetComponent<Camera>().transform.position, cameraDir);
						Vector3 piecePos = TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position;
						Plane plane = new Plane(Vector3.up, new Vector3(piecePos.x, Mathf.Round(2 * piecePos.y) / 2f, piecePos.z));
						float distance = 0;
						if (plane.Raycast(ray, out distance)) {
							_piecePos = ray.GetPoint(distance);
						}
					}
					// When the piece is not over the floor it is stood upright again.
					rotation = Quaternion.FromToRotation(TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.up, Vector3.up) * TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation;
				}
			}

		} else {

			// Pieces that are neither Obstacle nor Decoration follow the pointer on the y = 0
			// plane; Track pieces keep their own height in the snap below.
			Ray ray = new Ray(GameState.Instance.mainCamera.GetComponent<Camera>().transform.position, cameraDir);
			Plane plane = new Plane(Vector3.up, Vector3.zero);
			float distance = 0;
			if (plane.Raycast(ray, out distance)) {
				_piecePos = ray.GetPoint(distance);
			}
		}

		// Snap track piece position in x z plane
		if (TrackManager.Instance.currentTrackData.trackPieces[selectedId].type == pieceType.Track) {
			Vector3 prevPos = TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position;
			// For example, an aim point of (2.4, 0, 3.6) moves a Track piece to (2, its height,
			// 4); the snap sound plays only when the cell changes.
			Vector3 newPos = new Vector3(Mathf.Round(_piecePos.x), TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position.y, Mathf.Round(_piecePos.z));
			TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position = newPos;
			if (prevPos != newPos) {
				SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectSnap, transform.position, sfxCategory.UI, sfxPriority.High);
			}
		} else {
			TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.position = _piecePos;
		}
		TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.transform.rotation = rotation;
		TrackManager.Instance.currentTrackData.trackPieces[selectedId].UpdatePosRotScale();

		// Update line for teleport
		if (TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.GetComponent<Teleport>() != null) {
			// A Teleport's line follows the piece while it moves.
			TrackManager.Instance.currentTrackData.trackPieces[selectedId].instance.GetComponent<Teleport>().UpdateLine();
		}

		// Let the floor expand / resize if the track moves
		GameState.Instance.floor.ResizeToBounds(TrackManager.Instance.CalculateCurrentTrackBounds(true), TrackManager.trackFloorPadding);
	}

	// Make a new track piece and reset the object selection
	public void NewTrackPiece(BuildingPieces.BuildingPiece _piece, Vector3 _pos) {

		// Deselects first so the current piece's materials are restored before selectedId is
		// replaced.
		DeselectAllTrackPieces();

		Vector3 pos = Vector3.zero;
		Ray ray = GameState.Instance.mainCamera.GetComponent<Camera>().ScreenPointToRay(_pos);
		Plane plane = new Plane(Vector3.up, Vector3.zero);
		float distance = 0;
		// The screen point is projected onto y = 0; if the ray misses, the piece starts at the
		// origin.
		if (plane.Raycast(ray, out distance)) {
			pos = ray.GetPoint(distance);
		}

		// The prefab path is chosen by the piece's tab index plus its name.
		GameObject go = (GameObject)Instantiate(Resources.Load(GameState.prefabsPiecesPath[(int)_piece.tab] + _piece.name), Vector3.zero, Quaternion.identity);
		go.transform.position = pos;
		if (_piece.type == pieceType.Track) {
			// New Track pieces start at the height of the last Track piece that was selected or
			// adjusted.
			go.transform.position = new Vector3(go.transform.position.x, lastTrackYPos, go.transform.position.z);
		}
		go.SetActive(true);

		// Add to track and down below destroy all rigidbodies so that they don't mess with anything
		Rigidbody[] rigidbodies = go.GetComponentsInChildren<Rigidbody>(true);
		for (int i = 0; i < rigidbodies.Length; i++) {
			DestroyImmediate(rigidbodies[i]);
		}

		// Add to track and select the new object
		TrackManager.TrackPiece trackPiece = TrackManager.Instance.AddTrackPiece(TrackManager.Instance.GetAvailableTrackPieceIndex(), _piece, go);
		// The new piece becomes the selection at once, so the calls that follow (MoveButton,
		// MoveSelectedObject, CloneSelectedPiece's adjustments) act on it.
		selectedId = trackPiece.id;

		// Link teleports together
		if (go.CompareTag("Teleport")) {
			TrackManager.Instance.LinkTeleport(trackPiece);
		}

		// Passing false and true keeps the camera still and skips the select sound, since the take
		// sound is played by the caller.
		SelectTrackPiece(selectedId, false, true);
	}

	// Do things when you select a track piece
	private void SelectTrackPiece(int _id, bool _moveCamera, bool _new) {
		if (TrackManager.Instance.currentTrackData.trackPieces.ContainsKey(_id)) {

			// Change the materials to the selection material
			GameObject pieceToSelect = TrackManager.Instance.currentTrackData.trackPieces[_id].instance;
			MeshRenderer[] meshes = pieceToSelect.GetComponentsInChildren<MeshRenderer>(true);
			foreach (MeshRenderer mesh in meshes) {
				// A mesh that already carries OriginalMaterialScript is skipped, so selecting
				// twice never stores the selection material as the original; meshes named Range
				// keep their material.
				if (mesh.gameObject.GetComponent<OriginalMaterialScript>() == null && !mesh.gameObject.name.Equals("Range")) {
					mesh.gameObject.AddComponent<OriginalMaterialScript>().originalMaterial = mesh.material;
					// Reading mesh.material gives a per-renderer instance, and the original
					// texture is copied onto the selection material so the piece still shows its
					// texture.
					mesh.material = mesh.sharedMaterial.shader.name.Contains("Alpha") || mesh.sharedMaterial.shader.name.Contains("Particle") ? selectedMaterialCutout : selectedMaterial;
					mesh.material.mainTexture = mesh.gameObject.GetComponent<OriginalMaterialScript>().originalMaterial.mainTexture;
				}
			}

			// Store last track piece y position
			if (TrackManager.Instance.currentTrackData.trackPieces[_id].type == pieceType.Track) {
				// Selecting a Track piece makes its height the one used for later new Track
				// pieces.
				lastTrackYPos = TrackManager.Instance.currentTrackData.trackPieces[_id].pos.y;

				TrackManager.Instance.currentTrackData.trackPieces[_id].instance.SetActive(true);
			}

			// Opening the edit interface and focusing on the gameobject to edit
			EditUIForId(_id, !_moveCamera);

			// Move the camera to the selected piece
			if (_moveCamera) {
				GameState.Instance.mainCamera.GetComponent<MainCamera>().MoveTo(TrackManager.Instance.currentTrackData.trackPieces[_id].instance.transform.position, false);
			}

			// Initiate the ui editor
			cursorPos = Vector3.zero;

			// Play a select object sound
			if (!_new) {
				SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectSelect, transform.position, sfxCategory.UI, sfxPriority.High);
			}
		} else {
			editObjectUI.SetActive(false);
		}
	}
	// Deselect the current track piece
	private void DeselectAllTrackPieces() {
		if (TrackManager.Instance.currentTrackData.trackPieces.ContainsKey(selectedId)) {
			// Deselect current selected as well
			DeselectTrackPiece(selectedId);
		}
	}
	/// <summary>
	/// Restores the root object's material, then recurses into childrenIds, then every child mesh.
	/// An id that is not in trackPieces is ignored.
	/// </summary>
	private void DeselectTrackPiece(int _trackId) {
		if (TrackManager.Instance.currentTrackData.trackPieces.ContainsKey(_trackId)) {

			// Revert to the original material
			if (TrackManager.Instance.currentTrackData.trackPieces[_trackId].instance.GetComponent<OriginalMaterialScript>() != null) {
				TrackManager.Instance.currentTrackData.trackPieces[_trackId].instance.GetComponent<MeshRenderer>().material = TrackManager.Instance.currentTrackData.trackPieces[_trackId].instance.GetComponent<OriginalMaterialScript>().originalMaterial;
				// DestroyImmediate removes the marker at once, so a reselection in the same frame
				// adds a fresh one and stores the restored material.
				DestroyImmediate(TrackManager.Instance.currentTrackData.trackPieces[_trackId].instance.GetComponent<OriginalMaterialScript>());
				TrackManager.Instance.currentTrackData.trackPieces[_trackId].UpdatePosRotScale();
			}

			// Run for all childer
			for (int i = 0; i < TrackManager.Instance.currentTrackData.trackPieces[_trackId].childrenIds.Count; i++) {
				DeselectTrackPiece(TrackManager.Instance.currentTrackData.trackPieces[_trackId].childrenIds[i]);
			}

			MeshRenderer[] meshes = TrackManager.Instance.currentTrackData.trackPieces[_trackId].instance.GetComponentsInChildren<MeshRenderer>(true);

			// Revert the materials to the original materials
			foreach (MeshRenderer mesh in meshes) {
				if (mesh.gameObject.GetComponent<OriginalMaterialScript>() != null) {
					mesh.material = mesh.gameObject.GetComponent<OriginalMaterialScript>().originalMaterial;
					DestroyImmediate(mesh.gameObject.GetComponent<OriginalMaterialScript>());
				}
			}
		}
	}

	// Deleting a selected track piece
	public void DeleteSelectedPiece() {
		// Deselection comes before deletion because it acts only on ids that are still in
		// trackPieces.
		DeselectAllTrackPieces();
		TrackManager.Instance.DeleteTrackPiece(selectedId);
		editObjectUI.SetActive(false);
		selectedId = int.MinValue;

		// Resize floor
		GameState.Instance.floor.ResizeToBounds(TrackManager.Instance.CalculateCurrentTrackBounds(true), TrackManager.trackFloorPadding);
		TrackManager.Instance.SaveTrack(fileId, levelType, TrackManager.Instance.currentTrackData);
	}
	public void RotateSelectedPiece() {

		// Rotate and mirror save immediately; a height change does not.
		TrackManager.Instance.RotateTrackPiece(selectedId);

		// Save file after making changes
		TrackManager.Instance.SaveTrack(fileId, levelType, TrackManager.Instance.currentTrackData);

	}
	public void ChangeHeightForSelectedPiece(int _direction) {

		// Save new last track y position and change the height of the current
		lastTrackYPos = TrackManager.Instance.ChangeTrackPieceHeight(selectedId, _direction);
	}
	public void MirrorSelectedPiece() {

		TrackManager.Instance.MirrorTrackPiece(selectedId);

		// Save file after making changes
		TrackManager.Instance.SaveTrack(fileId, levelType, TrackManager.Instance.currentTrackData);

	}
	/// <summary>
	/// The new piece is spawned at screen centre and then copies the original's mirroring, rotation
	/// and scale. It is moved to the right of the original by 1.1 times the original's bounds width
	/// (for example, width 4 gives 4.4) and saved.
	/// </summary>
	public void CloneSelectedPiece() {

		// Selected piece info
		TrackManager.TrackPiece selectedPiece = TrackManager.Instance.GetTrackPieceWithId(selectedId);
		if (selectedPiece != null) {

			// Create a new piece
			BuildingPieces.BuildingPiece newPiece = GameState.buildingPieces.GetBuildingPiece(selectedPiece.name, selectedPiece.type);
			// After this call selectedId refers to the clone, while selectedPiece still holds the
			// original.
			NewTrackPiece(newPiece, new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
			GameState.buildingPieces.RefreshCurrentCounts();
			SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiObjectTake, transform.position, sfxCategory.UI, sfxPriority.High);

			// Apply changes from current piece
			TrackManager.TrackPiece piece = TrackManager.Instance.GetTrackPieceWithId(selectedId);
			if (selectedPiece.mirrored) {
				TrackManager.Instance.MirrorTrackPiece(selectedId);
			}
			piece.instance.transform.rotation = selectedPiece.instance.transform.rotation;
			piece.instance.transform.localScale = selectedPiece.instance.transform.localScale;

			// Place to the right, reduce overlap
			piece.instance.transform.position = selectedPiece.instance.transform.position + new Vector3(selectedPiece.bounds.size.x * 1.1f, 0, 0);
			Debug.Log("CloneSelectedPiece, selectedPiece.bounds.size:" + selectedPiece.bounds.size);

			// Update with the correct location
			piece.UpdatePosRotScale();

			// Begin moving
			MoveSelectedObject(true, piece.instance.transform.position);

			// Save file after making changes
			TrackManager.Instance.SaveTrack(fileId, levelType, TrackManager.Instance.currentTrackData);
		}

	}

	// Editor UI functions
	public void EditUIForId(int _id, bool _centerOnMoveButton) {

		if (TrackManager.Instance.currentTrackData.trackPieces.ContainsKey(_id)) {
			Vector3 pos = TrackManager.Instance.currentTrackData.trackPieces[_id].instance.transform.position;
			RectTransform canvas = GameState.Instance.gameUI.GetComponent<Canvas>().GetComponent<RectTransform>();
			Vector2 screenPos = GameState.Instance.mainCamera.GetComponent<Camera>().WorldToViewportPoint(pos);
			Vector2 proportionalPosition = new Vector2(screenPos.x * canvas.sizeDelta.x - canvas.sizeDelta.x * 0.5f, screenPos.y * canvas.sizeDelta.y - (canvas.sizeDelta.y * 0.5f));
			editObjectUI.GetComponent<RectTransform>().anchoredPosition = proportionalPosition;
			editObjectUI.GetComponent<RectTransform>().localPosition = new Vector3(editObjectUI.GetComponent<RectTransform>().localPosition.x, editObjectUI.GetComponent<RectTransform>().localPosition.y, 0);
			editUIUpButton.SetActive(TrackManager.Instance.currentTrackData.trackPieces[_id].type == pieceType.Track);
			editUIDownButton.SetActive(TrackManager.Instance.currentTrackData.trackPieces[_id].type == pieceType.Track);
			editUIMirrorButton.SetActive(TrackManager.Instance.currentTrackData.trackPieces[_id].type != pieceType.Obstacle);

			// Check if another copy of the selected piece can be added
			TrackManager.TrackPiece piece = TrackManager.Instance.GetTrackPieceWithId(_id);
			if (piece != null) {
				BuildingPieces.BuildingPiece buildingPiece = GameState.buildingPieces.GetBuildingPiece(piece.name, piece.type);
				// Clone is offered only while the piece's building type is below its maximum
				// count.
				editUICloneButton.SetActive(buildingPiece.currentCount < buildingPiece.maxCount);
			}

			// Activate the game object
			editObjectUI.SetActive(true);
		} else {
			editObjectUI.SetActive(false);
		}
	}

	// Arranging parameters for the game
	public void InitEditorTrack() {

		editObjectUI.SetActive(false);

		bool newTrack = false;
		TrackManager.Instance.editorTrack = true;
		TrackManager.Instance.goodBadTrack = false;
		TrackManager.Instance.tournamentTrack = false;
		TrackManager.Instance.ClearTrack();
		TrackManager.Instance.SetTrackAngle(0.0f);

		// Mapped from TrackSelectMenu, load it up and create a thumbnail for it
		if (inGameLevel) {

			TrackManager.Instance.LoadTrack(TrackManager.currentTrackId, true, true, levelType, out TrackManager.Instance.currentTrackData);
			TrackManager.Instance.BuildTrack(TrackManager.Instance.currentTrackData, true);
			// currentTrackId is switched to fileId, so later loads, such as in TestTrack, read the
			// saved copy.
			TrackManager.currentTrackId = fileId;
			TrackManager.Instance.SaveTrack(fileId, levelType, TrackManager.Instance.currentTrackData);
			TrackManager.Instance.SaveTrackScreenshot(levelType);
		} 

		// Load from start button
		else if (TrackManager.Instance.LoadTrack(TrackManager.currentTrackId, false, false, levelType, out TrackManager.Instance.currentTrackData)) {
			TrackManager.Instance.BuildTrack(TrackManager.Instance.currentTrackData, false);
		} 

		// Create a new track
		else {
			newTrack = true;
		}
		inGameLevel = false;

		// New level setup stuff
		if (newTrack) {
			GameState.Instance.floor.gameObject.SetActive(true);
			GameState.Instance.floor.ResizeToBounds(TrackManager.Instance.CalculateCurrentTrackBounds(true), TrackManager.trackFloorPadding);
			// A new track gets a random seed in [0, 100000) and this editor's levelMode before the
			// floor is decorated and saved.
			TrackManager.Instance.currentTrackData.seed = UnityEngine.Random.Range(0, 100000);
			TrackManager.Instance.currentTrackData.levelMode = levelMode;

			GameState.Instance.floor.DecorateFloor();

			// Save the track
			TrackManager.Instance.SaveTrack(fileId, levelType, TrackManager.Instance.currentTrackData);
			TrackManager.Instance.SaveTrackScreenshot(levelType);
		}

		// Enable or disable gems in edit mode if editorTesting is false
		if (!GameState.Instance.editorTesting) {
			if (TrackManager.Instance.currentTrackData.levelMode == 0 /* Time trial */) {
				GameState.buildingPieces.SetEnabled("Coin", pieceType.Obstacle, false);
			} else {
				GameState.buildingPieces.SetEnabled("Coin", pieceType.Obstacle, true);
			}

			// Track blocks
			for (int i = 0; i < Enum.GetValues(typeof(pieceTab)).Length; i++) {
				// Each tab's holder and prefab path are looked up by the tab's enum position.
				InitSidebarTab(i, (pieceTab)i, tabHolders[i], GameState.prefabsPiecesPath[i]);
			}

			activeTabType = pieceTab.TrackStraight;
			TabButtonPressed(activeTabType);
		}
	}
	public void ChangeTab(pieceTab _index) {

		activeTabType = _index;
		TabButtonPressed(activeTabType);
	}

	// Adding buttons to the sidebar for track pieces
	private void InitSidebarTab(int _tabId, pieceTab _tab, GameObject _tabHolder, string _path) {

		_tabHolder.GetComponent<RectTransform>().anchoredPosition = GameState.landscape ? new Vector2(70, 0) : new Vector2(0, 70);

		for (int i = 0; i < GameState.buildingPieces.GetEnabledBuildingPiecesCount(_tab); i++) {

			GameObject button = (GameObject)Instantiate(Resources.Load(GameState.prefabsPath + "TrackPieceButton"), new Vector3(GameState.landscape ? 0 : i * buttonHeight, GameState.landscape ? -i * buttonHeight : 0, 0), Quaternion.identity);
			button.SetActive(true);
			button.transform.SetParent(_tabHolder.transform, false);
			dockButtons.Add(button);

			// Button new count and text
			BuildingPieces.BuildingPiece piece = GameState.buildingPieces.GetEnabledBuildingPiece(_tab, i);

			// Limit the maximum number of permited blocks
			if (piece.maxCount < BuildingPieces.Unlimited) {
				button.GetComponent<TrackPieceButton>().countText.enabled = true;
				// Shows the remaining count, for example x3 for a maximum of 5 with 2 placed.
				button.GetComponent<TrackPieceButton>().countText.text = "x" + (piece.maxCount - piece.currentCount);
				button.GetComponent<TrackPieceButton>().disabledOverlayImage.enabled = piece.currentCount >= piece.maxCount;
			} else {
				button.GetComponent<TrackPieceButton>().countText.enabled = false;
				button.GetComponent<TrackPieceButton>().disabledOverlayImage.enabled = false;
			}

			// Assign group for enabling and disabling
			piece.button = button.GetComponent<TrackPieceButton>();

			// Instantiate the piece that belongs in the button
			GameObject buttonPiece = new GameObject("TrackPiece");
			buttonPiece.transform.localPosition = new Vector3(0, 0, -100f);
			buttonPiece.transform.localRotation = _tab == pieceTab.Decoration ? Quaternion.Euler(-20f, -20f, 10f) : Quaternion.Euler(-75f, -20f, 0f);
			buttonPiece.transform.SetParent(button.transform, false);
			GameObject go = (GameObject)Instantiate(Resources.Load(_path + piece.name), Vector3.zero, Quaternion.identity);
			go.SetActive(true);
			// The preview and all of its children move to the UI layer so that only the UI camera
			// renders them.
			go.layer = LayerMask.NameToLayer("UI");
			Transform[] transforms = go.GetComponentsInChildren<Transform>(true);
			foreach (Transform transform in transforms) {
				transform.gameObject.layer = LayerMask.NameToLayer("UI");
			}

			// Scale up a bit more to offset it being cut off by bounce scaling
			float extraScale = 1f;

			// Reset rotation to zero and set bounds after resetting
			Quaternion rotation = go.transform.rotation;
			go.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
			Bounds encapsulated = new Bounds(go.transform.position, Vector3.zero);
			foreach (MeshRenderer mesh in go.GetComponentsInChildren<MeshRenderer>(false)) {
				// Bounds are measured with the rotation cleared, and meshes tagged Particles are
				// left out so effects do not inflate the size.
				if (!mesh.tag.Equals("Particles")) {
					encapsulated.Encapsulate(mesh.bounds);
				}
				// Apply the simplified textures
				if (mesh.sharedMaterial.name.Equals(originalGrassMaterial.name) || mesh.sharedMaterial.name.Equals(originalGrassMaterialSlope.name)) {
					mesh.material = uiGrassMaterial;
				}
				if (mesh.sharedMaterial.name.Equals(originalWallMaterial.name)) {
					mesh.material = uiWallMaterial;
				}
			}
			// The bounds centre is made relative to the preview's position so it can recentre the
			// scaled model.
			Vector3 center = encapsulated.center - go.transform.position;
			encapsulated.center = center;
			go.transform.rotation = rotation;

			// Calculate the piece center and size
			Vector3 pieceCenter = encapsulated.center;
			Vector3 pieceSize = encapsulated.size;

			// Scale it to fit better
			float pieceScale = 1f;
			if (_tab == pieceTab.Obstacle) {
				// Obstacles use 80 divided by their largest size, clamped: a size of 2 gives 80 ×
				// 0.5 = 40. Other tabs weigh x by a third and y and z by a half: a size of (6,1,2)
				// gives 35 × 0.5 = 17.5.
				pieceScale = 80 * Mathf.Clamp(1 / Mathf.Max(pieceSize.x, pieceSize.y, pieceSize.z), 0.3f, 1.6f);
			} else {
				pieceScale = 35 * Mathf.Clamp(1 / Mathf.Max(pieceSize.x / 3, pieceSize.y / 2, pieceSize.z / 2), 0.3f, 10f);
			}

			// Combine scale and extra scale
			pieceScale *= extraScale; ;

			// Modify the local position
			go.transform.localPosition -= pieceCenter * pieceScale;
			go.transform.localScale = new Vector3(go.transform.localScale.x * pieceScale, go.transform.localScale.y * pieceScale, go.transform.localScale.z * pieceScale);
			go.transform.SetParent(buttonPiece.transform, false);

			// Cleaning track piece for optimization
			GameState.Instance.CleanTrackPiece(go);
		}
	}
	/// <summary>
	/// Landscape stacks tab buttons down the left edge, rotated by -90°. Portrait lines them along
	/// the bottom; for example, index 2 sits at (140, -280) or at (280, 140). Existing buttons are
	/// re-spaced for the current orientation.
	/// </summary>
	public void ArrangeTab(GameObject _tabHolder, GameObject _tabButton, int _index) {

		_tabHolder.GetComponent<RectTransform>().anchorMin = GameState.landscape ? new Vector2(0f, 0) : new Vector2(0, 0);
		_tabHolder.GetComponent<RectTransform>().anchorMax = GameState.landscape ? new Vector2(0f, 1) : new Vector2(1, 0);
		_tabHolder.GetComponent<RectTransform>().pivot = GameState.landscape ? new Vector2(0.5f, 0.5f) : new Vector2(0.5f, 0.5f);
		_tabHolder.GetComponent<RectTransform>().anchoredPosition = GameState.landscape ? new Vector2(70, 0) : new Vector2(0, 70);

		_tabButton.GetComponent<RectTransform>().anchorMin = GameState.landscape ? new Vector2(0, 1) : new Vector2(0, 0);
		_tabButton.GetComponent<RectTransform>().anchorMax = GameState.landscape ? new Vector2(0, 1) : new Vector2(0, 0);
		_tabButton.GetComponent<RectTransform>().pivot = GameState.landscape ? new Vector2(0.5f, 0.5f) : new Vector2(0.5f, 0.5f);
		_tabButton.GetComponent<RectTransform>().anchoredPosition = GameState.landscape ? new Vector2(140, -60 - 110 * _index) : new Vector2(60 + 110 * _index, 140);
		_tabButton.GetComponent<RectTransform>().rotation = GameState.landscape ? Quaternion.Euler(0, 0, -90f) : Quaternion.Euler(0, 0, 0f);

		for (int i = 0; i < _tabHolder.transform.childCount; i++) {
			_tabHolder.transform.GetChild(i).transform.localPosition = new Vector3(GameState.landscape ? 0 : i * buttonHeight, GameState.landscape ? -i * buttonHeight : 0, 0);
		}
	}
	/// <summary>
	/// Landscape makes the drawer a 140-wide strip on the left; portrait makes it a 190-tall strip
	/// at the bottom, lowered by 50.
	/// </summary>
	public void ArrangeTabs() {

		buttonDrawer.anchorMin = GameState.landscape ? new Vector2(0f, 0) : new Vector2(0, 0);
		buttonDrawer.anchorMax = GameState.landscape ? new Vector2(0f, 1) : new Vector2(1, 0);
		buttonDrawer.pivot = GameState.landscape ? new Vector2(0, 0.5f) : new Vector2(0.5f, 0);
		buttonDrawer.anchoredPosition = GameState.landscape ? new Vector2(0, 0) : new Vector2(0, -50);
		buttonDrawer.sizeDelta = GameState.landscape ? new Vector2(140, 0) : new Vector2(0, 190);

		for (int i = 0; i < Enum.GetValues(typeof(pieceTab)).Length; i++) {
			ArrangeTab(tabHolders[i], tabButtons[i], i);
		}
	}
	/// <summary>
	/// The int overload lets a caller that only has the tab's index switch tabs.
	/// </summary>
	public void TabButtonPressed(int _index) {
		TabButtonPressed((pieceTab)_index);
	}
	/// <summary>
	/// Shows only the chosen holder and gives its button tabColors[0] and the others tabColors[1];
	/// switching tab always clears the selection.
	/// </summary>
	public void TabButtonPressed(pieceTab _index) {

		for (int i = 0; i < Enum.GetValues(typeof(pieceTab)).Length; i++) {
			tabHolders[i].SetActive(i == (int)_index);
			tabButtons[i].GetComponent<Image>().color = i == (int)_index ? tabColors[0] : tabColors[1];
		}
		activeTabType = _index;
		activeTabPiecesCount = GameState.buildingPieces.GetEnabledBuildingPiecesCount(_index);
		activeTabHolder = tabHolders[(int)_index];

		// Deselect track piece
		DeselectAllTrackPieces();
		selectedId = int.MinValue;
		editObjectUI.SetActive(false);
	}

	// Testing the track
	public void TestTrack() {

		// Deselect all track piecees
		DeselectAllTrackPieces();
		selectedId = int.MinValue;

		// Set editorTesting flag
		GameState.Instance.editorTesting = true;

		// Save the current track before testing
		TrackManager.Instance.SaveTrack(fileId, levelType, TrackManager.Instance.currentTrackData);
		TrackManager.Instance.SaveTrackScreenshot(levelType);

		// Setup the track and reset the camera
		TrackManager.Instance.ClearTrack();
		TrackManager.Instance.SetTrackAngle(0);
		TrackManager.Instance.LoadTrack(TrackManager.currentTrackId, true, false, levelType, out TrackManager.Instance.currentTrackData);
		TrackManager.Instance.BuildTrack(TrackManager.Instance.currentTrackData, true);

		// Reset game and start
		TrackManager.Instance.SetTrackAngle(-30);
		GameState.Instance.Reset(true);
		GameState.Instance.gameUI.ChangeState(gameState.Game);
		GameState.Instance.mainCamera.GetComponent<MainCamera>().InitZoom(true);
		GameState.Instance.ResetCharacter(true);

		// Removing track caps in test mode
		TrackManager.Instance.RemoveCaps();
	}

	/// <summary>
	/// Resets the editor camera to zoom 25, saves only when asked, and clears the track and floor.
	/// The sidebar buttons are destroyed and the list emptied, so the next InitSidebarTab starts
	/// from nothing.
	/// </summary>
	public void Quit(bool _saveTrack) {
		Debug.Log("editor Quit(" + _saveTrack + ")");
		// Reset camera settings
		DeselectAllTrackPieces();
		selectedId = int.MinValue;
		editObjectUI.SetActive(false);
		GameState.Instance.mainCamera.GetComponent<MainCamera>().editorZoom = 25f;
		GameState.Instance.mainCamera.GetComponent<MainCamera>().InitRotation();
		GameState.Instance.mainCamera.GetComponent<MainCamera>().InitZoom(true);
		GameState.Instance.mainCamera.GetComponent<MainCamera>().CameraUpdate(false);

		// Save the track and screenshot
		if (_saveTrack) {
			TrackManager.Instance.SaveTrack(fileId, levelType, TrackManager.Instance.currentTrackData);
			TrackManager.Instance.SaveTrackScreenshot(levelType);
		}

		TrackManager.Instance.ClearTrack();
		GameState.Instance.floor.Clear();
		GameState.Instance.floor.gameObject.SetActive(false);

		// Clear buttons and empty dock button arrays
		GameState.buildingPieces.ClearButtons();
		for (int i = 0; i < dockButtons.Count; i++) {
			DestroyImmediate(dockButtons[i]);
		}
		dockButtons.Clear();
	}

	/// <summary>
	/// Returns the world position of the mesh vertex that lies furthest toward world down. Down is
	/// expressed in local space as a plane normal, so the vertex with the largest signed distance
	/// wins; the plane's offset does not change which vertex that is. The object must have a
	/// MeshFilter.
	/// </summary>
	public Vector3 GetLowestPoint(GameObject _go) {

		Vector3 gravityDir = _go.transform.InverseTransformDirection(-Vector3.up).normalized;
		Plane plane = new Plane(gravityDir, new Vector3(0, 100, 0));

		Mesh mesh = _go.GetComponent<MeshFilter>().sharedMesh;
		Vector3[] vertices = mesh.vertices;
		Vector3 furthestVertex = Vector3.zero;
		float furthestDistance = float.NegativeInfinity;
		for (int i = 0; i < vertices.Length; i++) {
			float distance = plane.GetDistanceToPoint(vertices[i]);
			if (distance > furthestDistance) {
				furthestDistance = distance;
				furthestVertex = vertices[i];
			}
		}
		return _go.transform.TransformPoint(furthestVertex);
	}
}
