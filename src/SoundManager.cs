/*
 * Wraps FMOD Studio: Awake registers the static Instance, sets up per-category tracking, and
 * starts the ambience and music events. The PlayClipAtPoint overloads create sound events at a
 * position or attached to an object. For each sfxCategory it remembers the last started instance
 * and its priority. In categories with priority enabled, a new sound is refused while the last one
 * is still playing, unless its priority is strictly higher, in which case the old one is stopped.
 * Every overload funnels into the nine-argument PlayClipAtPoint.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using FMOD.Studio;
using FMODUnity;

public class SoundManager : MonoBehaviour {
    Bus masterBus;
    string masterBusString = "Bus:/";

    void Awake()
    {
        // Instance is set before anything else; a later SoundManager's Awake would overwrite it.
        instance = this;
        //First retrieve the default master bus.
        masterBus = FMODUnity.RuntimeManager.GetBus(masterBusString);

        // All three arrays are sized by the number of sfxCategory values and indexed by
        // (int)category, so the enum's values have to run from 0 without gaps.
        lastPriority = new sfxPriority[System.Enum.GetValues(typeof(sfxCategory)).Length];
        lastSfx = new EventInstance[System.Enum.GetValues(typeof(sfxCategory)).Length];

        priorityEnabled = new bool[System.Enum.GetValues(typeof(sfxCategory)).Length];
        // Only Music is switched on here. UI, Obs and any other category stay false, so their
        // sounds skip the priority check.
        priorityEnabled[(int)sfxCategory.Music] = true;
        priorityEnabled[(int)sfxCategory.UI] = false;
        priorityEnabled[(int)sfxCategory.Obs] = false;

        // InitSfx reads lastPriority and lastSfx, so it has to come after they are allocated.
        InitSfx();
        musicEv = RuntimeManager.CreateInstance(music);
        // The "state" parameter handle is fetched before SetMusicState(0) uses it, and the value
        // is set before musicEv.start, so playback begins in state 0.
        musicEv.getParameter("state",out musicStateParam);
        ambienceEv = RuntimeManager.CreateInstance(ambience);
        ambienceEv.getParameter("room",out ambienceParameter);
        ambienceEv.start();
        SetMusicState(0);
        musicEv.start();
    }

    public void MuteAll(bool _mute)
    {
        masterBus.setMute(_mute);
    }

    /// <summary>
    /// Each EventRef string holds an FMOD event path; an empty one makes PlayClipAtPointInternal
    /// return a handle-less instance and play nothing.
    /// </summary>
    [FMODUnity.EventRef]
    public string mixController;
    [FMODUnity.EventRef]
    public string voxImpactWall;
    [FMODUnity.EventRef]
    public string voxFlying;
    [FMODUnity.EventRef]
    public string voxDeath;
    [FMODUnity.EventRef]
    public string voxPush;
    [FMODUnity.EventRef]
    public string voxWin;
    [FMODUnity.EventRef]
    public string voxPullBuild;
    [FMODUnity.EventRef]
    public string voxAlmostWin;

    [FMODUnity.EventRef]
    public string obsBombExplode;
    [FMODUnity.EventRef]
    public string obsSpikeHit;
    [FMODUnity.EventRef]
    public string obsPickupCoin;
    [FMODUnity.EventRef]
    public string obsSpringBoard;
    [FMODUnity.EventRef]
    public string obsTeleportIn;
    [FMODUnity.EventRef]
    public string obsTeleportOut;
    [FMODUnity.EventRef]
    public string obsSpeedBoost;
    [FMODUnity.EventRef]
    public string obsFinalHole;
    [FMODUnity.EventRef]
    public string obsTableFan;
    [FMODUnity.EventRef]
    public string obsMagnet;
    [FMODUnity.EventRef]
    public string obsWall;
    [FMODUnity.EventRef]
    public string obsGround;
    [FMODUnity.EventRef]
    public string obsBumper;
    [FMODUnity.EventRef]
    public string obsIce;
    [FMODUnity.EventRef]
    public string obsSand;
    [FMODUnity.EventRef]
    public string obsCrate;
    [FMODUnity.EventRef]
    public string obsCardboard;
    [FMODUnity.EventRef]
    public string obsSpin;

    [FMODUnity.EventRef]
    public string ambBoost;
    [FMODUnity.EventRef]
    public string ambTelepor;
    [FMODUnity.EventRef]
    public string ambSpinner;
    [FMODUnity.EventRef]
    public string ambClock;

    [FMODUnity.EventRef]
    public string uiAiming;
    [FMODUnity.EventRef]
    public string uiAimingReady;
    [FMODUnity.EventRef]
    public string uiSelfieCamera;
    [FMODUnity.EventRef]
    public string uiShot;
    [FMODUnity.EventRef]
    public string uiTrail;
    [FMODUnity.EventRef]
    public string uiWin;
    [FMODUnity.EventRef]
    public string uiAlmostWin;
    [FMODUnity.EventRef]
    public string uiLose;
    [FMODUnity.EventRef]
    public string uiButtonDown;
    [FMODUnity.EventRef]
    public string uiButtonUp;
    [FMODUnity.EventRef]
    public string uiWhooshIn;
    [FMODUnity.EventRef]
    public string uiWhooshOut;
    [FMODUnity.EventRef]
    public string uiObjectDelete;
    [FMODUnity.EventRef]
    public string uiObjectRotate;
    [FMODUnity.EventRef]
    public string uiObjectFlip;
    [FMODUnity.EventRef]
    public string uiObjectHeight;
    [FMODUnity.EventRef]
    public string uiObjectPlace;
    [FMODUnity.EventRef]
    public string uiObjectSelect;
    [FMODUnity.EventRef]
    public string uiObjectMove;
    [FMODUnity.EventRef]
    public string uiObjectTake;
    [FMODUnity.EventRef]
    public string uiObjectSnap;
    [FMODUnity.EventRef]
    public string uiWinBigWordIn;
    [FMODUnity.EventRef]
    public string uiWinScreenIn;
    [FMODUnity.EventRef]
    public string uiWinStar;
    [FMODUnity.EventRef]
    public string uiWinShotsIn;
    [FMODUnity.EventRef]
    public string uiChestOpen;
    [FMODUnity.EventRef]
    public string uiChestReward;
    [FMODUnity.EventRef]
    public string uiChestRewardFinal;
    [FMODUnity.EventRef]
    public string uiLevelUnlockBasic;
    [FMODUnity.EventRef]
    public string uiLevelUnlockChest;
    [FMODUnity.EventRef]
    public string uiRewardGem;
    [FMODUnity.EventRef]
    public string uiRewardStar;
    [FMODUnity.EventRef]
    public string uiOutfitBoxOne;
    [FMODUnity.EventRef]
    public string uiOutfitBoxTwo;
    [FMODUnity.EventRef]
    public string uiOutfitBoxOpen;
    [FMODUnity.EventRef]
    public string uiOutfitSelect;
    [FMODUnity.EventRef]
    public string uiPole;

    [FMODUnity.EventRef]
    public string ambience;
    EventInstance ambienceEv;
    ParameterInstance ambienceParameter;

    [FMODUnity.EventRef]
    public string music;
    EventInstance musicEv;
    ParameterInstance musicStateParam;

    /// <summary>
    /// Priority of the sound last started in each category, reset to Low by InitSfx.
    /// </summary>
    private sfxPriority[] lastPriority;
    /// <summary>
    /// Handle of the last instance started in each category, which PlayClipAtPoint checks before
    /// letting a new sound interrupt it.
    /// </summary>
    private EventInstance[] lastSfx;
    private bool[] priorityEnabled;
    static SoundManager instance;
    public static SoundManager Instance
    {
        get
        {
            return instance;
        }
    }

    public void SetMusicState(int _state)
    {
        musicStateParam.setValue(_state);
    }


    /// <summary>
    /// Resets every category: priority goes back to Low, any previous instance is stopped at once,
    /// and the handle is cleared so hasHandle reports false.
    /// </summary>
    public void InitSfx()
    {
        for (int i = 0; i < System.Enum.GetValues(typeof(sfxCategory)).Length; i++)
        {
            lastPriority[i] = sfxPriority.Low;
            if (lastSfx[i].hasHandle())
            {
                lastSfx[i].stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
            lastSfx[i].clearHandle();
        }
    }

    /// <summary>
    /// The attached overloads take the start position from _transform and pass _attached = true, so
    /// the sound follows the object.
    /// </summary>
    public EventInstance PlayClipAtPointAttached(string _sfx, Transform _transform,Rigidbody _rb, sfxCategory _category, sfxPriority _priority) {
        return PlayClipAtPointAttached(_sfx,_transform,_rb,_category, _priority,null,0);
    }

    public EventInstance PlayClipAtPointAttached(string _sfx, Transform _transform,Rigidbody _rb, sfxCategory _category, sfxPriority _priority, string _param, float _value) {
        // A single parameter is wrapped in one-element arrays. The overload above passes a null
        // name, which PlayClipAtPointInternal skips, so no parameter is set.
        return PlayClipAtPointAttached(_sfx,_transform,_rb,_category, _priority,new string[]{_param}, new float[]{_value});
    }

    public EventInstance PlayClipAtPointAttached(string _sfx, Transform _transform,Rigidbody _rb, sfxCategory _category, sfxPriority _priority, string[] _params, float[] _values) {
        return PlayClipAtPoint(_sfx,_transform.position,_transform,_rb,_category, _priority, _params, _values,true);
    }

    public EventInstance PlayClipAtPoint(string _sfx, Vector3 _position, sfxCategory _category, sfxPriority _priority) {
        return PlayClipAtPoint(_sfx,_position,_category, _priority, null,0);
    }

    public EventInstance PlayClipAtPoint(string _sfx, Vector3 _position, sfxCategory _category, sfxPriority _priority, string _param, float _value) {
        // The position-only overloads pass a null transform and rigidbody with _attached = false,
        // so the event stays at _position.
        return PlayClipAtPoint(_sfx,_position, null, null,_category, _priority,new string[]{_param}, new float[]{_value},false);
    }

    public EventInstance PlayClipAtPoint(string _sfx, Vector3 _position, sfxCategory _category, sfxPriority _priority, string[] _params, float[] _values) {
        return PlayClipAtPoint(_sfx,_position, null, null,_category, _priority, _params, _values,false);
    }

    /// <summary>
    /// Plays at once if the category has no priority check, has no previous handle, or its previous
    /// sound is neither playing nor starting. Otherwise it plays only when _priority is higher than
    /// the stored one, after stopping the old sound. Example: with music playing at Medium, a
    /// Medium request gets a handle-less instance, while a higher one replaces the music.
    /// </summary>
    public EventInstance PlayClipAtPoint(string _sfx, Vector3 _position, Transform _transform,Rigidbody _rb, sfxCategory _category, sfxPriority _priority, string[] _params, float[] _values,bool _attached)
    {
        EventDescription prevDescription;
        if (priorityEnabled[(int)_category])
        {
            if (lastSfx[(int)_category].hasHandle())
            {
                PLAYBACK_STATE prevPlayState;
                lastSfx[(int)_category].getPlaybackState(out prevPlayState);

                // STARTING is treated like PLAYING, so an instance that has been started but is
                // not yet audible still blocks equal or lower priorities.
                if (prevPlayState == PLAYBACK_STATE.PLAYING || prevPlayState == PLAYBACK_STATE.STARTING) {
                    lastSfx[(int)_category].getDescription(out prevDescription);
                    prevDescription.getPath(out string prevPath);
                    // Strict comparison of the enum's underlying values, so an equal priority does
                    // not interrupt.
                    if (_priority > lastPriority[(int)_category])
                    {
                        // Music is cut off at once; other categories are allowed to fade out while
                        // the new sound starts.
                        if (_category==sfxCategory.Music)
                        {
                            lastSfx[(int)_category].stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                        }
                        else
                        {
                            lastSfx[(int)_category].stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                        }
                        return PlayClipAtPointInternal(_sfx,_position,_transform,_rb,_category,_priority,_params,_values,_attached);
                    }
                }
                else
                {
                    return PlayClipAtPointInternal(_sfx,_position,_transform,_rb,_category,_priority,_params,_values,_attached);
                }
            }
            else
            {
                //no sfx
                return PlayClipAtPointInternal(_sfx,_position,_transform,_rb,_category,_priority,_params,_values,_attached);
            }
        }
        else
        {
            return PlayClipAtPointInternal(_sfx,_position,_transform,_rb,_category,_priority,_params,_values,_attached);
        }

        // Reached only when the busy sound's priority is equal to or above _priority; the default
        // EventInstance has no handle.
        return new EventInstance();
    }

    public EventInstance PlayClipAtPointInternal(string _sfx, Vector3 _position, Transform _transform,Rigidbody _rb, sfxCategory _category, sfxPriority _priority, string[] _params, float[] _values, bool _attached)
    {
        // An empty path plays nothing and leaves lastSfx and lastPriority unchanged.
        if (_sfx.Equals(string.Empty))
        {
            return new EventInstance();
        }
        lastSfx[(int)_category] = RuntimeManager.CreateInstance(_sfx);
        // _values must be at least as long as _params; null names are skipped.
        for (int i = 0; i < _params.Length; i++)
        {
            if (_params[i]!=null)
            {
                lastSfx[(int)_category].setParameterValue(_params[i],_values[i]);
            }
        }
        if (_attached)
        {
            // Attached sounds track _transform through the runtime manager, and the position is
            // also set directly, so the event starts where the object is now.
            RuntimeManager.AttachInstanceToGameObject(lastSfx[(int)_category], _transform, _rb);
            lastSfx[(int)_category].set3DAttributes(RuntimeUtils.To3DAttributes(_transform.position));
        }
        else
        {
            lastSfx[(int)_category].set3DAttributes(RuntimeUtils.To3DAttributes(_position));
        }
        lastSfx[(int)_category].start();
        // Releasing right after start lets FMOD free the instance once it has stopped, so callers
        // do not have to release it.
        lastSfx[(int)_category].release();
        lastPriority[(int)_category] = _priority;
        return lastSfx[(int)_category];
    }
}
