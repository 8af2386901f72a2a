/*
 * Turns a tap on a track slot's edit control into parentSlot.Edit. Update adds up vertical pointer
 * movement after PointerDown. PointerClick ignores the tap once 5 or more screen-scaled units have
 * built up, so scrolling does not open the editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EditButton : MonoBehaviour 
{

	public TrackSlotScript parentSlot;
	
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
			dragAmount+= Mathf.Abs( ( dragStart - pos).y);
			dragStart= pos;
		}
	}
	
	
	public void PointerDown( ) {
		pointerDown= true;
		dragAmount=0f;
		dragStart= Input.mousePosition/GameState.screenScale;
	}

	public void PointerClick( ) {
		if(pointerDown==true){
			if( dragAmount<5){
				parentSlot.Edit();
			}
		}
		pointerDown= false;
		dragAmount=0f;
	}
	
}
