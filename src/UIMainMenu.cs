/*
 * Runs the main menu: it shows a 3D menu scene with the player's ball on display, turns mouse
 * clicks on 3D cube buttons into UI state changes, and can animate the outfits label away. Awake
 * keeps only the pose of a scene camera and then destroys that object. Clicks are raycast through
 * the shared main camera from GameState. A press plays one button sound, and a release over a cube
 * button plays the other sound and switches to that button's target state.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class UIMainMenu : MonoBehaviour
{
    public LayerMask buttonsLayerMask;
    public GameObject camera;
    public Vector3 cameraPos;
    public Quaternion cameraRot;
    
    private GameObject character;
    public Button careerButton;
    public TextMeshPro outfitsText;
    public TextMeshPro editorText;
 
    private void Awake()
    {
        // The pose is copied first because DestroyImmediate removes the camera object at once.
        cameraRot = camera.transform.rotation;
        cameraPos = camera.transform.position;        
        DestroyImmediate(camera);    
    }

    void Update()
    {
        float timer = 0f;

        if (Input.GetMouseButtonDown(0) && !GameState.Instance.IsPointerOverUIObject())
        {
            Ray ray = GameState.Instance.mainCamera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
            // Only colliders on buttonsLayerMask within 100 units count, and hits without a
            // CubeButton are ignored.
            if (Physics.Raycast(ray, out var hit, 100, buttonsLayerMask) && hit.transform.gameObject.GetComponent<CubeButton>() != null)
            {
                GameState.Instance.gameUI.PlayButtonSfx(false);
            }
        }
        
        if (Input.GetMouseButtonUp(0) && timer <= 0.03f && !GameState.Instance.IsPointerOverUIObject())
        {
            Ray ray = GameState.Instance.mainCamera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out var hit, 100, buttonsLayerMask) && hit.transform.gameObject.GetComponent<CubeButton>() != null)
            {
                GameState.Instance.gameUI.PlayButtonSfx(true);
                GameState.Instance.gameUI.ChangeState(hit.transform.gameObject.GetComponent<CubeButton>().targetState);
            }
        }

    }

    void OnEnable()
    {
        GameState.Instance.mainMenuScene.SetActive(true);
        GameState.Instance.ResetCharacter(true);
        
        character = GameState.Instance.ball;
        // Passing false keeps the ball's local values relative to the menu scene, and the next
        // lines set its exact local position.
        character.transform.SetParent(GameState.Instance.mainMenuScene.transform, false);
        character.SetActive(true);
        character.GetComponent<Ball>().EquipCurrentCostume();
        // FreezeAll stops physics from moving the ball while it is displayed in the menu.
        character.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        character.transform.localPosition = new Vector3(0.32f, 0.15f, -1.4f);
    }

    private void OnDisable()
    {
        // Checks for a null GameState.Instance before touching the menu scene.
        if (GameState.Instance != null)
        {
            GameState.Instance.mainMenuScene.SetActive(false);
        }
    }
    
    public IEnumerator Hide()
    {
        float duration = 0.2f;
        outfitsText.material.DOColor(new Color(1f, 1f, 1f,0f), duration);
        Tween moveTween =  outfitsText.transform.DOLocalMoveY(outfitsText.transform.localPosition.y + 0.5f, duration);
        // Waits only for the move tween. The fade uses the same 0.2 second duration, so both end
        // together.
        yield return moveTween.WaitForCompletion();
    }
}
