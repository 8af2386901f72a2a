/*
 * Tells a tap from a drag: while the pointer is down, Update sums vertical pointer movement, and
 * PointerClick calls parentSlot.Play only if that sum stayed below 5.
 */
using Doozy.Engine.UI;
using UnityEngine;

public class PlayButton : MonoBehaviour
{
    public TrackSlotScript parentSlot;
    bool pointerDown;
    Vector2 dragStart;
    float dragAmount;

    private void Awake()
    {
        dragStart = Vector2.zero;
        dragAmount = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (pointerDown)
        {
            Vector2 newDragStart = Input.mousePosition/GameState.screenScale;

            // Movement is measured in mouse-position units divided by GameState.screenScale; steps
            // of 3 then 4 give 7, so the click does not play.
            dragAmount += Mathf.Abs((dragStart-newDragStart).y);
            dragStart = newDragStart;
        }
    }

    public void PointerDown()
    {
        pointerDown = true;
        dragAmount = 0;
        dragStart = Input.mousePosition/GameState.screenScale;
    }

    public void PointerClick()
    {
        if (pointerDown && dragAmount<5)
        {
            parentSlot.Play();
        }

        pointerDown = false;
        dragAmount = 0;
    }
}
