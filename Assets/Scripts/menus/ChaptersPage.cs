/*
 * Chapter select page that clones a template item once per chapter, then refreshes on every Show.
 * The refresh covers the items, the selected chapter, the death count and total play time. An
 * unlock-all control appears only in debug mode while some chapter is still locked.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChaptersPage : MenuPage
{
    public ChaptersPageItem template;
    private bool initialized = false;
    
    private List<ChaptersPageItem> items = new List<ChaptersPageItem>();
    public TextMeshProUGUI lblDeaths;
    public TextMeshProUGUI lblTime;
    public VerticalLayoutGroup layoutGroup;
    public Transform unlockAll;

    public void Awake()
    {
        Init();
    }

    private void Init ()
    {
        // The guard lets both Awake and Show call Init, so clones are made once.
        if (initialized)
            return;
        initialized = true;
        
        for (int i = 0; i < LevelData.chapters.Count; i++) {
            var item = Instantiate(template);
            // Passing false keeps the clone's local layout values under the template's parent.
            item.transform.SetParent(template.transform.parent, false);
            items.Add(item);
        }
        // Keeps the unlock-all control below every cloned item.
        unlockAll.SetAsLastSibling ();
        template.gameObject.SetActive(false);
        // The template is hidden and detached before ReInit, so only the clones remain among the
        // siblings.
        template.transform.SetParent(null);
        selectionGroup.ReInit();
    }

    public override void Show ()
    {
        base.Show ();
        Init();
        for (int i = 0; i < items.Count; i++)
        {
            // Item i is bound to chapter index i.
            items[i].Init(i);
        }
        selectionGroup.ReInit();
        // The selection starts on the player's current chapter.
        selectionGroup.selectedIndex = State.Current.ChapterIndex;
        
        lblDeaths.text = State.Current.deaths.ToString();
        lblTime.SetText(Utilities.FormatTicks(State.Current.totalTime, false, "<size=-5><color=#aaaaaa>", "</color></size>", "<size=-3><color=#aaaaaa>:</color></size>"));

        // Hidden by default; the loop reveals it in debug mode at the first locked chapter found.
        unlockAll.gameObject.SetActive(false);
        for (int i = 0; i < State.Current.chapters.Count; i++) {
            if (!State.Current.chapters[i].unlocked) {
                unlockAll.gameObject.SetActive(UserSettings.debugMode);
                break;
            }
        }
    }

    public override void Update ()
    {
        base.Update ();

        // To properly display the selector in all locations.
        layoutGroup.enabled = false;
        // Disabling and re-enabling the layout group every frame makes it lay out its children
        // again.
        layoutGroup.enabled = true;
    }

    public void UnlockAll() {
        for (int i = 0; i < State.Current.chapters.Count; i++) {
            var chapter = State.Current.chapters[i];
            if (!chapter.unlocked)
                chapter.unlocked = true;
        }
        // Show refreshes the items and hides the unlock-all control now that no chapter is locked.
        Show();
    }
}
