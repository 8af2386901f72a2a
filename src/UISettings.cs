/*
 * Drives the settings dialog. Show restores the backdrop colour and dialog scale captured in
 * Awake, syncs the volume sliders and debug buttons from GameState, then eases the dialog in. Each
 * slider handler writes its volume back to GameState and passes it to the mix controller as a
 * named parameter; effects and voice also play a preview sound. Tapping the version label enough
 * times in a debug build turns on debug mode and shows the dialog again. The battery toggle flips
 * GameState.postProcessOn and repaints its button to match.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UISettings : MonoBehaviour
{
    public UnityEngine.GameObject background;
    public UnityEngine.GameObject dialogue;
    /// <summary>
    /// Captured in Awake so that each Show starts the backdrop and dialog from their authored
    /// values, whatever a previous ease-in left behind.
    /// </summary>
    private UnityEngine.Color bgcolor;
    private UnityEngine.Vector3 scale;

    public UnityEngine.UI.Slider sfxSlider, voxSlider, bgmSlider;

    public UnityEngine.UI.Text versionText;

    /// <summary>
    /// Counts Show calls. The sfx and vox handlers play a preview only while this is above zero,
    /// and Show assigns the sliders before incrementing it, so change events raised during the
    /// first Show stay silent.
    /// </summary>
    public int showCount;

    private int versionTapCount;

    public UnityEngine.GameObject[] debugButtons;

    public UnityEngine.GameObject creditsHolder;

    public Color pinkColor;

    public UnityEngine.UI.Button batteryButton, restoreIAPButton;
    public UnityEngine.UI.Image batteryImage;
    public UnityEngine.UI.Text batteryText;

    void Awake()
    {
        bgcolor = background.GetComponent<Image>().color;
        scale = dialogue.transform.localScale;

        versionText.text = "version " + Application.version;

        batteryButton.gameObject.SetActive(false);
        restoreIAPButton.gameObject.SetActive(false);
    }

    public void Show()
    {
        creditsHolder.SetActive(false);

        // Restarting the count here means the taps VersionButton needs must all happen within one
        // showing of the dialog.
        versionTapCount = 0;

        for (int i=0; i<debugButtons.Length; ++i)
        {
            debugButtons[i].SetActive(GameState.debugOn);
        }

        // Assigning a slider value can raise its change event, which runs the matching
        // On...VolumeChange handler below.
        sfxSlider.value = GameState.Instance.sfxVolume;
        voxSlider.value = GameState.Instance.voxVolume;
        bgmSlider.value = GameState.Instance.bgmVolume;

        gameObject.SetActive(true);

        background.GetComponent<Image>().color = bgcolor;
        dialogue.transform.localScale = scale;
        StartCoroutine(GameState.Instance.EaseIn(dialogue, 0.3f));

        GameState.Instance.gameUI.PlayDialogueSfx(true);

        // Pink marks the active side: with post-processing on, the button is white, the icon is
        // pink and the text reads OFF. BatteryButton repeats these three lines after toggling.
        batteryButton.image.color = GameState.postProcessOn ? Color.white : pinkColor;
        batteryImage.color = GameState.postProcessOn ? pinkColor : Color.white;
        batteryText.text = (GameState.postProcessOn ? "Conserve\nBattery\nis OFF" : "Conserve\nBattery\nis ON");

        showCount++;
    }

    public void OnSfxVolumeChange(float _value)
    {
        GameState.Instance.sfxVolume = _value;
        // The mixer parameter name matches the GameState field, and the stored value is what gets
        // sent.
        GameState.Instance.mixController.setParameterValue("sfxVolume", GameState.Instance.sfxVolume);

        if (showCount>0)
            SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.uiButtonDown, transform.position, sfxCategory.UI, sfxPriority.High);
    }

    public void OnVoxVolumeChange(float _value)
    {
        GameState.Instance.voxVolume = _value;
        GameState.Instance.mixController.setParameterValue("voxVolume", GameState.Instance.voxVolume);
        
        if (showCount > 0)
            SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.voxWin, transform.position, sfxCategory.UI, sfxPriority.High);
    }    
    
    public void OnBgmVolumeChange(float _value)
    {
        GameState.Instance.bgmVolume = _value;
        // Music changes play no preview sound.
        GameState.Instance.mixController.setParameterValue("bgmVolume", GameState.Instance.bgmVolume);
    }

    public void Hide()
    {
        // Hiding also resets the mixer's paused parameter to 0.
        GameState.Instance.mixController.setParameterValue("paused", 0f);
        gameObject.SetActive(false);
    }

    public void VersionButton()
    {
        versionTapCount++;
        // Needs more than nine taps, so the tenth tap in one showing fires it, and only when
        // Debug.isDebugBuild is true.
        if (versionTapCount > 9 && Debug.isDebugBuild)
        {
            GameState.debugOn = true;
            // The map is re-initialised and Show runs again, so the debug buttons become visible;
            // Show also resets the tap count to zero.
            GameState.Instance.gameUI.UIMap.GetComponent<UIMap>().Init();
            Show();
        }
    }

    public void RestoreIAPButton()
    {
    }

    public void CreditsButton(bool _show)
    {
        creditsHolder.SetActive(_show);
        if (_show)
        {
            StartCoroutine(GameState.Instance.EaseIn(creditsHolder, 0.3f));
        }
    }

    public void Twitter()
    {
        Application.OpenURL("http://www.twitter.com/bradeto");
    }

    public void BallKing()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.bradeto.ballking");
    }

    public void BatteryButton()
    {
        // The flag lives in GameState, so the choice carries over the next time Show repaints the
        // button.
        GameState.postProcessOn = !GameState.postProcessOn;

        batteryButton.image.color = GameState.postProcessOn ? Color.white : pinkColor;
        batteryImage.color = GameState.postProcessOn ? pinkColor : Color.white;
        batteryText.text = (GameState.postProcessOn ? "Conserve\nBattery\nis OFF" : "Conserve\nBattery\nis ON");
    }
}
