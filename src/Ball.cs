/*
 * Controls a shootable ball: it reads touch and mouse input to aim and fire the ball with an
 * impulse, and uses two-finger or off-centre drags to zoom and turn the camera. Update handles
 * input, the aiming UI, face textures and FMOD sound parameters. FixedUpdate decides when the ball
 * comes to rest and freezes it, aligns it to the ground or its velocity, changes speed on sand and
 * slopes, reflects multi-contact wall hits that OnCollisionEnter queued in contacts, and swaps
 * scenery between the ball and the camera to a see-through material. Collision and trigger
 * handlers react to tagged track pieces and log replay events to the current playthrough. Death
 * rolls the track back and respawns the ball at the pose saved when the last shot was fired.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TapticPlugin;
using DG.Tweening;

public class Ball : MonoBehaviour
{
    /// <summary>
    /// Shaders that SetTransparent puts on each body part's own material; the parts in alphaParts
    /// only have their alpha changed.
    /// </summary>
    public Shader normalShader;
    public Shader transparentShader;
    public GameObject[] bodyParts;
    public GameObject[] alphaParts;

    /// <summary>
    /// Accumulated in Update from the per-frame change in position, and reset to zero by Init and
    /// by every shot.
    /// </summary>
    public float distanceTraveled;

    /// <summary>
    /// Screen point that the pull is measured from. Aiming always sets it to the screen centre
    /// rather than the touch point, so z is 0.
    /// </summary>
    Vector3 mouseStart;
    /// <summary>
    /// Pointer position from the previous frame. Aim spin and camera drag are both worked out from
    /// the change between it and the current pointer.
    /// </summary>
    Vector3 prevMousePos;
    /// <summary>
    /// aiming, draggingCamera and twoFingers are the input modes. A press picks either aiming or a
    /// camera drag, and a second touch cancels both.
    /// </summary>
    bool aiming;
    bool draggingCamera;
    /// <summary>
    /// Stays true until the next mouse-button release. While it is set, new presses and drags are
    /// ignored.
    /// </summary>
    bool twoFingers;
    public Rigidbody rb;

    public GameObject selfieStick;

    /// <summary>
    /// When set, animalBody bobs and sways in FixedUpdate while the ball rests, and its scale and
    /// rotation are reset when a shot is fired.
    /// </summary>
    public bool animate;
    public GameObject animalBody;

    public GameObject body;

    MainCamera cam;
    public Camera selfieCam;

    /// <summary>
    /// Index 0 is used when the ball is still or slow and index 1 when its speed is above 1, so
    /// each array needs at least two textures.
    /// </summary>
    public Texture[] mouthTexture;
    public Material mouthMaterial;

    public Texture[] eyesTexture;
    public Material eyesMaterial;

    /// <summary>
    /// Velocity and position from the end of the last FixedUpdate. A wall bounce with several
    /// contacts reflects this velocity and moves the ball back to this position.
    /// </summary>
    public Vector3 originalVelocity;
    public Vector3 prevRbPos;

    /// <summary>
    /// Counts FixedUpdate steps since the component was created. Init does not reset it.
    /// </summary>
    public int counter;

    public Material seeThroughMaterial;
    /// <summary>
    /// Renderers swapped to seeThroughMaterial during the current physics step. Each FixedUpdate
    /// restores and clears them, then fills the list again.
    /// </summary>
    public List<TransparentObject> transparentObjects = new List<TransparentObject>();

    /// <summary>
    /// Set when a teleport starts so the next FixedUpdate does not write a reflected velocity or
    /// position. That step clears it again.
    /// </summary>
    public bool dontOverrideVelocity;

    /// <summary>
    /// While resting, the ball is frozen and can be shot. canRest is false during a teleport, so
    /// the ball cannot be declared at rest partway through one.
    /// </summary>
    public bool resting = false;
    public bool canRest = true;
    bool teleporting = false;
    /// <summary>
    /// Counts FixedUpdate steps with low speed since its last reset. Speeding up again does not
    /// clear it. Shots, teleports, touching a spin piece and Init do.
    /// </summary>
    int slowVelocityFrames;

    /// <summary>
    /// True from Init until the end of the next FixedUpdate. During that step it keeps ignoreForces
    /// set even when forces is zero.
    /// </summary>
    bool firstFrame = true;

    bool push = false;
    Vector3 pushForce = Vector3.zero;
    /// <summary>
    /// Velocity given by the last first-time spring hit. A second spring hit within springTimer
    /// reuses it unchanged.
    /// </summary>
    public Vector3 previousSpringPush = Vector3.zero;

    public bool ignoreForces;
    /// <summary>
    /// In this class forces is only ever reset to 0. When it is above zero, a side wall hit sets
    /// ignoreForces and cuts speed to a fifth.
    /// </summary>
    public int forces = 0;
    /// <summary>
    /// Counts down in Update with no floor. PushWithForce only acts once it is below zero, unless
    /// the caller bypasses the timer.
    /// </summary>
    public float pushedTimer = 0f;

    /// <summary>
    /// Seconds with no ground within 0.75 below the ball. Springs and pushes set it negative, which
    /// delays the flying scream, and it is zeroed on landing.
    /// </summary>
    public float inAirTimer;
    /// <summary>
    /// replayInAirTimer measures flight time so that in-air replay events are logged at least 0.1 s
    /// apart. The two fields below record when the last air or slope event was logged.
    /// </summary>
    private float replayInAirTimer;
    private float lastInAirTimerReplay;
    private float lastInSlopeTimerReplay;

    /// <summary>
    /// Set when the flying scream starts, so it plays once per flight. It is cleared on the next
    /// ground contact.
    /// </summary>
    public bool inAirScream;

    /// <summary>
    /// Time spent on the ground. After 0.2 s, a slow ball fades out the flying scream.
    /// </summary>
    public float onGroundTimer;
    public bool inSand;
    /// <summary>
    /// Applied every physics step over sand. For example, a speed of 4 drops to 2.6 and then to
    /// 1.69 on the next step.
    /// </summary>
    public float sandSlowdown = 0.65f;

    /// <summary>
    /// While true, side wall hits do not play the impact voice line. CloseToHole sets it, and
    /// Finished and Death clear it.
    /// </summary>
    public bool closeToHole;

    /// <summary>
    /// Counts down in Update. A spring hit sets it to 1, which opens a one-second window in which
    /// the next spring reuses previousSpringPush.
    /// </summary>
    public float springTimer;

    private int coinStreak;
    /// <summary>
    /// boostStreakUp is passed to BoostPickup.Boost and then incremented. Every shot and Init reset
    /// all three streak counters.
    /// </summary>
    public int boostStreakUp;
    public int boostStreakDown;

    /// <summary>
    /// trailSfx is released right after it starts in Start, so FMOD frees it once it stops. The
    /// other instances are kept for reuse and released in OnDestroy.
    /// </summary>
    private FMOD.Studio.EventInstance trailSfx;
    private FMOD.Studio.EventInstance aimingSfx;
    private FMOD.Studio.EventInstance holeSfx;
    private FMOD.Studio.EventInstance flyingSfx;

    /// <summary>
    /// Reused result buffer for the obstruction capsule queries. Hits beyond 100 in one query are
    /// dropped by OverlapCapsuleNonAlloc.
    /// </summary>
    private Collider[] hitsCoverTrack = new Collider[100];

    /// <summary>
    /// Wall-layer contact points that OnCollisionEnter adds between physics steps. FixedUpdate
    /// reads them and then clears the list.
    /// </summary>
    public ArrayList contacts = new ArrayList();

    private Vector3 previousPos = Vector3.zero;

    /// <summary>
    /// Pose and camera yaw saved when a shot is fired. Death respawns the ball here.
    /// </summary>
    public Vector3 lastPos = Vector3.zero;
    public Quaternion lastRot = Quaternion.identity;

    /// <summary>
    /// Sent to shaders as globals every frame in Update, together with the ball's world and screen
    /// position.
    /// </summary>
    private float _affectDist = 0.4f;
    private float _bendAmount = 1.4f;

    /// <summary>
    /// Init sets this to true. The first teleport trigger entered after Init, before any collision,
    /// is skipped, and both a collision and that trigger clear the flag.
    /// </summary>
    public bool ignoreTeleport = true;

    /// <summary>
    /// Guide power at the moment aiming began. The pull voice plays once the power has moved more
    /// than 0.7 from it, or has gone above 0.7.
    /// </summary>
    private float startingPower;

    private bool voxPullPlayed;

    /// <summary>
    /// Guide power from the previous aiming frame, used to detect when the power first reaches full
    /// so the haptic pulse fires once.
    /// </summary>
    private float prevPower;
    public float lastCamAngle;

    /// <summary>
    /// Remembers a renderer's material before it was swapped for the see-through one. The
    /// constructor swaps it at once, and FixedUpdate later puts originalMaterial back.
    /// </summary>
    public class TransparentObject
    {
        public MeshRenderer renderer;
        public Material originalMaterial;

        public TransparentObject(MeshRenderer _renderer, Material _seeThroughMaterial)
        {
            renderer = _renderer;
            // Reading material gives the renderer its own instance, so the value stored is that
            // instance rather than the shared asset.
            originalMaterial = _renderer.material;            
            _renderer.material = _seeThroughMaterial;
        }
    }

    void Awake()
    {
        // The Rigidbody must be cached before Init, because Init reads rb.position.
        rb = GetComponent<Rigidbody>();
        Init();
    }

    IEnumerator teleportCoroutine;
    Tween teleportTween;

    public void Init()
    {
        // Kills any teleport still in progress so that a reset during one does not go on moving or
        // scaling the ball.
        if (teleportTween != null)
        {
            teleportTween.Kill();
        }

        if (teleportCoroutine != null)
        {
            StopCoroutine(teleportCoroutine);
        }

        ignoreTeleport = true;

        // Puts the still face back on, since Update only switches to index 1 while the ball is
        // moving.
        mouthMaterial.mainTexture = mouthTexture[0];
        eyesMaterial.mainTexture = eyesTexture[0];

        // The first FixedUpdate after a reset keeps forces ignored. The next one clears
        // ignoreForces if forces is not above zero.
        ignoreForces = true;
        firstFrame = true;
        forces = 0;
        resting = false;
        slowVelocityFrames = 0;

        distanceTraveled = 0;

        coinStreak = 0;
        boostStreakUp = 0;
        boostStreakDown = 0;

        inAirTimer = 0;
        onGroundTimer = 0;

        canRest = true;
        teleporting = false;

        resting = false;

        push = false;
        pushForce = Vector3.zero;
        originalVelocity = Vector3.zero;
        prevRbPos = rb.position;

        // Awake calls Init before Start creates the FMOD instances, so on that first call these
        // handles are empty and the checks skip them.
        if (holeSfx.hasHandle())
        {
            holeSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (aimingSfx.hasHandle())
        {
            aimingSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (flyingSfx.hasHandle())
        {
            flyingSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (trailSfx.hasHandle())
        {
            // The trail is never stopped here; only its speed parameter is refreshed.
            trailSfx.setParameterValue("speed", rb.velocity.magnitude);
        }

        aiming = false;
        twoFingers = false;
        aimingSfx.setParameterValue("spinSpeed", 0f);
        GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().powerTextBg.SetActive(false);

        // cam is only assigned in Start, so it is still null when Init runs from Awake.
        if (cam != null)
        {
            cam.Zoom(false);
        }
        GameState.Instance.gameUI.DottedCircleActive(false);
    }

    /// <summary>
    /// Stops the looping instances when the ball is disabled. The trail, which is already released,
    /// is only muted by setting its speed to zero.
    /// </summary>
    void OnDisable()
    {
        if (holeSfx.hasHandle())
        {
            holeSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (aimingSfx.hasHandle())
        {
            aimingSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (flyingSfx.hasHandle())
        {
            flyingSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (trailSfx.hasHandle())
        {
            trailSfx.setParameterValue("speed", 0f);
        }
    }

    public void EquipCurrentCostume()
    {
        GameState.Instance.costumes.EquipCurrentCostume(body);
    }

    void Start()
    {
        // cam is cached here and used without null checks from then on in Update and FixedUpdate.
        cam = GameState.Instance.mainCamera.GetComponent<MainCamera>();

        GameState.Instance.gameUI.DottedCircleActive(false);
        GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().arrow.SetActive(false);

        // Each instance is attached to the ball's transform and Rigidbody, so its 3D position
        // follows the ball.
        trailSfx = FMODUnity.RuntimeManager.CreateInstance(SoundManager.Instance.uiTrail);
        trailSfx.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
        trailSfx.setParameterValue("speed", rb.velocity.magnitude);
        trailSfx.setParameterValue("inAir", 1f);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(trailSfx, transform, rb);
        trailSfx.start();
        trailSfx.release();

        // The aiming loop is created but not started here. It starts when aiming begins, and hole
        // audio starts from CloseToHole.
        aimingSfx = FMODUnity.RuntimeManager.CreateInstance(SoundManager.Instance.uiAiming);
        aimingSfx.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
        aimingSfx.setParameterValue("force", 0f);
        aimingSfx.setParameterValue("angle", 0f);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(aimingSfx, transform, rb);

        holeSfx = FMODUnity.RuntimeManager.CreateInstance(SoundManager.Instance.uiAlmostWin);
        holeSfx.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(holeSfx, transform, rb);
    }

    void Update()
    {
        // These globals are set before the game-state check, so shaders get the ball's position
        // every frame in any state.
        Shader.SetGlobalFloat("_affectDist", _affectDist);
        Shader.SetGlobalFloat("_bendAmount", _bendAmount);
        Shader.SetGlobalVector("_obstacle", rb.transform.position);
        Shader.SetGlobalVector("_obstacleScreen", GameState.Instance.mainCamera.WorldToScreenPoint(rb.transform.position));

        // When the game is paused the trail is silenced. Otherwise speed is scaled down by 10, so
        // 15 units/s gives 1.5.
        if (Time.timeScale == 0f)
        {
            trailSfx.setParameterValue("speed", 0f);
        }
        else
        {
            trailSfx.setParameterValue("speed", rb.velocity.magnitude / 10f);
        }
        // Only a positive timer counts as airborne. The negative values set by springs and pushes
        // still report ground.
        trailSfx.setParameterValue("inAir", inAirTimer > 0 ? 1f : 0f);

        // Everything below runs only during play, so menus and game over get no input handling or
        // aiming UI.
        if (GameState.currentGameState != gameState.Game)
        {
            return;
        }

        pushedTimer -= Time.deltaTime;
        springTimer -= Time.deltaTime;

        // Measured from the previous frame's position. A shot resets previousPos so that the jump
        // at the start of the shot is not counted.
        distanceTraveled += Vector3.Distance(rb.transform.position, previousPos);
        previousPos = rb.transform.position;

        // Pinch changes in pixels are scaled by 0.05, and a zero minimum means any change zooms. A
        // twist must exceed 0.5° and is then multiplied by π/2, about 1.57.
        float zoomPinch = 0.05f;
        float zoomMinDistance = 0f;
        float dragMinAngle = 0.5f;
        float dragPinchSpeed = Mathf.PI / 2f;

        // A second finger cancels aiming and camera dragging and hides the aiming UI on every
        // frame it stays down.
        if (Input.touchCount == 2)
        {
            twoFingers = true;

            GameState.Instance.gameUI.DottedCircleActive(false);
            GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().arrow.SetActive(false);
            aimingSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            aiming = false;
            aimingSfx.setParameterValue("spinSpeed", 0f);
            GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().powerTextBg.SetActive(false);
            cam.Zoom(false);
            draggingCamera = false;
            cam.Drag(false);

            var t0 = Input.GetTouch(0);
            var t1 = Input.GetTouch(1);

            if (t0.phase == TouchPhase.Moved || t1.phase == TouchPhase.Moved)
            {
                // Last frame's touch positions are rebuilt from deltaPosition, so no per-touch
                // history needs to be stored.
                var oldT0Pos = t0.position - t0.deltaPosition;
                var oldT1Pos = t1.position - t1.deltaPosition;

                var oldTouchDistance = (oldT0Pos - oldT1Pos).magnitude;
                var currentTouchDistance = ((t0.position - t1.position).magnitude);

                // This is positive when the fingers move together. For example, going from 300 px
                // to 260 px apart gives 40, which is scaled to 2 before SetGameZoom.
                var deltaMagnitudeDiff = oldTouchDistance - currentTouchDistance;

                if (Mathf.Abs(deltaMagnitudeDiff) > zoomMinDistance)
                {
                    deltaMagnitudeDiff *= zoomPinch;

                    GameState.Instance.mainCamera.GetComponent<MainCamera>().SetGameZoom(deltaMagnitudeDiff);
                }

                var angle = GameState.Angle(t0.position, t1.position);
                var oldAngle = GameState.Angle(t0.position - t0.deltaPosition, t1.position - t1.deltaPosition);

                // DeltaAngle wraps the change into −180..180, so a twist from 359° to 2° reads as
                // 3° (about 4.7 after scaling) rather than −357°.
                var diffAngle = Mathf.DeltaAngle(oldAngle, angle);

                if (Mathf.Abs(diffAngle) > dragMinAngle)
                {
                    diffAngle *= dragPinchSpeed;

                    GameState.Instance.mainCamera.GetComponent<MainCamera>().SetCameraEditorAngleY(diffAngle, false);
                }
            }
            draggingCamera = false;
            GameState.Instance.mainCamera.GetComponent<MainCamera>().Drag(false);
        }

        // A new press that is not over UI chooses between aiming and a camera drag. The choice
        // depends on how far the press is from the screen centre, where the dotted circle sits.
        if (!twoFingers && Input.GetMouseButtonDown(0) && !GameState.Instance.IsPointerOverUIObject())
        {
            // The circle's on-screen width is its rect width times its scale times screenScale.
            // For example, 200 × 1 × 1.5 = 300 px, so a press within 150 px of the centre counts
            // as inside.
            float dottedCircleScreenWidth = GameState.Instance.gameUI.dottedCircle.GetComponent<RectTransform>().rect.width * GameState.Instance.gameUI.dottedCircle.GetComponent<RectTransform>().localScale.x * GameState.screenScale;
            float touchDistance = Vector2.Distance(new Vector2(Screen.width / 2f, Screen.height / 2f), Input.mousePosition);

            aiming = false;
            aimingSfx.setParameterValue("spinSpeed", 0f);
            GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().powerTextBg.SetActive(false);
            cam.Zoom(false);
            draggingCamera = false;

            // A press inside the circle hides the tutorial. Aiming only starts if the ball is
            // resting; otherwise the press neither aims nor drags.
            if (touchDistance < dottedCircleScreenWidth / 2f)
            {
                GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().UITutorial.SetActive(false);

                if (resting)
                {
                    // The pull is measured from the screen centre, so a press away from the centre
                    // already starts with some power.
                    mouseStart = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                    aiming = true;
                    voxPullPlayed = false;

                    startingPower = UpdateGuideLine(mouseStart, Input.mousePosition);

                    cam.Zoom(true);
                    GameState.Instance.gameUI.DottedCircleActive(false);
                    GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().arrow.SetActive(true);
                    aimingSfx.start();
                }
            }
            else
            {
                draggingCamera = true;
            }

            // This runs for every accepted press, so the first aim or drag frame measures its
            // change from the press point.
            prevMousePos = Input.mousePosition;
        }

        // Releasing the button either fires or cancels a shot, ends a camera drag, or ends
        // two-finger mode, whichever is active, checked in that order.
        if (Input.GetMouseButtonUp(0))
        {
            if (aiming)
            {
                Vector3 mouseEnd = Input.mousePosition;
                Vector2 diff = new Vector2((mouseEnd - mouseStart).x, (mouseEnd - mouseStart).y);

                Debug.Log("diff:" + diff.x + "f, " + diff.y + "f");

                // Full power needs a pull of 0.6 of the shorter screen side. With minScreenLength
                // 1000 that is 600 px, and a 90 px pull gives exactly 0.15, which is not above the
                // threshold and cancels the shot.
                float force = Mathf.Clamp01(diff.magnitude / (GameState.minScreenLength * 0.6f));

                if (force > 0.15f)
                {
                    // The track is saved before the shot, so Death's RestoreTrackState returns it
                    // to the state at this moment.
                    TrackManager.Instance.SaveTrackState();

                    if (animate)
                    {
                        animalBody.transform.localScale = Vector3.one;
                        animalBody.transform.localRotation = Quaternion.identity;
                    }

                    ignoreForces = false;
                    // Resting froze everything except Y position. This frees position, while
                    // rotation stays frozen because the code sets the ball's rotation itself.
                    rb.constraints = RigidbodyConstraints.FreezeRotation;
                    rb.useGravity = true;

                    // The screen pull (x, y) maps to ground (x, z) and is turned by the camera
                    // yaw. The −100 sends the ball opposite to the pull, and the impulse magnitude
                    // is 100 × force × ballPowerScale.
                    Vector3 pushDir = new Vector3(diff.x, 0, diff.y);
                    pushDir = Quaternion.AngleAxis(GameState.Instance.mainCamera.GetComponent<MainCamera>().cameraRot.eulerAngles.y, Vector3.up) * pushDir;

                    Vector3 propellingForce = pushDir.normalized * -100f * force * GameState.Instance.ballPowerScale;
                    rb.AddForce(propellingForce, ForceMode.Impulse);

                    // Replay timestamps are all relative to firstShotTime, so the first shot sets
                    // it and logs at time 0.
                    if (GameState.Instance.shotsCount == 0)
                    {
                        GameState.Instance.firstShotTime = Time.time;
                        GameState.Instance.replayStartTime = GameState.Instance.firstShotTime;

                        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, 0, 0);
                    }
                    else
                    {
                        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
                    }

                    // The respawn pose is saved now, before the physics step applies the impulse,
                    // so Death brings the ball back to where this shot was taken.
                    distanceTraveled = 0;
                    previousPos = rb.transform.position;
                    lastPos = rb.transform.position;
                    lastRot = rb.transform.rotation;
                    lastCamAngle = GameState.Instance.mainCamera.GetComponent<MainCamera>().GetCameraYAngle();

                    // Force parameters are the impulse size over 100. With force 0.5 and
                    // ballPowerScale 1, the impulse is 50 and the parameter is 0.5.
                    SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxPush, rb.transform, rb, sfxCategory.Vox, sfxPriority.High, new string[] { "force", "angle" }, new float[] { propellingForce.magnitude / 100f, 0 });
                    SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiShot, transform.position, sfxCategory.UI, sfxPriority.Medium, "force", propellingForce.magnitude / 100f);

                    if (inSand)
                    {
                        SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.obsSand, rb.transform, rb, sfxCategory.Obs, sfxPriority.Medium, "force", rb.velocity.magnitude / 10f);
                    }

                    GameState.Instance.UpdateShotsCount(GameState.Instance.shotsCount + 1);

                    resting = false;
                    slowVelocityFrames = 0;

                    coinStreak = 0;
                    boostStreakUp = 0;
                    boostStreakDown = 0;

                    GameState.Instance.gameUI.DottedCircleActive(false);
                    GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().arrow.SetActive(false);
                    aimingSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

                    // The screenshot coroutine is started on each shot until GameState reports
                    // that a screenshot is ready.
                    if (!GameState.Instance.screenshotReady)
                    {
                        StartCoroutine(GameState.Instance.CaptureScreenshotToRenderTexture(1.5f, GameState.Instance.mainCamera));
                    }
                }
                else
                {
                    // A pull that is too weak puts the ball back at rest with the circle shown,
                    // and no shot is counted.
                    resting = true;
                    ignoreForces = true;
                    forces = 0;
                    slowVelocityFrames = 0;
                    GameState.Instance.gameUI.DottedCircleActive(true);
                    GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().arrow.SetActive(false);
                    aimingSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                }
                aiming = false;
                aimingSfx.setParameterValue("spinSpeed", 0f);
                GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().powerTextBg.SetActive(false);
                cam.Zoom(false);
            }
            else if (draggingCamera)
            {
                draggingCamera = false;
                cam.Drag(false);
            }
            else if (twoFingers)
            {
                twoFingers = false;
                // If the ball is resting, the dotted circle that the two-finger gesture hid is
                // shown again.
                if (resting)
                {
                    ignoreForces = true;
                    forces = 0;
                    slowVelocityFrames = 0;
                    GameState.Instance.gameUI.DottedCircleActive(true);
                    GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().arrow.SetActive(false);
                    aimingSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                }
            }
        }

        // Runs while the pointer is held away from the aim origin, outside two-finger mode. If the
        // pointer has not moved this frame, the spin parameter drops to zero.
        if (!twoFingers && Input.GetMouseButton(0) && mouseStart != Input.mousePosition)
        {
            float aimingGuideSpinAmount = 0f;
            if (prevMousePos != Input.mousePosition)
            {
                if (aiming)
                {
                    float guidePower = UpdateGuideLine(mouseStart, Input.mousePosition);

                    // The light haptic fires only on the frame the power reaches full, not on
                    // every frame it stays there.
                    if (guidePower >= 1f && prevPower < 1f && TapticManager.IsSupport())
                    {
                        TapticManager.Impact(ImpactFeedback.Light);
                    }
                    prevPower = guidePower;

                    if (!voxPullPlayed)
                    {
                        if (Mathf.Abs(startingPower - guidePower) > 0.7f || guidePower > 0.7f)
                        {
                            voxPullPlayed = true;
                            SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxPullBuild, transform, rb, sfxCategory.Vox, sfxPriority.Low);
                        }
                    }

                    // Both directions are the negated pull, which is the way the ball will travel.
                    // A zero pull normalises to a zero vector, and the magnitude check below skips
                    // it.
                    Vector2 prevMouse = prevMousePos - mouseStart;
                    Vector3 prevMouseAimingAngle = -new Vector3(prevMouse.x, 0, prevMouse.y).normalized;

                    Vector2 currentMouse = Input.mousePosition - mouseStart;
                    Vector3 currentMouseAimingAngle = -new Vector3(currentMouse.x, 0, currentMouse.y).normalized;

                    //Angle to rotate ball to
                    if (currentMouseAimingAngle.magnitude > 0.1f)
                    {
                        // DeltaAngle(a, 90) turns an Atan2 angle measured from +x
                        // counter-clockwise into a heading measured from +z clockwise, as Unity
                        // yaw is. For example, +x gives 0° in Atan2 and a heading of 90°.
                        float prevGuideAngle = Mathf.DeltaAngle((Mathf.Atan2(prevMouseAimingAngle.z, prevMouseAimingAngle.x) * Mathf.Rad2Deg), (Mathf.Atan2(1, 0) * Mathf.Rad2Deg));
                        float guideAngle = Mathf.DeltaAngle((Mathf.Atan2(currentMouseAimingAngle.z, currentMouseAimingAngle.x) * Mathf.Rad2Deg), (Mathf.Atan2(1, 0) * Mathf.Rad2Deg));

                        if (Mathf.Abs(Mathf.DeltaAngle(rb.rotation.eulerAngles.y, guideAngle)) > 1f)
                        {
                            // The ball turns toward the aim heading offset by the camera yaw,
                            // easing 10 × deltaTime of the way each frame.
                            rb.rotation = Quaternion.Lerp(rb.rotation, Quaternion.Euler(0, guideAngle + GameState.Instance.mainCamera.GetComponent<MainCamera>().GetCameraYAngle(), 0), Time.deltaTime * 10f);
                        }

                        // The heading change per frame in degrees. The sound parameter clamps it
                        // to 0..1, so any turn of 1° or more per frame gives the full spin sound.
                        float deltaAngle = Mathf.Abs(prevGuideAngle - guideAngle);
                        aimingGuideSpinAmount = deltaAngle;
                    }
                }
                else if (draggingCamera)
                {
                    // The drag angle is measured around the screen centre from screen up,
                    // clockwise. Its change is doubled and negated, so circling the pointer 5°
                    // turns the camera 10° the other way.
                    Vector2 prevDeltaPos = prevMousePos - new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                    Vector2 deltaPos = Input.mousePosition - new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

                    float DeltaAngle = Mathf.DeltaAngle((Mathf.Atan2(prevDeltaPos.x, prevDeltaPos.y) * Mathf.Rad2Deg), (Mathf.Atan2(deltaPos.x, deltaPos.y) * Mathf.Rad2Deg));

                    GameState.Instance.mainCamera.GetComponent<MainCamera>().SetCameraAngle(0, -DeltaAngle * 2);
                }
            }

            aimingSfx.setParameterValue("spinSpeed", Mathf.Clamp01(aimingGuideSpinAmount));
            prevMousePos = Input.mousePosition;
        }

        float minVelocity = 1f;
        // The face switches to its moving textures while speed is above 1.
        mouthMaterial.mainTexture = mouthTexture[rb.velocity.magnitude > minVelocity ? 1 : 0];
        eyesMaterial.mainTexture = eyesTexture[rb.velocity.magnitude > minVelocity ? 1 : 0];

        RectTransform canvasRect = GameState.Instance.gameUI.GetComponent<Canvas>().GetComponent<RectTransform>();
        // Viewport coordinates (0..1) are mapped to canvas space centred on 0. On a 1080-wide
        // canvas, viewport x 0.75 becomes 810 − 540 = 270.
        Vector2 ViewportPosition = GameState.Instance.mainCamera.GetComponent<Camera>().WorldToViewportPoint(transform.position);
        Vector2 amendedWorldPoint = new Vector2(((ViewportPosition.x * canvasRect.sizeDelta.x) - (canvasRect.sizeDelta.x * 0.5f)), ((ViewportPosition.y * canvasRect.sizeDelta.y) - (canvasRect.sizeDelta.y * 0.5f)));

        GameState.Instance.gameUI.dottedCircle.GetComponent<RectTransform>().anchoredPosition = amendedWorldPoint;
        // Z is forced to 0 so the circle stays in the canvas plane.
        GameState.Instance.gameUI.dottedCircle.GetComponent<RectTransform>().localPosition = new Vector3(GameState.Instance.gameUI.dottedCircle.GetComponent<RectTransform>().localPosition.x, GameState.Instance.gameUI.dottedCircle.GetComponent<RectTransform>().localPosition.y, 0);

        // The arrow follows the circle and is rotated to the signed angle of the pull from +z,
        // plus 180° so it points the way the shot will go. This runs every frame even while the
        // arrow is hidden.
        Vector2 aimDiff = new Vector2((Input.mousePosition - mouseStart).x, (Input.mousePosition - mouseStart).y);
        Vector3 aimAngle = new Vector3(aimDiff.x, 0, aimDiff.y).normalized;
        GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().arrow.GetComponent<RectTransform>().anchoredPosition = GameState.Instance.gameUI.dottedCircle.GetComponent<RectTransform>().anchoredPosition;
        GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().arrow.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, -GameState.SignedAngleBetween(new Vector3(0, 0, 1f), aimAngle, new Vector3(0, 1f, 0)) + 180f);
    }

    void FixedUpdate()
    {
        counter++;

        // The idle animation runs at 40/60 cycles per second. Scale pulses at twice that rate by
        // about 5–7%, and the body rolls by up to ±10°.
        if ((resting) || GameState.currentGameState != gameState.Game)
        {
            //resting ball animation
            if (animate)
            {
                float t = 40f / 60f * Time.time * Mathf.PI * 2;
                animalBody.transform.localScale = new Vector3(1 + Mathf.Sin(t * 2 + Mathf.PI) * 0.05f, 1 + Mathf.Sin(t * 2) * 0.07f, 1);
                animalBody.transform.localRotation = Quaternion.Euler(animalBody.transform.localRotation.eulerAngles.x, animalBody.transform.localRotation.eulerAngles.y, Mathf.Sin(t) * 10);
            }
        }

        // The ball is held still while resting and in every state except Game and GameOver, so it
        // keeps moving after a game over.
        if (resting || (GameState.currentGameState != gameState.Game && GameState.currentGameState != gameState.GameOver))
        {
            rb.velocity = Vector3.zero;
        }

        if (GameState.currentGameState != gameState.Game)
        {
            return;
        }

        if (!resting)
        {

            if (forces <= 0 && !firstFrame)
            {
                ignoreForces = false;
            }

            // A ball is declared at rest on the sixth low-speed step counted (speed below 0.3 and
            // vertical speed below 0.01). Y position is left free so it can still settle
            // vertically.
            if (canRest)
            {
                if (rb.velocity.magnitude < 0.3f)
                {
                    if (Mathf.Abs(rb.velocity.y) < 0.01f)
                    {
                        slowVelocityFrames++;

                        if (!resting && slowVelocityFrames > 5)
                        {
                            TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);

                            resting = true;
                            ignoreForces = true;
                            rb.constraints = RigidbodyConstraints.FreezeAll & ~RigidbodyConstraints.FreezePositionY;
                            rb.velocity = Vector3.zero;

                            GameState.Instance.gameUI.DottedCircleActive(true);
                        }
                    }
                }
            }

        }

        if (!resting)
        {
            // Play time only accumulates while the ball is moving.
            GameState.Instance.activeTime += Time.fixedDeltaTime;
        }

        // Horizontal speed must be non-zero, which avoids a direction from a vertical-only
        // velocity. The ball then eases its forward axis toward the full velocity direction, 10 ×
        // fixedDeltaTime of the way per step.
        if (rb.velocity.magnitude > 0.1f)
        {
            float vel = Mathf.Abs(new Vector2(rb.velocity.x, rb.velocity.z).magnitude);
            if (vel > 0.01f)
            {
                float velocityAngle = Mathf.DeltaAngle((Mathf.Atan2(rb.velocity.normalized.z, rb.velocity.normalized.x) * Mathf.Rad2Deg), (Mathf.Atan2(1, 0) * Mathf.Rad2Deg));
                if (Mathf.Abs(Mathf.DeltaAngle(rb.rotation.eulerAngles.y, velocityAngle)) > 1f)
                {
                    rb.rotation = Quaternion.Lerp(rb.rotation, Quaternion.FromToRotation(rb.transform.forward, rb.velocity.normalized) * rb.rotation, Time.fixedDeltaTime * 10f);
                }
            }
        }

        // Ground probe along the ball's own down axis, reaching 0.25 and ignoring the Default
        // layer.
        Vector3 dir = -rb.transform.up;
        Vector3 origin = rb.position;

        Ray ray = new Ray(origin, dir);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 0.25f, ~(1 << LayerMask.NameToLayer("Default"))))
        {
            // The ball aligns to the surface normal only on the Floor layer or on slopes under
            // 60°. On sand it is levelled upright instead.
            if (hit.collider.gameObject.layer != LayerMask.NameToLayer("Sand"))            
            {
                if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Floor") || Mathf.Abs(Vector3.Angle(hit.normal, Vector3.up)) < 60f)
                {
                    Quaternion v1 = rb.rotation;
                    Quaternion v2 = Quaternion.FromToRotation(rb.transform.up, hit.normal) * rb.rotation;
                    // Only the second assignment takes effect, which eases the up axis toward the
                    // normal by 20 × fixedDeltaTime per step.
                    rb.rotation = v2;
                    rb.rotation = Quaternion.Lerp(v1, v2, Time.fixedDeltaTime * 20f);
                }
            }
            else
            {
                rb.rotation = Quaternion.Lerp(rb.rotation, Quaternion.FromToRotation(rb.transform.up, Vector3.up) * rb.rotation, Time.fixedDeltaTime * 20f);
            }

            // Dust is only spawned while moving horizontally, and only when the last cloud is more
            // than 0.1 away, which limits how many are created.
            if (new Vector3(rb.velocity.x, 0, rb.velocity.z).magnitude > 0.1f)
            {
                if (Vector3.Distance(GameState.Instance.lastDustCloudPos, transform.position) > 0.1f)
                {
                    GameState.Instance.DustCloudAtPoint(transform.position, rb.velocity.magnitude);
                }
            }

            // A second probe against the Sand layer alone decides inSand and applies the per-step
            // slowdown.
            if (Physics.Raycast(ray, out hit, 0.25f, 1 << LayerMask.NameToLayer("Sand")))
            {
                if (!resting)
                {
                    //slow velocity when in sand
                    rb.velocity *= sandSlowdown;
                }

                inSand = true;
            }
            else
            {
                inSand = false;
            }

            // The first grounded step after a flight zeroes the air timers and logs one landing
            // event. A negative timer from a spring counts too.
            if (Mathf.Abs(inAirTimer) > 0f)
            {
                inAirTimer = 0;
                replayInAirTimer = 0;
                TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
            }

            // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step, so these timers
            // advance by fixedDeltaTime.
            onGroundTimer += Time.deltaTime;

            if (onGroundTimer > 0.2f)
            {
                if (rb.velocity.magnitude < 3f && flyingSfx.hasHandle())
                {
                    FMOD.Studio.PLAYBACK_STATE playbackState;
                    flyingSfx.getPlaybackState(out playbackState);
                    if (playbackState == FMOD.Studio.PLAYBACK_STATE.PLAYING)
                    {
                        flyingSfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    }
                }
            }

            if (inAirScream)
            {
                inAirScream = false;
            }

            // When the forward axis points up the ball speeds up, by as much as ×1.03 per step,
            // and when it points down it slows, to as little as ×0.96. For example, forward.y 0.5
            // gives ×1.015. Slope events are logged at least 0.1 s apart.
            if (Mathf.Abs(rb.transform.forward.y) > 0.1f)
            {
                if (rb.transform.forward.y > 0)
                {
                    rb.velocity *= Mathf.Lerp(1f, 1.03f, rb.transform.forward.y);
                }
                else
                {
                    rb.velocity *= Mathf.Lerp(1f, 0.96f, -rb.transform.forward.y);
                }

                if (Time.time - lastInSlopeTimerReplay >= 0.1f)
                {
                    TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
                    lastInSlopeTimerReplay = Time.time;
                }
            }
        }
        else
        {
            // Airborne: the ground timer resets and the ball eases back upright.
            if (onGroundTimer > 0)
            {
                onGroundTimer = 0;
                lastInAirTimerReplay = 0;
                replayInAirTimer = 0;
            }

            rb.rotation = Quaternion.Lerp(rb.rotation, Quaternion.FromToRotation(rb.transform.up, Vector3.up) * rb.rotation, Time.fixedDeltaTime * 20f);

            // Air events are flagged with true and spaced 0.1 s apart in flight time. None are
            // logged during a teleport.
            if (replayInAirTimer - lastInAirTimerReplay >= 0.1f && !teleporting)
            {
                TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0, true);
                lastInAirTimerReplay = replayInAirTimer;
            }

            // Only when the longer 0.75 probe also finds nothing does the ball count as truly
            // airborne. After 0.1 s of that with horizontal speed above 1, the flying scream
            // starts once.
            if (!Physics.Raycast(ray, out hit, 0.75f, ~(1 << LayerMask.NameToLayer("Default"))))
            {
                inAirTimer += Time.deltaTime;

                if (inAirTimer > 0.1f && !inAirScream)
                {
                    if (new Vector3(rb.velocity.x, 0, rb.velocity.z).magnitude > 1f)
                    {
                        flyingSfx = SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxFlying, rb.transform, rb, sfxCategory.Vox, sfxPriority.Medium);
                        inAirScream = true;
                    }
                }
            }

            replayInAirTimer += Time.deltaTime;
        }

        bool velocityChanged = false;
        Vector3 newVelocity = Vector3.zero;
        Vector3 newPosition = Vector3.zero;
        float minSeparation = float.MaxValue;
        bool hitWall = false;

        // Any wall contact during this step counts as one wall impact, however many contacts there
        // are.
        if (contacts.Count > 0)
        {
            hitWall = true;
            GameState.Instance.wallImpactsCount++;
        }

        // Only two or more contacts are resolved here. The reflection comes from the contact with
        // the smallest separation, provided a ray from the previous position along the previous
        // velocity meets a Wall within 0.15. A single contact is left to the physics engine.
        if (contacts.Count > 1)
        {
            for (int c = 0; c < contacts.Count; c++)
            {
                ContactPoint contact = (ContactPoint)contacts[c];

                dir = originalVelocity;
                origin = prevRbPos;

                ray = new Ray(origin, dir);

                if (Physics.Raycast(ray, out hit, 0.15f, 1 << LayerMask.NameToLayer("Wall")))
                {
                    if (contact.separation < minSeparation)
                    {
                        Vector3 reflectedVelocity = Vector3.Reflect(originalVelocity, contact.normal);
                        newVelocity = reflectedVelocity;
                        newPosition = prevRbPos;
                        minSeparation = contact.separation;

                        velocityChanged = true;
                    }
                }
            }
        }

        contacts.Clear();

        // After a teleport starts, one step skips the override so the frozen, zero velocity is not
        // replaced.
        if (!dontOverrideVelocity)
        {
            if (velocityChanged)
            {
                rb.velocity = newVelocity;
                rb.position = newPosition;
            }
        }
        else
        {
            dontOverrideVelocity = false;
        }

        if (hitWall)
        {
            // The damping depends on how far the velocity turned: the factor is lerp(1, 0.65,
            // (angle/180)³). A head-on 180° bounce keeps 65% of the speed, while a 90° turn gives
            // 0.125, or about 95.6%.
            float velocityDiffAngle = Mathf.Abs(Mathf.DeltaAngle((Mathf.Atan2(originalVelocity.z, originalVelocity.x) * Mathf.Rad2Deg), (Mathf.Atan2(rb.velocity.z, rb.velocity.x) * Mathf.Rad2Deg)));

            rb.velocity *= Mathf.Lerp(1f, 0.65f, Mathf.Pow(Mathf.Clamp01(velocityDiffAngle / 180f), 3));
        }

        // Saved for the next step's wall reflection and its ray origin.
        originalVelocity = rb.velocity;
        prevRbPos = rb.position;

        // Last step's see-through renderers get their materials back before this step detects
        // obstructions again.
        for (int i = 0; i < transparentObjects.Count; i++)
        {
            if (transparentObjects[i] != null && transparentObjects[i].renderer != null)
            {
                transparentObjects[i].renderer.material = transparentObjects[i].originalMaterial;
            }
        }
        transparentObjects.Clear();

        float capsuleRadius = 1.5f;
        // A thin capsule runs from just behind the ball toward the camera for 20 units, with
        // radius 0.075. Track pieces whose first child mesh centre is more than 0.1 above the ball
        // are faded along with their sibling meshes. Untagged colliders are faded on their own.
        int numHits = Physics.OverlapCapsuleNonAlloc(rb.transform.position - cam.transform.forward * ((capsuleRadius) / 5f), rb.transform.position - cam.transform.forward * 20f, (capsuleRadius) / 20f, hitsCoverTrack, ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < numHits; i++)
        {
            if (hitsCoverTrack[i].GetComponent<Collider>().transform.parent != null && hitsCoverTrack[i].GetComponent<Collider>().transform.parent.CompareTag("Track"))
            {
                if (hitsCoverTrack[i].GetComponent<Collider>().transform.parent.gameObject.transform.childCount > 0)
                {
                    MeshRenderer meshRenderer = hitsCoverTrack[i].GetComponent<Collider>().transform.parent.gameObject.transform.GetChild(0).GetComponent<MeshRenderer>();
                    if (meshRenderer != null)
                    {
                        if (meshRenderer.bounds.center.y > rb.transform.position.y + 0.1f)
                        {
                            AddTransparentObject(meshRenderer);

                            for (int o = 0; o < meshRenderer.transform.parent.childCount; o++)
                            {
                                if (meshRenderer.transform.parent.GetChild(o).GetComponent<MeshRenderer>() != null)
                                {
                                    AddTransparentObject(meshRenderer.transform.parent.GetChild(o).GetComponent<MeshRenderer>());
                                }
                            }
                        }
                    }
                }
            }
            else if (hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Untagged"))
            {
                MeshRenderer meshRenderer = hitsCoverTrack[i].GetComponent<Collider>().gameObject.GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    if (meshRenderer.bounds.center.y > rb.transform.position.y + 0.1f)
                    {
                        AddTransparentObject(meshRenderer);
                    }
                }
            }
        }

        // A wider capsule, radius 1.5, catches obstacles by tag, using the parent for Spin and
        // Crate. Those above the ball have their own mesh and any active child meshes faded.
        numHits = Physics.OverlapCapsuleNonAlloc(rb.transform.position - cam.transform.forward * (capsuleRadius), rb.transform.position - cam.transform.forward * 20f, capsuleRadius, hitsCoverTrack, ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < numHits; i++)
        {
            GameObject theGameObject = null;

            if (hitsCoverTrack[i].GetComponent<Collider>().transform.parent != null
                && (hitsCoverTrack[i].GetComponent<Collider>().transform.parent.CompareTag("Spin") || hitsCoverTrack[i].GetComponent<Collider>().transform.parent.CompareTag("Crate")))
            {
                theGameObject = hitsCoverTrack[i].GetComponent<Collider>().transform.parent.gameObject;
            }
            else if (    hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Coin")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Bomb")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Spring")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Spike")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Teleport")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Boost")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Sand")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Fan")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Magnet")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("CardboardBox")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Start")
                || hitsCoverTrack[i].GetComponent<Collider>().CompareTag("Bouncy")
                )
            {
                theGameObject = hitsCoverTrack[i].GetComponent<Collider>().gameObject;
            }

            if (theGameObject != null)
            {
                if (theGameObject.transform.position.y > rb.transform.position.y + 0.1f)
                {
                    if (theGameObject.GetComponent<MeshRenderer>() != null && theGameObject.gameObject.activeSelf && theGameObject.GetComponent<MeshRenderer>() != null)
                    {
                        AddTransparentObject(theGameObject.GetComponent<MeshRenderer>());
                    }
                    for (int o = 0; o < theGameObject.transform.childCount; o++)
                    {
                        if (theGameObject.transform.GetChild(o).GetComponent<MeshRenderer>() != null && theGameObject.transform.GetChild(o).gameObject.activeSelf && theGameObject.transform.GetChild(o).GetComponent<MeshRenderer>() != null)
                        {
                            AddTransparentObject(theGameObject.transform.GetChild(o).GetComponent<MeshRenderer>());
                        }
                    }
                }
            }
        }

        // Cleared last, so every check in the first step after Init saw it as true.
        firstFrame = false;
    }

    /// <summary>
    /// Stops the near-hole loop at once and clears closeToHole.
    /// </summary>
    public void Finished()
    {
        holeSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        closeToHole = false;
    }

    /// <summary>
    /// Returns the pull power from 0 to 1 with the same scale as the shot force; the power of 1
    /// leaves it unchanged. Extra zoom is twice the power for any non-zero pull, so 0.5 gives 1.
    /// The arrow and the pull sound parameter are updated too.
    /// </summary>
    private float UpdateGuideLine(Vector3 _start, Vector3 _end)
    {
        Vector2 diff = new Vector2((_end - _start).x, (_end - _start).y);
        float diffLength = Mathf.Pow(Mathf.Clamp01(diff.magnitude / (GameState.minScreenLength * 0.6f)), 1f);

        Vector3 currentMouseAimingAngle = -new Vector3(diff.x, diff.y, 0).normalized;
        cam.SetExtraZoom((currentMouseAimingAngle * diffLength * 2f).magnitude);

        GameState.Instance.gameUI.UIGame.GetComponent<UIGame>().UpdateArrowGuide(diffLength);
        aimingSfx.setParameterValue("pull", diffLength);

        return diffLength;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Any collision allows the next teleport trigger to fire.
        ignoreTeleport = false;

        // The largest horizontal part of any contact normal: 0 for flat ground and 1 for a
        // vertical wall.
        float maxHorizontalNormal = 0f;
        foreach (ContactPoint contact in collision.contacts)
        {
            float horizontalNormal = new Vector2(contact.normal.x, contact.normal.z).magnitude;
            if (horizontalNormal > maxHorizontalNormal)
            {
                maxHorizontalNormal = horizontalNormal;
            }
        }

        foreach (ContactPoint contact in collision.contacts)
        {            
            // Only Wall-layer contacts are queued for FixedUpdate's reflection step.
            if (contact.otherCollider.gameObject.layer == LayerMask.NameToLayer("Wall"))
            {
                contacts.Add(contact);
            }
        }

        float relativeVelocity = collision.relativeVelocity.magnitude;        

        bool hitWall = false;
        if (relativeVelocity > 0f)
        {
            // A hit counts as a wall when a normal is more than 30° from vertical (horizontal part
            // above 0.5), or on a flatter landing with a vertical relative speed above 1. Any
            // contact with Ice, Bouncy, Crate, CardboardBox, Spin or OutOfBounds cancels it.
            if (maxHorizontalNormal > 0.5f || (maxHorizontalNormal <= 0.5f && Mathf.Abs(collision.relativeVelocity.y) > 1.0f))
            {
                hitWall = true;                
                foreach (ContactPoint contact in collision.contacts)
                {                    
                    if (contact.otherCollider.gameObject.CompareTag("Ice") ||
                        contact.otherCollider.gameObject.CompareTag("Bouncy") ||
                        contact.otherCollider.gameObject.CompareTag("Crate") ||
                        contact.otherCollider.gameObject.CompareTag("CardboardBox") ||
                        contact.otherCollider.gameObject.CompareTag("Spin") ||
                        contact.otherCollider.gameObject.CompareTag("OutOfBounds") 
                        )
                    {
                        hitWall = false;
                    }
                }
            }
        }

        bool hitVelocty = false;
        bool hitCardboard = false;
        bool hitSpin = false;
        bool hitBouncy = false;

        foreach (ContactPoint contact in collision.contacts)
        {
            if (contact.otherCollider.gameObject.CompareTag("Bouncy"))
            {                
                hitBouncy = true;
                hitVelocty = true;
            }

            if (contact.otherCollider.gameObject.CompareTag("CardboardBox"))
            {
                // The sound and event play once per collision, however many contacts touch the
                // box. For force, a relative speed of 4 gives √4/4 = 0.5.
                if (!hitCardboard)
                {
                    TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);

                    float force = Mathf.Lerp(0f, 1f, Mathf.Sqrt(relativeVelocity) / 4f);
                    SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsCardboard, rb.transform.position, sfxCategory.Obs, sfxPriority.Medium, "force", force);
                }
                hitCardboard = true;                
            }                

            if (contact.otherCollider.gameObject.CompareTag("Spin"))
            {                
                // As with cardboard, this plays once per collision. Dividing by 2 gives full force
                // from a relative speed of 4 upward.
                if (!hitSpin)
                {
                    TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);

                    float force = Mathf.Lerp(0f, 1f, Mathf.Sqrt(relativeVelocity) / 2f);
                    SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsSpin, rb.transform.position, sfxCategory.Obs, sfxPriority.Medium, "force", force);
                }
                hitSpin = true;                
            }

            // Hitting out-of-bounds during play shakes the camera and kills the ball. The impact
            // volume grows with vertical speed, reaching full at 8.
            if (contact.otherCollider.gameObject.CompareTag("OutOfBounds") && GameState.currentGameState == gameState.Game)
            {                
                float force = Mathf.Lerp(0f, 1f, Mathf.Abs(collision.relativeVelocity.y) / 8f);
                SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsGround, rb.transform.position, sfxCategory.Obs, sfxPriority.Medium, "force", force);
                GameState.Instance.mainCamera.GetComponent<MainCamera>().Shake(20f, 0.7f, 0.5f);
                Death(gameOverReason.OutOfBounds);
            }
        }

        if (hitBouncy)
        {
            TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
            SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsBumper, rb.transform.position, sfxCategory.Obs, sfxPriority.Medium);            
            // A bumper keeps the ball's direction and sets its speed to exactly 4.
            rb.velocity = rb.velocity.normalized * 4f;
            SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxPush, rb.transform, rb, sfxCategory.Vox, sfxPriority.High, new string[] { "force", "angle" }, new float[] { rb.velocity.magnitude / 10f, 0 });
        }

        if (hitWall)
        {
            TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
            // A vertical relative speed above 1.5 plays a ground thud with force |vy|/8, so 4
            // gives 0.5. Otherwise a wall knock plays with √speed/8, which Lerp caps at 1 from a
            // speed of 64.
            if (Mathf.Abs(collision.relativeVelocity.y) > 1.5f)
            {
                float force = Mathf.Lerp(0f, 1f, Mathf.Abs(collision.relativeVelocity.y) / 8f);
                SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsGround, rb.transform.position, sfxCategory.Obs, sfxPriority.Medium, "force", force);
                SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxImpactWall, rb.transform, rb, sfxCategory.Vox, sfxPriority.Medium, "force", force);
            }
            else
            {
                float force = Mathf.Lerp(0f, 1f, Mathf.Sqrt(relativeVelocity) / 8f);
                SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsWall, rb.transform.position, sfxCategory.Obs, sfxPriority.Medium, "force", force);

                if (!closeToHole)
                {
                    SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxImpactWall, rb.transform, rb, sfxCategory.Vox, sfxPriority.Medium, "force", force);
                }

                // A side wall hit while forces is above zero sets ignoreForces and keeps only 20%
                // of the speed.
                if (forces > 0)
                {
                    ignoreForces = true;
                    rb.velocity *= 0.2f;
                }
            }
        }

        // Only bumper hits shake the camera here.
        if (hitVelocty)
        {
            GameState.Instance.mainCamera.GetComponent<MainCamera>().Shake(20f, 0.5f, 0.3f);
        }
    }

    void OnCollisionStay(Collision collisionInfo)
    {
        foreach (ContactPoint contact in collisionInfo.contacts)
        {
            // While touching a spin piece, the ball's position stays unfrozen and the rest counter
            // is zeroed every step, so it cannot reach six and rest there.
            if (contact.otherCollider.gameObject.CompareTag("Spin"))
            {
                rb.constraints = RigidbodyConstraints.FreezeRotation;
                slowVelocityFrames = 0;
            }
        }
    }

    /// <summary>
    /// Starts or fades the looping near-hole sound. It also controls whether side wall hits play
    /// the impact voice.
    /// </summary>
    public void CloseToHole(bool _close)
    {
        closeToHole = _close;

        if (_close)
        {
            holeSfx.start();
        }
        else
        {
            holeSfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    /// <summary>
    /// Plays the near-win voice only during play.
    /// </summary>
    public void CloseToFinalHole()
    {
        if (GameState.currentGameState != gameState.Game)
        {
            return;
        }

        SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxAlmostWin, rb.transform, rb, sfxCategory.Vox, sfxPriority.High);
    }

    /// <summary>
    /// Logs the death, stops hole audio and rolls the track back to the state saved at the last
    /// shot. It then respawns the ball at lastPos, lastRot and lastCamAngle, and logs an event with
    /// 1, the same value Teleport logs after moving the ball.
    /// </summary>
    public void Death(gameOverReason _reason)
    {
        GameState.Instance.deathsCount++;
        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);

        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiLose, transform.position, sfxCategory.UI, sfxPriority.High);        
        SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxDeath, rb.transform, rb, sfxCategory.Vox, sfxPriority.Top);        
        holeSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

        closeToHole = false;

        if (TapticManager.IsSupport())
        {
            TapticManager.Impact(ImpactFeedback.Medium);
        }

        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
        TrackManager.Instance.RestoreTrackState();

        GameState.Instance.ResetCharacter(lastPos, lastRot, lastCamAngle, false);
        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 1);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Coin"))
        {
            // The coin is passed the current picked-up count before coinsBuffer and the streak go
            // up.
            other.GetComponent<Coin>().PickedUp(TrackManager.Instance.GetPickedUpCoinsCount());
            GameState.coinsBuffer++;

            coinStreak++;
        }
        else if (other.CompareTag("Boost"))
        {
            TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
            SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxPush, rb.transform, rb, sfxCategory.Vox, sfxPriority.High, new string[] { "force", "angle" }, new float[] { 1, 0 });

            // A boost adds a 30-unit impulse along the current direction and bypasses the push
            // cooldown. It also passes the streak count to the pickup before incrementing it.
            PushWithForce(rb.velocity.normalized * 30f, ForceMode.Impulse, true);
            other.GetComponent<BoostPickup>().Boost(boostStreakUp);

            boostStreakUp++;
            boostStreakDown = 0;
        }
        else if (other.CompareTag("Bomb"))
        {
            TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
            SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxPush, rb.transform, rb, sfxCategory.Vox, sfxPriority.High, new string[] { "force", "angle" }, new float[] { 1 , 180f });

            other.GetComponent<Bomb>().Explode();

            // The ball is sent away from the bomb's centre at speed 8 along the ground, and its
            // vertical speed is dropped. For example, an offset of (1, 0, 1) gives about (5.66, 0,
            // 5.66).
            Vector3 dir = rb.transform.position - other.transform.position;
            rb.constraints = RigidbodyConstraints.FreezeRotation;
            rb.useGravity = true;
            rb.velocity = new Vector3(dir.x, 0, dir.z).normalized * 8f;
        }
        else if (other.CompareTag("Crate"))
        {
            TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);

            // The WoodenBox may sit on the collider or on its parent. Either way the ball keeps
            // 80% of its speed.
            if (other.GetComponent<WoodenBox>() != null)
            {
                other.GetComponent<WoodenBox>().Break(rb.velocity);
            }
            else if (other.transform.parent.GetComponent<WoodenBox>() != null)
            {
                other.transform.parent.GetComponent<WoodenBox>().Break(rb.velocity);
            }

            rb.velocity *= 0.8f;
        }
        else if (other.CompareTag("Spike"))
        {
            SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsSpikeHit, transform.position, sfxCategory.Obs, sfxPriority.Medium);
            GameState.Instance.mainCamera.GetComponent<MainCamera>().Shake(20f, 0.7f, 0.5f);
            Death(gameOverReason.Died);
        }
        else if (other.CompareTag("Spring"))
        {
            TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
            SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxPush, rb.transform, rb, sfxCategory.Vox, sfxPriority.High, new string[] { "force", "angle" }, new float[] { 1, 0 });

            other.GetComponent<Spring>().Push();

            // Horizontal speed is clamped to 2..8 in the current direction, with 7 upward. A ball
            // moving at (1, 0, 0) is raised to 2 and leaves at (2, 7, 0).
            float magnitude = Mathf.Clamp(rb.velocity.magnitude, 2f, 8);
            Vector2 push = new Vector2(rb.velocity.x, rb.velocity.z).normalized * magnitude;

            // Hitting another spring within a second of the last one reuses the earlier launch
            // velocity instead of the current one. Either way the one-second window restarts.
            if (springTimer > 0f && previousSpringPush != Vector3.zero)
            {
                Debug.Log("PUSH REPEAT magnitude:" + magnitude + " previousSpringPush:" + previousSpringPush.x + "," + previousSpringPush.z + " rb.velocity:" + rb.velocity.x + "," + rb.velocity.y + "," + rb.velocity.z);

                rb.constraints = RigidbodyConstraints.FreezeRotation;
                rb.useGravity = true;

                rb.velocity = previousSpringPush;

                springTimer = 1f;
            }
            else
            {
                Debug.Log("PUSH FIRST magnitude:" + magnitude + " push:" + push.x + "," + push.y + " rb.velocity:" + rb.velocity.x + "," + rb.velocity.y + "," + rb.velocity.z);

                rb.constraints = RigidbodyConstraints.FreezeRotation;
                rb.useGravity = true;

                rb.velocity = new Vector3(push.x, 7f, push.y);
                previousSpringPush = new Vector3(push.x, 7f, push.y);

                springTimer = 1f;
            }
            // The negative timer delays the flying scream and keeps the trail in ground mode for
            // the start of the flight.
            inAirTimer = -0.1f;
        }
        else if (other.CompareTag("Teleport"))
        {
            if (!ignoreTeleport)
            {
                // A teleport fires only when the pad is not cooling down and is linked to another
                // piece. Both pads are then switched off for 2 s, so arriving on the linked pad
                // does not send the ball back.
                if (other.GetComponent<Teleport>().offTimer <= 0f)
                {
                    if (other.GetComponent<Teleport>().linkedTeleportId >= 0)
                    {
                        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);

                        TrackManager.TrackPiece trackPiece = TrackManager.Instance.GetTrackPieceWithId(other.GetComponent<Teleport>().linkedTeleportId);

                        // The ball is frozen with gravity off while it teleports.
                        // dontOverrideVelocity stops the next physics step from replacing this
                        // zero velocity.
                        rb.constraints = RigidbodyConstraints.FreezeAll;
                        rb.useGravity = false;
                        GetComponent<Rigidbody>().velocity = Vector3.zero;
                        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
                        dontOverrideVelocity = true;

                        float offTimer = 2f;
                        other.GetComponent<Teleport>().TurnOffFor(offTimer);
                        trackPiece.instance.GetComponent<Teleport>().TurnOffFor(offTimer);

                        if (teleportCoroutine != null)
                        {
                            StopCoroutine(teleportCoroutine);
                        }

                        // Any previous teleport coroutine is stopped first. The target is 1 unit
                        // above the linked piece's stored position.
                        teleportCoroutine = Teleport(other.transform.position, trackPiece.pos + Vector3.up * 1f);
                        StartCoroutine(teleportCoroutine);
                    }
                }
            }

            ignoreTeleport = false;
        }        
        else if (other.CompareTag("Sand"))
        {
            TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
            SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.obsSand, rb.transform, rb, sfxCategory.Obs, sfxPriority.Medium, "force", rb.velocity.magnitude / 10f);
        }
    }

    /// <summary>
    /// Pulls the ball to the pad centre over 0.1 s, shrinks it to nothing over 0.4 s, and moves it
    /// to the target. After about 0.1 s it grows back to scale 0.9 over 0.4 s and physics is
    /// restored. Init kills this through teleportTween and teleportCoroutine.
    /// </summary>
    IEnumerator Teleport(Vector3 _from, Vector3 _to)
    {
        teleporting = true;
        canRest = false;
        SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.obsTeleportIn, rb.transform, rb, sfxCategory.Obs, sfxPriority.Medium);
        float moveDuration = 0.1f;
        float scaleDuration = 0.4f;
        teleportTween = transform.DOMove(_from, moveDuration).SetEase(Ease.InCubic);
        yield return teleportTween.WaitForCompletion();

        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
        teleportTween = transform.DOScale(0, scaleDuration).SetEase(Ease.InCubic);
        yield return teleportTween.WaitForCompletion();

        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 2);

        transform.position = _to;
        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 1);

        float startTime = Time.time;
        // Waits in whole frames until at least 0.1 s of scaled time has passed.
        while (Time.time - startTime <= 0.1f)
        {
            yield return null;
        }

        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 0);
        SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.obsTeleportOut, rb.transform, rb, sfxCategory.Obs, sfxPriority.Medium);
        teleportTween = transform.DOScale(0.9f, scaleDuration).SetEase(Ease.InCubic);
        yield return teleportTween.WaitForCompletion();

        // Physics comes back with zero velocity, and the rest counter is cleared so resting is
        // judged afresh at the destination.
        rb.constraints = RigidbodyConstraints.FreezeRotation;
        rb.useGravity = true;

        TrackManager.Instance.currentPlaythrough.AddEvent(gameObject, Time.time - GameState.Instance.firstShotTime, 3);

        slowVelocityFrames = 0;
        canRest = true;
        teleporting = false;        
    }

    void OnDestroy()
    {
        if (trailSfx.hasHandle())
        {
            trailSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        // GameState may already be gone when this object is destroyed, so it is checked before the
        // dust clouds are disabled.
        if (GameState.Instance != null)
        {
            GameState.Instance.DisableAllDustClouds();
        }

        // The aiming and hole instances were kept without release, so they are released here. The
        // trail was already released in Start and is only stopped.
        if (aimingSfx.hasHandle())
        {
            aimingSfx.release();
        }

        if (holeSfx.hasHandle())
        {
            holeSfx.release();
        }
    }

    /// <summary>
    /// Returns whether the push was applied. A forced push sets the cooldown to 0, so the next
    /// normal push can fire once Update brings it below zero. A normal push blocks others for 0.05
    /// s.
    /// </summary>
    public bool PushWithForce(Vector3 _force, ForceMode _mode, bool _ignoreTimer)
    {
        if (pushedTimer < 0f || _ignoreTimer)
        {
            SoundManager.Instance.PlayClipAtPointAttached(SoundManager.Instance.voxPush, rb.transform, rb, sfxCategory.Vox, sfxPriority.High, new string[] { "force", "angle" }, new float[] { _force.magnitude / 100f, 0f });
            rb.constraints = RigidbodyConstraints.FreezeRotation;
            rb.useGravity = true;
            rb.AddForce(_force, _mode);
            pushedTimer = _ignoreTimer ? 0 : 0.05f;
            // −0.5 means half a second of flight passes before inAirTimer turns positive, which
            // delays the scream and the trail's in-air mode.
            inAirTimer = -0.5f;

            return true;
        }

        return false;
    }

    public void SetTransparent(bool _transparent)
    {
        // This changes the shader of each part's own material instance, to the see-through one or
        // back to the normal one. The shared asset is not touched.
        foreach (GameObject obj in bodyParts)
        {
            // Each part is checked for both renderer kinds, so static and skinned meshes can share
            // the list. A part with neither is left alone.
            if (obj.GetComponent<MeshRenderer>() != null)
            {
                obj.GetComponent<MeshRenderer>().material.shader = _transparent ? transparentShader : normalShader;
            }

            if (obj.GetComponent<SkinnedMeshRenderer>() != null)
            {
                obj.GetComponent<SkinnedMeshRenderer>().material.shader = _transparent ? transparentShader : normalShader;
            }
        }

        foreach (GameObject obj in alphaParts)
        {
            if (obj.GetComponent<MeshRenderer>() != null)
            {
                Color originalCol = obj.GetComponent<MeshRenderer>().material.color;
                // Alpha parts keep their colour with alpha set to 0.5, or back to 1 when opaque.
                obj.GetComponent<MeshRenderer>().material.color = new Color(originalCol.r, originalCol.g, originalCol.b, _transparent ? 0.5f : 1f);
            }
        }
    }

    /// <summary>
    /// Ignores null renderers and duplicates. A duplicate entry would store the already see-through
    /// material as its original, and the restore loop would then leave the renderer see-through.
    /// </summary>
    public void AddTransparentObject(MeshRenderer _renderer)
    {
        if (_renderer != null)
        {
            bool add = true;
            for (int i = 0; i < transparentObjects.Count; i++)
            {
                if (transparentObjects[i].renderer == _renderer)
                {
                    add = false;
                    break;
                }
            }

            if (add)
            {
                transparentObjects.Add(new TransparentObject(_renderer, seeThroughMaterial));
            }
        }
    }
}
