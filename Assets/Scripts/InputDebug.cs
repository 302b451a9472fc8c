/*
 * Shows two arrow images at full opacity while the matching keyboard arrow key is held, and at
 * half opacity otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

// Note: This just displays keyboard input currently.

public class InputDebug : MonoBehaviour
{
    public Image left, right;

    void Start() {
        // Sets the correct colors before the first frame.
        Update();
    }
    
	void Update()
    {
        left.color = Input.GetKey(KeyCode.LeftArrow) ? Color.white : new Color(1f, 1f, 1f, 0.5f);
        right.color = Input.GetKey(KeyCode.RightArrow) ? Color.white : new Color(1f, 1f, 1f, 0.5f);
	}
}
