/*
 * A UI tile for one costume that only counts as a press when the pointer has barely moved.
 * PointerDown records where the pointer starts. Update then adds up the vertical movement, in
 * screen-scaled units, on every frame. PointerClick calls Pressed only when that total stays under
 * 1, so scrolling the list does not select a costume. SetUnlocked shows or hides the lock model,
 * and SetToken shows a coloured rarity label.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class CostumeButton : MonoBehaviour
{
	public costumeType costumeType;
	public string costumeName;
	public string costumeDescription;
	public GameObject tokenHolder;
	public TextMeshProUGUI tokenText;
	public Image tokenImage;
	public Color[ ] tokenColors;
	
	
	public bool unlocked= false;

	public bool facebook;
	public bool twitter;
	
	bool pointerDown= false;
	Vector2 dragStart;
	float dragAmount;
	
	// Use this for initialization
	void Awake( ) 
	{
		dragStart= Vector2.zero;
		dragAmount= 0;
	}
	
	// Update is called once per frame
	void Update( ) 
	{
		if(pointerDown==true){
			Vector2 pos= Input.mousePosition/GameState.screenScale;
			// Only vertical movement is added up, so a sideways slide does not cancel the press.
			dragAmount+= Mathf.Abs( ( dragStart - pos).y);
			dragStart= pos;
		}
	}
	
	public void Pressed( ) 
	{
		GameState.Instance.gameUI.UICostumes.GetComponent<UICostumes>().CostumePressed(this);
	}
	
	public void PointerDown( ) {
		pointerDown= true;
		dragAmount=0f;
		dragStart= Input.mousePosition/GameState.screenScale;
	}
	
	public void PointerClick( ) {
		if(pointerDown==true){
			// Example: if 0.6 units have built up since PointerDown, the press goes through. If
			// 1.2 units have built up, the press is dropped.
			if( dragAmount<1){
				Pressed();
			}
		}
		pointerDown= false;
		dragAmount=0f;
	}
	
	public GameObject lockModel;
	public void SetUnlocked(bool _unlocked){
		unlocked= _unlocked;
		lockModel.SetActive( !unlocked);
	}
	
	public void SetToken( int _type){
		// A negative _type hides the holder and leaves the label text as it was.
		tokenHolder.SetActive(_type>=0);
		if(_type>=0){
			tokenText.color= Color.white;
			// tokenColors is indexed by _type, so it needs at least _type+1 entries.
			tokenImage.color= tokenColors[_type];
		}
		if(_type<0){
			
		}else if(_type==0){
			tokenText.text="COMMON";
		}else if(_type==1){
			tokenText.text="RARE";
		}else if(_type==2){
			tokenText.text="EPIC";
		}
	}
	
}
