using FMOD.Studio;
using UnityEngine;

// Looping positional ambience of a map or track decoration; TrackManager and UIMap switch it by
// SendMessage("EnableSfx") so only the nearest ones play.
public class AmbientSfx : MonoBehaviour
{
	[FMODUnity.EventRef]
	public string sfxEvent;
	public bool sfxPlaying;

	private EventInstance sfx;

	void OnDestroy()
	{
		if (sfx.hasHandle())
		{
			sfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			sfx.release();
			sfxPlaying = false;
		}
	}

	public void EnableSfx(bool _enable)
	{
		if (_enable == sfxPlaying)
		{
			return;
		}
		// Made on first use, since the map may switch it on before Start has run.
		if (!sfx.hasHandle())
		{
			sfx = FMODUnity.RuntimeManager.CreateInstance(sfxEvent);
			sfx.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
		}
		if (_enable)
		{
			sfx.start();
		}
		else
		{
			sfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}
		sfxPlaying = _enable;
	}
}
