/*
 * Keeps one menu group at a time as the target of keyboard navigation and moves a highlighted
 * index over the SelectionItem children it collects. The static activeGroup setter is the one
 * switch point: it calls OnDeactivate on the old group and then OnActivate on the new one, and
 * these rewrite each item's selected flag. While active, Update reads InputManager each frame,
 * steps selectedIndex along the group's axis with key repeat, hands focus to linked groups, and
 * calls Click on the current item when confirm is pressed. SelectionItem calls Select back on
 * pointer events.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectionGroup : MonoBehaviour
{
    #region static access

    private static SelectionGroup _activeGroup;
    public static SelectionGroup activeGroup
    {
        get => _activeGroup;
        set
        {
            // Assigning the group that is already active does nothing, so OnActivate and its
            // optional reset do not run again.
            if (value != _activeGroup)
            {
                if (_activeGroup != null)
                {
                    _activeGroup.OnDeactivate();
                }

                _activeGroup = value;

                if (value != null)
                {
                    value.OnActivate();
                }
            }
        }
    }

    public bool activateOnEnable;
    public bool resetOnEnable;
    public bool resetOnActivate;

    /// <summary>
    /// With resetOnActivate the index returns to 0 first; then only the item at _selectedIndex is
    /// marked.
    /// </summary>
    public virtual void OnActivate()
    {
        if (resetOnActivate)
        {
            selectedIndex = 0;
        }

        for (int i = 0; i < selectionItems.Count; ++i)
        {
            selectionItems[i].selected = i == _selectedIndex;
        }
    }

    /// <summary>
    /// _selectedIndex is kept, so reactivating without resetOnActivate shows the same item again.
    /// </summary>
    public virtual void OnDeactivate()
    {
        for (int i = 0; i < selectionItems.Count; ++i)
        {
            selectionItems[i].selected = false;
        }
    }

    public bool active
    {
        get
        {
            return _activeGroup == this;
        }

        // Setting false clears the shared group only when this group holds it, so it cannot
        // deactivate another group.
        set
        {
            if (value)
            {
                activeGroup = this;
            }
            else
            {
                if (activeGroup == this)
                {
                    activeGroup = null;
                }
            }
        }
    }

    /// <summary>
    /// Activating first lets OnActivate reset and re-mark items before the chosen one is marked.
    /// Writing _selectedIndex directly skips the wrapping and skipping of the selectedIndex setter;
    /// an item not in the list leaves the index unchanged and deselects everything.
    /// </summary>
    public void Select(SelectionItem selectionItem)
    {
        active = true;
        for (int i = 0; i < selectionItems.Count; ++i)
        {
            if (selectionItems[i] == selectionItem)
            {
                selectionItems[i].selected = true;
                _selectedIndex = i;
            }
            else
            {
                selectionItems[i].selected = false;
            }
        }
    }

    /// <summary>
    /// The explicit loop is needed because the selectedIndex setter only updates flags when the
    /// index changes, so an index already at 0 would leave the new items unmarked.
    /// </summary>
    public void ReInit()
    {
        selectionItems = new List<SelectionItem>(GetComponentsInChildren<SelectionItem>(true));
        selectedIndex = 0;
        for (int i = 0; i < selectionItems.Count; ++i)
        {
            selectionItems[i].selected = i == 0;
        }
    }

    #endregion

    /// <summary>
    /// Wraps values into range: with 4 items, -1 % 4 is -1 in C#, plus 4 gives 3, and 5 becomes 1.
    /// Before Awake fills selectionItems the assignment is ignored.
    /// </summary>
    public int selectedIndex
    {
        get => _selectedIndex;
        set
        {
            if(selectionItems == null)
            {
                return;
            }

            if(selectionItems.Count == 0)
            {
                value = 0;
            }
            else
            {
                value %= selectionItems.Count;
                while(value < 0)
                {
                    value += selectionItems.Count;
                }
            }

            if (_selectedIndex != value)
            {
                _selectedIndex = value;
                // While the group is live it steps by dir, the last direction from CheckKey, past
                // items that are inactive or disabled, wrapping around. If it comes back to the
                // requested index it stops there; with dir 0 the first step lands on it at once.
                if (isActiveAndEnabled)
                {
                    while (!selectedItem.isActiveAndEnabled)
                    {
                        _selectedIndex += dir;
                        _selectedIndex %= selectionItems.Count;
                        if (_selectedIndex < 0)
                        {
                            _selectedIndex += selectionItems.Count;
                        }
                        if (_selectedIndex == value)
                        {
                            break;
                        }
                    }
                    value = _selectedIndex;
                }
                for (int i = 0; i < selectionItems.Count; ++i)
                {
                    selectionItems[i].selected = i == value;
                }
            }
        }
    }

    public enum Axes
    {
        Horizontal,
        Vertical,
    }

    [NonSerialized]

    public List<SelectionItem> selectionItems;
    public SelectionItem selectedItem
    {
        get => selectionItems[selectedIndex];
    }

    private int _selectedIndex;
    private float delay;
    /// <summary>
    /// Repeat interval for a held key; CheckKey sets it to 0.25 on each fresh press, so this
    /// initial value is replaced on first use.
    /// </summary>
    private float delayMax = 0.2f;
    public Axes direction;
    public SelectionGroup nextGroup;
    public SelectionGroup prevGroup;
    /// <summary>
    /// Last step direction, +1 or -1, which the selectedIndex setter reuses to choose which way to
    /// skip unavailable items.
    /// </summary>
    private int dir;

    void Awake()
    {
        
        selectionItems = new List<SelectionItem>(GetComponentsInChildren<SelectionItem>(true));
    }

    void OnEnable()
    {
        if (activateOnEnable)
        {
            active = true;
        }
        else
        {
            if(!active)
            {
                OnDeactivate();
            }
        }

        if(resetOnEnable)
        {
            selectedIndex = 0;
        }

        if(selectionItems != null)
        {
            foreach(var item in selectionItems)
            {
                // For 0.3 seconds after the group is enabled, SelectionItem.Click returns without
                // invoking its button.
                item.disabledTimer = 0.3f;
            }
        }
    }

    void OnDisable()
    {
        // The expression is always false, so this releases the shared group if this group holds it
        // and otherwise changes nothing.
        active = !active && active;
    }

    /// <summary>
    /// A wrapped index is never -1, so the setter always sees a change and rewrites every item's
    /// flag.
    /// </summary>
    internal void ForceSetSelectedIndex(int index)
    {
        _selectedIndex = -1;
        selectedIndex = index;
    }

    // Update is called once per frame
    void Update()
    {
        // if this is the active group, check keyboard
        if (active)
        {
            // up/down
            if (direction == Axes.Vertical)
            {
                // The group's own axis moves the selection; the crossing axis and Tab move focus
                // to nextGroup or prevGroup.
                CheckKey(InputAsset.Input.Type.MenuUp, -1);
                CheckKey(InputAsset.Input.Type.MenuDown, 1);
                if (InputManager.instance.inputs[InputAsset.Input.Type.MenuRight].pressedThisFrame)
                {
                    SelectNextGroup();
                }
                else if (InputManager.instance.inputs[InputAsset.Input.Type.MenuLeft].pressedThisFrame)
                {
                    SelectPrevGroup();
                }
                else if (Input.GetKeyDown(KeyCode.Tab))
                {
                    SelectNextGroup();
                }
            }
            // left/right
            else
            {
                CheckKey(InputAsset.Input.Type.MenuLeft, -1);
                CheckKey(InputAsset.Input.Type.MenuRight, 1);
                if (InputManager.instance.inputs[InputAsset.Input.Type.MenuDown].pressedThisFrame)
                {
                    SelectNextGroup();
                }
                else if (InputManager.instance.inputs[InputAsset.Input.Type.MenuUp].pressedThisFrame)
                {
                    SelectPrevGroup();
                }
                else if (Input.GetKeyDown(KeyCode.Tab))
                {
                    SelectNextGroup();
                }
            }

            // select
            if (InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].pressedThisFrame)
            {
                selectionItems[selectedIndex].Click();
            }

            // delay
            if(delay > 0)
            {
                delay -= Time.unscaledDeltaTime;
            }
        }
        else
        {
            // Zeroed while inactive, so a key still held when the group regains focus steps on its
            // first active frame.
            delay = 0;
        }
    }

    /// <summary>
    /// The switch runs inside a callback passed to DelayManager.Delay rather than at once. It walks
    /// the nextGroup chain past inactive or disabled groups and gives up at a null link or on
    /// reaching this group. With no nextGroup it falls back to prevGroup; the two methods call each
    /// other only when the first link is null, so they do not bounce.
    /// </summary>
    void SelectNextGroup()
    {
        if (nextGroup != null)
        {
            DelayManager.Delay(1, () =>
            {
                var group = nextGroup;

                while (!group.isActiveAndEnabled)
                {
                    group = group.nextGroup;
                    if (group == null || group == this)
                    {
                        return;
                    }
                }
                group.active = true;
            });
        }
        else if (prevGroup != null)
        {
            SelectPrevGroup();
        }
    }

    void SelectPrevGroup()
    {
        if (prevGroup != null)
        {
            DelayManager.Delay(1, () =>
            {
                var group = prevGroup;

                while (!group.isActiveAndEnabled)
                {
                    group = group.prevGroup;
                    if (group == null || group == this)
                    {
                        return;
                    }
                }
                group.active = true;
            });
        }
        else if (nextGroup != null)
        {
            SelectNextGroup();
        }
    }

    /// <summary>
    /// A fresh press steps once and sets delay and interval to 0.25 s; each held repeat cuts the
    /// interval by 0.05 down to 0.1, so steps come after 0.25, 0.2, 0.15, then every 0.1 s. Ignored
    /// while a Transition is showing.
    /// </summary>
    void CheckKey(InputAsset.Input.Type inputType, int dir)
    {
        if (Transition.instance.visible)
        {
            return;
        }

        if(InputManager.instance.inputs[inputType].pressedThisFrame)
        {
            this.dir = dir;
            int prevIndex = selectedIndex;
            selectedIndex += dir;
            if(selectedIndex != prevIndex)
            {
                FmodSoundPlayer.selection.start();
            }
            delay = delayMax = 0.25f;
        }
        else if(InputManager.instance.inputs[inputType].isPressed && delay <= 0)
        {
            this.dir = dir;
            int prevIndex = selectedIndex;
            selectedIndex += dir;
            if (selectedIndex != prevIndex)
            {
                FmodSoundPlayer.selection.start();
            }
            delayMax -= 0.05f;
            delayMax = Mathf.Max(delayMax, 0.1f);
            delay = delayMax;
        }
    }
}
