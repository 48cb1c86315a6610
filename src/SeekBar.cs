/*
 * Turns left-mouse input on a UI bar into percentages from 0 to 100. A press inside the bar's
 * screen rect, widened vertically, starts tracking. While the button is held, OnDragged gets the
 * pointer's horizontal position each frame, and on release OnSeeked gets the final one. Nothing
 * happens while Seekable is false.
 */
using UnityEngine;

public class SeekBar : MonoBehaviour {

    public delegate void SeekAction(float percent);
    public event SeekAction OnSeeked;

    public delegate void DragAction(float percent);
    public event DragAction OnDragged;

    public bool Seekable = true;

    private bool mouseDown = false;
    public bool BeingSeeked
    {
        get
        {
            return mouseDown;
        }
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Seekable)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Rect pos = ScreenUtils.RectTransformToScreenSpace(GetComponent<RectTransform>());
                // Hack: Clicking on the bounding rect will also trigger the seeking.
                pos.yMin -= pos.height / 2;
                // The hit area grows by half the height above and below, so a bar 20 pixels tall
                // accepts presses across 40 pixels. The width is unchanged.
                pos.yMax += pos.height / 2;
                // Unity measures mouse y from the bottom, so it is flipped to Screen.height minus
                // y before the rect test.
                if (pos.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                {
                    mouseDown = true;
                }
            }

            // Handle dragging
            if (mouseDown && Input.GetMouseButton(0))
            {
                Rect pos = ScreenUtils.RectTransformToScreenSpace(GetComponent<RectTransform>());
                
                if (OnDragged != null)
                {
                    // Note: Min=0, Max=100
                    float percent = (Input.mousePosition.x - pos.xMin) * 100 / (pos.xMax - pos.xMin);
                    // For a bar spanning x=100 to 300, a mouse at 150 gives 25, and a mouse at 350
                    // gives 125, clamped to 100.
                    OnDragged(Mathf.Clamp(percent, 0, 100));
                }
            }

            // Handle seek
            if (Input.GetMouseButtonUp(0))
            {
                if (BeingSeeked)
                {
                    Rect pos = ScreenUtils.RectTransformToScreenSpace(GetComponent<RectTransform>());

                    if (OnSeeked != null)
                    {
                        // Note: Min=0, Max=100
                        float percent = (Input.mousePosition.x - pos.xMin) * 100 / (pos.xMax - pos.xMin);
                        OnSeeked(Mathf.Clamp(percent, 0, 100));
                    }
                }

                // Cleared on every release, so each seek needs a new press inside the bar.
                mouseDown = false;
            }
        }
    }
}
