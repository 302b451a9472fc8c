/*
 * Disables its GameObject on the countTo-th Update after each enable.
 */
using UnityEngine;

public class Flash : MonoBehaviour
{
	public int countTo = 3;

	private int counter;

	private void OnEnable()
	{
		counter = 0;
	}

	private void Update()
	{
		counter++;
		if (counter >= countTo)
		{
			base.gameObject.SetActive(false);
		}
	}
}
