/*
 * Base for pause menu pages: it exposes the page's transform as a RectTransform, which is null if
 * the transform is not one, and holds the page's SelectionGroup.
 */
using UnityEngine;

public class PauseMenuPage : MonoBehaviour
{
	public RectTransform rectTransform
	{
		get
		{
			return base.transform as RectTransform;
		}
	}

	public SelectionGroup selectionGroup;
}
