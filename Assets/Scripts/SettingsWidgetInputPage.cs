/*
 * A page that lists the rebindable inputs for one device mode, keyboard or controller. OnEnable
 * snapshots every input with SetupPrevious, sets InputManager.usePreviousConfig, and clones one
 * row per input that fits this mode; inputs in Both mode or belonging to the other device get no
 * row. OnDisable destroys the rows and calls Init on every input. Back checks that each required
 * input has a binding before it saves every input, refreshes InputDisplay icons, clears
 * usePreviousConfig and returns to the Main page. Update handles Pause as Back and scrolls the
 * list to keep the selected row visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWidgetInputPage : SettingsWidgetPage {

	public InputAsset.Input.ConfigurationMode mode;
	public SettingsWidgetInputPageItem template;
	List<SettingsWidgetInputPageItem> items = new List<SettingsWidgetInputPageItem>();
	public SelectionGroup selectionGroup;
	float scroll;
	public RectTransform content;
	public RectTransform clearMessage;
	Transform container;
	int frameDelay;

	void OnEnable() {
		template.gameObject.SetActive(true);
		// Cached on the first enable, because the template is detached from this parent at the end
		// of OnEnable and can't supply it later.
		if (container == null) {
			container = template.transform.parent;
		}
		foreach (var keyvalue in InputManager.instance.inputs) {
			InputAsset.Input input = keyvalue.Value;
			// Called for every input, even those that get no row, before any filtering.
			input.SetupPrevious();
			if (input.mode == InputAsset.Input.ConfigurationMode.Both) {
				continue;
			}

			if (mode == InputAsset.Input.ConfigurationMode.Keyboard && input.mode == InputAsset.Input.ConfigurationMode.Controller) {
				continue;
			}
			if (mode == InputAsset.Input.ConfigurationMode.Controller && input.mode == InputAsset.Input.ConfigurationMode.Keyboard) {
				continue;
			}

			SettingsWidgetInputPageItem item = GetItem();
			item.transform.SetParent(container, false);
			item.Init(this, input);
			items.Add(item);
		}
		// Stays true until Back saves.
		InputManager.usePreviousConfig = true;

		template.gameObject.SetActive(false);
		template.transform.SetParent(null);
		selectionGroup.ReInit();
		selectionGroup.selectedIndex = 0;
		scroll = 0;
		LayoutRebuilder.ForceRebuildLayoutImmediate(clearMessage);
		// Rebuilds the clear hint's layout every frame for ten frames.
		StartCoroutine(CoLayout());
	}

	IEnumerator CoLayout() {
		var rects = clearMessage.GetComponentsInChildren<RectTransform>();
		// Ten passes, one per frame, each rebuilding every RectTransform under the hint.
		for (int i = 0; i < 10; i++) {
			foreach (var rect in rects) {
				LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
			}
			yield return null;
		}
	}

	void OnDisable() {
		foreach (SettingsWidgetInputPageItem item in items) {
			Destroy(item.gameObject);
		}
		items.Clear();
		foreach (var keyvalue in InputManager.instance.inputs) {
			InputAsset.Input input = keyvalue.Value;
			input.Init();
		}
	}

	public void Back() {
		foreach (var keyvalue in InputManager.instance.inputs) {
			InputAsset.Input input = keyvalue.Value;
			// The first required input without a binding for this page's mode stops Back. Nothing
			// is saved, the page stays open, and dismissing the alert makes the selection group
			// active again. Optional inputs may stay empty.
			if (mode == InputAsset.Input.ConfigurationMode.Keyboard && input.mode != InputAsset.Input.ConfigurationMode.Controller && input.config.keyCodes.Count == 0) {
				if (!input.optional) {
					ButtonModal.Alert(
						Translator.TranslateUI("oops", "Oops"),
						Translator.TranslateUI("assign_all_keys"),
						() => {
							selectionGroup.active = true;
						}
					);
					return;
				}
			} else {
				if (mode == InputAsset.Input.ConfigurationMode.Controller && input.mode != InputAsset.Input.ConfigurationMode.Keyboard && input.config.controllerElements.Count == 0) {
					if (!input.optional) {
						ButtonModal.Alert(
							Translator.TranslateUI("oops", "Oops"),
							Translator.TranslateUI("assign_all_buttons"),
							() => {
								selectionGroup.active = true;
							}
						);
						return;
					}
				}
			}
		}
		foreach (var keyvalue in InputManager.instance.inputs) {
			InputAsset.Input input = keyvalue.Value;
			input.Save();
		}
		foreach (InputDisplay display in InputDisplay.displays) {
			display.SetIcon();
		}
		InputManager.usePreviousConfig = false;
		settingsWidget.ShowPage("Main");
		FmodSoundPlayer.PlayBackSound();
	}
	SettingsWidgetInputPageItem GetItem() {
		return Instantiate(template);
	}

	/// <summary>
	/// While any popup is open, and for one frame after it closes, this page reads no input and
	/// does not scroll.
	/// </summary>
	void Update() {
		if (ModalPopup.activePopup != null) {
			frameDelay = 1;
			return;
		}

		if (frameDelay > 0) {
			frameDelay--;
			return;
		}

		if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame) {
			Back();
		}
		// The clear hint is hidden only while the last selection item is selected.
		clearMessage.gameObject.SetActive(selectionGroup.selectedIndex < selectionGroup.selectionItems.Count - 1);
		var item = selectionGroup.selectedItem;
		// The last two selection items never move the list. For other rows, scroll moves in steps
		// of 37 until the row's y plus scroll lies between -196 and -26. Example: a row at y -260
		// with scroll 0 gives -223 after one step and -186 after two, which stops at scroll 74.
		if (item != null && selectionGroup.selectedIndex != selectionGroup.selectionItems.Count - 1 && selectionGroup.selectedIndex != selectionGroup.selectionItems.Count - 2) {
			var pos = item.rectTransform.anchoredPosition.y + scroll;
			while (pos > -26) {
				scroll -= 37;
				pos = item.rectTransform.anchoredPosition.y + scroll;
			}
			while (pos < - 196) {
				scroll += 37;
				pos = item.rectTransform.anchoredPosition.y + scroll;
			}
		}

		// Limits scroll to 0–148, which is four steps of 37.
		scroll = Mathf.Clamp(scroll, 0, 37+37+37+37);
		content.anchoredPosition = new Vector2(content.anchoredPosition.x, scroll);
	}

	/// <summary>
	/// Warns about the five-binding limit that the row's Select checks; dismissing the alert makes
	/// the selection group active again.
	/// </summary>
	internal void ShowMax() {
		if (mode == InputAsset.Input.ConfigurationMode.Controller) {
			ButtonModal.Alert(
				Translator.TranslateUI("oops", "Oops"),
				Translator.TranslateUI("assign_up_to_5_buttons"),
				() => {
					selectionGroup.active = true;
				}
			);
		} else {
			ButtonModal.Alert(
				Translator.TranslateUI("oops", "Oops"),
				Translator.TranslateUI("assign_up_to_5_keys"),
				() => {
					selectionGroup.active = true;
				}
			);
		}
	}

	internal void Refresh() {
		foreach (var item in items) {
			item.SetupInputs();
		}
	}
	/// <summary>
	/// Keeps the selected index across ReInit, collapses the rows to zero scale, resets only this
	/// mode's bindings, rebuilds every row and scrolls back to the top.
	/// </summary>
	public void ResetToDefaults() {
		int index = selectionGroup.selectedIndex;
		selectionGroup.ReInit();
		selectionGroup.selectedIndex = index;
		foreach (var item in items) {
			item.transform.localScale = Vector2.zero;
		}
		InputManager.instance.ResetToDefaults(mode);
		Refresh();
		scroll = 0;
	}
}
