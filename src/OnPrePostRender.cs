/*
 * Renders the camera into an offscreen texture sized from the screen and a scale factor, then
 * copies it to the screen. OnPreRender points the camera at mainRT, and OnPostRender detaches it
 * and blits mainRT out, optionally through a material. The switch methods and OrientationChanged
 * swap mainRT for a fresh temporary texture when anti-aliasing, scale or screen size change.
 */
using UnityEngine;

public class OnPrePostRender : MonoBehaviour {
    public Material _mat;
    public MSAA _MSAA;
    public RenderTexture mainRT;

    public float scale = 1;

    private void Awake()
    {
        // Size is the screen divided by scale and rounded down: scale 2 on 1920x1080 gives
        // 960x540. The texture has a 24-bit depth buffer and uses _MSAA as its sample count.
        mainRT = RenderTexture.GetTemporary(Mathf.FloorToInt(Screen.width / scale), Mathf.FloorToInt(Screen.height / scale), 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default, (int)_MSAA);
    }

    // Use this for initialization
    void Start () {

    }

    public void SwicthAA(float _msaa)
    {
        // _msaa is a power-of-two exponent: 0 gives 1 sample and 2 gives 4.
        int _MSAANew = (int)Mathf.Pow(2, _msaa);
        QualitySettings.antiAliasing = _MSAANew;
        _MSAA = (MSAA)_MSAANew;
        // The old temporary texture is released before a new one is requested, so repeated
        // switches do not keep old textures.
        if (mainRT != null)
        {
            RenderTexture.ReleaseTemporary(mainRT);
        }
        mainRT = RenderTexture.GetTemporary(Mathf.FloorToInt(Screen.width / scale), Mathf.FloorToInt(Screen.height / scale), 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default, (int)_MSAA);
    }

    public void SwitchScale(float _scale)
    {
        scale = _scale;
        if (mainRT != null)
        {
            RenderTexture.ReleaseTemporary(mainRT);
        }
        mainRT = RenderTexture.GetTemporary(Mathf.FloorToInt(Screen.width / scale), Mathf.FloorToInt(Screen.height / scale), 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default, (int)_MSAA);
    }

    public void OrientationChanged()
    {
        if (mainRT != null)
        {
            RenderTexture.ReleaseTemporary(mainRT);
        }
        mainRT = RenderTexture.GetTemporary(Mathf.FloorToInt(Screen.width / scale), Mathf.FloorToInt(Screen.height / scale), 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default, (int)_MSAA);
    }

    void OnPreRender()
    {
        GetComponent<Camera>().targetTexture = mainRT;
    }

    void OnPostRender()
    {
        GetComponent<Camera>().targetTexture = null;
        
        if (GameState.postProcessOn)
        {
            // A null destination makes Blit write to the screen; with post-processing on, _mat
            // shades the copy.
            Graphics.Blit(mainRT, null as RenderTexture, _mat);
        }
        else
        {
            Graphics.Blit(mainRT, null as RenderTexture);
        }
    }

    void OnDestroy()
    {
        if (mainRT != null)
        {
            RenderTexture.ReleaseTemporary(mainRT);
        }
    }

}
