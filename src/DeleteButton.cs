/*
 * Turns a tap on a track slot's delete control into parentSlot.Delete. Update adds up vertical
 * pointer movement between PointerDown and PointerClick. A total of 5 or more screen-scaled units
 * is treated as scrolling, and nothing is deleted.
 */
using UnityEngine;

public class DeleteButton : MonoBehaviour 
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
				parentSlot.Delete();
			}
		}
		pointerDown= false;
		dragAmount=0f;
	}

}
