/*
 * One row on the input page. It shows the input's translated name and a chip for each key or
 * gamepad element bound in the page's mode, or the none object when there are no bindings. Select
 * opens the listener popup unless five bindings already exist. The page's selection group is
 * disabled until the popup's callback, and every row is refreshed on a change because a bind can
 * take a binding away from other rows. Update implements hold-to-clear for the selected row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWidgetInputPageItem : MonoBehaviour {

	public TextMeshProUGUI label;
	List<SettingsWidgetInputPageInputItem> items = new List<SettingsWidgetInputPageInputItem>();
	public SettingsWidgetInputPageInputItem template;
	public Image clearFill;
	SelectionItem selectionItem;
	public GameObject none;
	float clearTimer;
	bool requireRelease;
	InputAsset.Input input;
	SettingsWidgetInputPage page;
	public SettingsWidgetInputListenerPopup listenerPopup;

	void Awake() {
		selectionItem = GetComponent<SelectionItem>();
	}

	internal void Init(SettingsWidgetInputPage page, InputAsset.Input input) {
		this.input = input;
		this.page = page;
		label.text = GetText(input.type);
		SetupInputs();
	}

	public void SetupInputs() {
		// The template is shown only while it is being cloned, then hidden again.
		template.gameObject.SetActive(true);
		foreach (SettingsWidgetInputPageInputItem item in items) {
			Destroy(item.gameObject);
		}
		items.Clear();
		if (page.mode == InputAsset.Input.ConfigurationMode.Keyboard) {
			foreach (KeyCode code in input.config.keyCodes) {
				SettingsWidgetInputPageInputItem item = Instantiate(template);
				items.Add(item);
				item.transform.SetParent(template.transform.parent, false);
				item.Init(this, code);
			}
		} else {
			if (page.mode == InputAsset.Input.ConfigurationMode.Controller) {
				foreach (var element in input.config.controllerElements) {
					SettingsWidgetInputPageInputItem item = Instantiate(template);
					items.Add(item);
					item.transform.SetParent(template.transform.parent, false);
					item.Init(this, element);
				}
			}
		}
		none.SetActive(items.Count == 0);
		template.gameObject.SetActive(false);
		var rects = GetComponentsInChildren<RectTransform>();
		foreach (var rect in rects) {
			LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
		}
	}

	string GetText(InputAsset.Input.Type type) {
		return Translator.TranslateUI("input_" + type.ToString().ToLower());
	}

	void Update() {
		if (ModalPopup.activePopup == null) {
			if (selectionItem.selected) {
				if (InputManager.instance.inputs[InputAsset.Input.Type.Clear].isPressed) {
					// After a clear, holding Clear shows an empty bar and does nothing more until
					// the button is released.
					if (requireRelease) {
						clearFill.fillAmount = 0;
						return;
					} else {
						// Doubling the unscaled time fills the bar in half a second of holding
						// Clear.
						clearTimer += Time.unscaledDeltaTime * 2;
						if (clearTimer >= 1) {
							clearTimer = 1;
							requireRelease = true;
							transform.localScale = Vector2.zero;
							// Only clears the bindings for the page's current mode.
							input.Clear(page.mode);
							SetupInputs();
						}
						clearFill.fillAmount = clearTimer;
					}
					return;
				}
			}
		}

		// Reached when a popup is open, the row isn't selected, or Clear isn't held; the bar then
		// eases back toward empty.
		requireRelease = false;
		clearTimer = 0;
		clearFill.fillAmount = Mathf.Lerp(clearFill.fillAmount, 0, Time.unscaledDeltaTime * 20);
	}

	public void Select() {
		int numKeys = page.mode == InputAsset.Input.ConfigurationMode.Keyboard ? input.config.keyCodes.Count : input.config.controllerElements.Count;
		// A row holds at most five bindings for the current mode; at five the page shows a warning
		// instead of opening the popup.
		if (numKeys >= 5) {
			page.ShowMax();
			return;
		}
		page.selectionGroup.enabled = false;
		listenerPopup.Show(input, page.mode, (changed) => {
			page.selectionGroup.enabled = true;
			if (changed) {
				page.Refresh();
			}
		});
	}
}
