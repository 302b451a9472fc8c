/*
 * Shows short animated messages one at a time. ShowInternal displays a message at once when idle,
 * and otherwise starts a coroutine that waits until Hide clears visible. Hide keeps the object
 * active while messages are queued, so waiting coroutines keep running.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System;

public class Toast : MonoBehaviour, ISerializationCallbackReceiver
{
	public static Toast instance;
	public TextMeshProUGUI label;
	
	bool visible;
	Animator animator;

	int queued;

	private void Start()
	{
		// Starts hidden unless ShowInternal ran before Start.
		gameObject.SetActive(visible);
	}

	public static void Show(string message)
	{
		instance.ShowInternal(message);
	}

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	void ShowInternal(String message)
	{
		gameObject.SetActive(true);
		if (visible)
		{
			StartCoroutine(Queue(message));
		}
		else
		{
			visible = true;
			label.text = message;
			animator.Play("Toast", -1, 0f);
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
		}
	}

	IEnumerator Queue(string message)
	{
		queued++;
		while (visible)
		{
			yield return null;
		}
		// Claims visibility at once so other queued messages keep waiting, then leaves a 0.1 s
		// gap.
		visible = true;
		queued--;
		yield return new WaitForSeconds(0.1f);
		visible = true;
		label.text = message;
		animator.Play("Toast", -1, 0f);
		LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
	}

	public void Hide()
	{
		visible = false;
		Debug.Log("Hide");
		// Deactivating would stop the queued coroutines, so it happens only when none wait.
		if (queued == 0)
		{
			gameObject.SetActive(false);
		}
	}

	void OnDisable()
	{
		visible = false;
	}

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}
}
