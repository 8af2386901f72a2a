using UnityEngine;

/// <summary>
/// Camera rig for every screen: it looks at cameraPos from cameraDist along cameraRot. In play
/// cameraPos follows the ball, in the editor and on the map it is panned, and the menu screens use
/// the pose UIMainMenu captured from its stage camera.
/// </summary>
public class MainCamera : MonoBehaviour
{
	public Vector3 cameraPos;
	public Quaternion cameraRot = Quaternion.identity;
	public float cameraDist = 12f;
	public float editorZoom = 25f;

	public float gameZoom = 12f;
	public float minGameZoom = 6f;
	public float maxGameZoom = 30f;
	public float minEditorZoom = 8f;
	public float maxEditorZoom = 60f;
	// While aiming the camera backs off by aimZoom, plus extraZoomScale per unit of SetExtraZoom (0..2).
	public float aimZoom = 2f;
	public float extraZoomScale = 2f;
	public float gamePitch = 45f;
	public float editorPitch = 60f;
	public float mapPitch = 60f;
	public float mapDist = 20f;
	public float followSpeed = 8f;

	private float yaw;
	private float pitchOffset;
	private float extraZoom;
	private float defaultGameZoom;
	private bool aiming;
	private bool dragging;
	private Vector3 targetPos;
	private Vector3 driftVelocity;
	private float shakeFreq, shakeAmp, shakeDuration, shakeTime = float.MaxValue;

	void Awake()
	{
		defaultGameZoom = gameZoom;
		cameraRot = Quaternion.Euler(gamePitch, yaw, 0f);
	}

	void LateUpdate()
	{
		if (GameState.Instance != null)
		{
			CameraUpdate(true);
		}
	}

	private static bool InPlay()
	{
		return GameState.currentGameState == gameState.Game || GameState.currentGameState == gameState.Paused || GameState.currentGameState == gameState.GameOver;
	}

	private static bool OnMap()
	{
		return GameState.currentGameState == gameState.Map || GameState.currentGameState == gameState.ChangePlayerName;
	}

	/// <summary>
	/// _smooth false jumps to the target position and distance at once.
	/// </summary>
	public void CameraUpdate(bool _smooth)
	{
		float dist;
		if (InPlay())
		{
			targetPos = GameState.Instance.ball.transform.position;
			dist = gameZoom + (aiming ? aimZoom + extraZoom * extraZoomScale : 0f);
		}
		else if (GameState.currentGameState == gameState.Editor)
		{
			dist = editorZoom;
		}
		else if (OnMap())
		{
			dist = mapDist;
		}
		else
		{
			// Menu, outfits, chests, tournament and the editor menu all show the menu stage.
			UIMainMenu menu = GameState.Instance.gameUI.UIMainMenu.GetComponent<UIMainMenu>();
			transform.position = menu.cameraPos;
			transform.rotation = menu.cameraRot;
			return;
		}

		// A released pan keeps going and slows down.
		if (!dragging && driftVelocity != Vector3.zero && !InPlay())
		{
			targetPos += driftVelocity;
			cameraPos += driftVelocity;
			driftVelocity *= Mathf.Pow(0.9f, Time.deltaTime * 60f);
			if (driftVelocity.magnitude < 0.001f)
			{
				driftVelocity = Vector3.zero;
			}
		}

		float t = _smooth ? 1f - Mathf.Exp(-followSpeed * Time.deltaTime) : 1f;
		cameraPos = Vector3.Lerp(cameraPos, targetPos, t);
		cameraDist = Mathf.Lerp(cameraDist, dist, t);
		Apply();
	}

	private void Apply()
	{
		if (OnMap())
		{
			cameraRot = Quaternion.Euler(mapPitch, 0f, 0f);
		}
		else
		{
			cameraRot = Quaternion.Euler(Mathf.Clamp((GameState.currentGameState == gameState.Editor ? editorPitch : gamePitch) + pitchOffset, 10f, 89f), yaw, 0f);
		}
		Vector3 pos = cameraPos - cameraRot * Vector3.forward * cameraDist;
		if (shakeTime < shakeDuration)
		{
			shakeTime += Time.deltaTime;
			float fade = 1f - Mathf.Clamp01(shakeTime / shakeDuration);
			float phase = shakeTime * shakeFreq * Mathf.PI * 2f;
			pos += (cameraRot * Vector3.right * Mathf.Sin(phase) + cameraRot * Vector3.up * Mathf.Sin(phase * 1.3f + 1f)) * shakeAmp * fade;
		}
		transform.rotation = cameraRot;
		transform.position = pos;
	}

	public void Drag(bool _dragging)
	{
		dragging = _dragging;
		if (_dragging)
		{
			driftVelocity = Vector3.zero;
		}
	}

	/// <summary>
	/// Called on release: the last frame's pan carries on as inertia.
	/// </summary>
	public void Drift()
	{
		dragging = false;
	}

	/// <summary>
	/// Pans by a world delta at once, so the ground point under the finger stays under it.
	/// </summary>
	public void Move(Vector3 _delta)
	{
		targetPos += _delta;
		cameraPos += _delta;
		driftVelocity = dragging ? _delta : driftVelocity;
	}

	public void MoveTo(Vector3 _target, bool _instant)
	{
		targetPos = _target;
		driftVelocity = Vector3.zero;
		if (_instant)
		{
			cameraPos = _target;
			CameraUpdate(false);
		}
	}

	/// <summary>
	/// Sets the view at once, for a render in the same frame; the caller restores it the same way.
	/// </summary>
	public void SetPosDist(Vector3 _pos, float _dist)
	{
		cameraPos = _pos;
		cameraDist = _dist;
		Apply();
	}

	public void InitZoom(bool _instant)
	{
		gameZoom = defaultGameZoom;
		extraZoom = 0f;
		aiming = false;
		if (_instant)
		{
			CameraUpdate(false);
		}
	}

	public void InitRotation()
	{
		yaw = 0f;
		pitchOffset = 0f;
	}

	public void Zoom(bool _aiming)
	{
		aiming = _aiming;
		if (!_aiming)
		{
			extraZoom = 0f;
		}
	}

	public void SetExtraZoom(float _zoom)
	{
		extraZoom = _zoom;
	}

	public void SetGameZoom(float _delta)
	{
		gameZoom = Mathf.Clamp(gameZoom + _delta, minGameZoom, maxGameZoom);
	}

	public void SetEditorZoom(float _delta)
	{
		editorZoom = Mathf.Clamp(editorZoom + _delta, minEditorZoom, maxEditorZoom);
	}

	/// <summary>
	/// Adds _x to the pitch and _y to the yaw, in degrees. The yaw turns the direction of every shot.
	/// </summary>
	public void SetCameraAngle(float _x, float _y)
	{
		pitchOffset = Mathf.Clamp(pitchOffset + _x, -40f, 40f);
		yaw += _y;
		cameraRot = Quaternion.Euler(cameraRot.eulerAngles.x, yaw, 0f);
	}

	public void SetCameraEditorAngleY(float _delta, bool _instant)
	{
		SetCameraAngle(0f, _delta);
		if (_instant)
		{
			Apply();
		}
	}

	public float GetCameraYAngle()
	{
		return yaw;
	}

	public void Shake(float _frequency, float _amplitude, float _duration)
	{
		shakeFreq = _frequency;
		shakeAmp = _amplitude;
		shakeDuration = _duration;
		shakeTime = 0f;
	}
}
