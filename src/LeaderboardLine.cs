using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LeaderboardLine : MonoBehaviour
{
    public TextMeshProUGUI positionText;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI shotsText;
    public TextMeshProUGUI timeText;

    public Image currentPlayerImage;

    public Image icon;
    public Sprite[] chestIcons;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetInfo(string _position, string _name, string _shots, string _time, bool _currentPlayer, int _reward)
    {
        positionText.text = _position;
        nameText.text = _name;
        shotsText.text = _shots;
        timeText.text = _time;
        currentPlayerImage.enabled = _currentPlayer;

        // A negative reward hides the icon; otherwise it must index chestIcons.
        if(_reward >= 0)
        {
            // The icon is enabled again, so a reused row hidden earlier shows it.
            icon.enabled = true;
            icon.sprite = chestIcons[_reward];
        }
        else
        {
            icon.enabled = false;
        } 
    }
}
