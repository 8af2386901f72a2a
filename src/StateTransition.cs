using UnityEngine;
using UnityEngine.UI;

public class StateTransition : MonoBehaviour
{
    public gameState selection;
    Button btn;

    // Start is called before the first frame update
    void Start()
    {
        // Requires a Button on the same GameObject; the listener captures selection when clicked,
        // so later changes apply.
        btn = gameObject.GetComponent<Button>();
        btn.onClick.AddListener(() => { GameState.Instance.gameUI.ChangeState(selection); });
    }
}
