/*
 * A menu entry that shows a highlight while its SelectionGroup marks it selected and passes mouse
 * and keyboard input to the Button on the same object. Pointer enter and press ask the parent
 * group to select it, and Update keeps scale, highlight object, animator state and button
 * interactivity in step with the selected flag and the cursor.
 */
using FMODUnity;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectionItem : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerExitHandler
{
    public FmodSoundPlayer.ButtonSounds buttonSound = FmodSoundPlayer.ButtonSounds.Click;

    public GameObject selection;

    private bool _selected;
    public bool selected
    {
        get { return _selected; }
        set
        {
            // Unity's overloaded == reports a destroyed component as null, so a group still
            // listing a destroyed item does not touch its transform.
            if(this == null)
            {
                return;
            }

            if (value != _selected)
            {
                // Selecting pops the scale to 1.05 and deselecting dips it to 0.95; Update eases
                // it back to 1.
                if(value)
                {
                    transform.localScale = Vector2.one * 1.05f;
                }
                else
                {
                    transform.localScale = Vector2.one * 0.95f;
                }

                _selected = value;
            }

            if(selection != null)
            {
                selection.SetActive(value);
            }
        }
    }

    [NonSerialized]
    public Button button;
    [NonSerialized]
    public SelectionGroup selectionGroup;

    private bool hover;
    private bool prevCursorVisible;
    private bool killed;

    new public RectTransform rectTransform { get { return transform as RectTransform; } }

    public Animator selectionAnimator;

    private void PlayClickSound()
    {
        FmodSoundPlayer.Play(buttonSound);
    }

    void OnEnable()
    {
        transform.localScale = Vector2.one;
        prevCursorVisible = Cursor.visible;

        if (selectionAnimator == null)
        {
            selectionAnimator = selection.GetComponent<Animator>();
        }
    }

    void OnDisable()
    {

    }

    void OnTransformParentChanged()
    {
        selectionGroup = GetComponentInParent<SelectionGroup>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover selects only while the cursor is visible and the FullscreenManager countdown has
        // run out; hover is recorded either way so Update can select later.
        if(Cursor.visible && FullscreenManager.disableMouseOverCountDown <= 0)
        {
            selectionGroup.Select(this);
        }
        hover = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hover = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (Cursor.visible && FullscreenManager.disableMouseOverCountDown <= 0)
        {
            selectionGroup.Select(this);
        }
    }

    [NonSerialized]
    public float disabledTimer;

    // Update is called once per frame
    void Update()
    {
        transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one, Time.unscaledDeltaTime * 15);

        // Once a Transition shows, the item disables itself and its button, and killed stays set
        // so Click returns early from then on.
        if (Transition.instance.visible)
        {
            enabled = false;
            if (button != null)
            {
                button.interactable = false;
            }
            killed = true;
            return;
        }

        // When the cursor reappears while over this item, the item takes the selection back from
        // keyboard navigation.
        if (prevCursorVisible != Cursor.visible)
        {
            if (Cursor.visible)
            {
                if (hover)
                {
                    selectionGroup.Select(this);
                }
            }
            prevCursorVisible = Cursor.visible;
        }

        if (button != null)
        {
            // The button takes mouse clicks only while the cursor is visible; keyboard confirm
            // reaches it through Click instead.
            button.interactable = Cursor.visible;
        }

        selection.SetActive(selected);
        if(selected && selectionAnimator)
        {
            // A selected item plays "Over" when hovered or when the cursor is hidden, otherwise
            // "Out".
            selectionAnimator.Play(hover || !Cursor.visible ? "Over" : "Out");
        }

        if (disabledTimer > 0)
        {
            disabledTimer -= Time.unscaledDeltaTime;
        }
    }

    void Awake()
    {
        button = GetComponent<Button>();
        selectionGroup = GetComponentInParent<SelectionGroup>();
        if (button == null)
        {
            return;
        }
        // Only items with a Button get the click sound listener; Click on an item without one does
        // nothing.
        button.onClick.AddListener(PlayClickSound);
    }

    public void Click()
    {
        if (Transition.instance.visible)
        {
            return;
        }

        if (killed)
        {
            return;
        }
        if (disabledTimer > 0)
        {
            return;
        }
        if (button != null)
        {
            button.onClick.Invoke();
        }
    }
}
