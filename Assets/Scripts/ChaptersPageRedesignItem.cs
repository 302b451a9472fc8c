/*
 * Runs a set of menu pages and the chapter cards on the chapter-select page. MenuManager gathers
 * every MenuPage under it, including inactive ones, and shows one page by GameObject name while
 * hiding the rest. A short delay after each switch blocks further switches and Back presses. Each
 * chapter card is set up once by Init, then the page calls DoUpdate on it every frame. DoUpdate
 * eases the card's scale, fades, buttons and progress toward targets that depend on whether the
 * card's index equals page.selected. Pages share state through static singletons such as
 * State.Current, MenuManager.instance and InstructionWidget.instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ChaptersPageRedesignItem : MonoBehaviour
{
    /// <summary>
    /// Last progress value written to the label. Starting at -1 makes the first SetProgress call
    /// write the text, unless the computed progress is exactly -1.
    /// </summary>
    float prevProgress = -1;

    private ChaptersPageRedesign page;

    /// <summary>
    /// Position of this card on its page, compared against page.selected for scaling, fading and
    /// button visibility.
    /// </summary>
    int index;

    internal int globalIndex;

    internal RectTransform rectTransform
    {
        get
        {
            return (this.transform as RectTransform);
        }
    }

    /// <summary>
    /// Gives the hard chapter only while this card is selected, its selection group is enabled and
    /// an option other than 0 is picked. Otherwise it gives the base chapter, so progress and Start
    /// act on whichever difficulty is highlighted.
    /// </summary>
    public LevelData.Chapter chapter
    {
        get
        {
            if (selectionGroup.selectedIndex != 0 && index == page.selected && selectionGroup.enabled)
            {
                return chapterData.hardChapter;
            }
            else
            {
                return chapterData;
            }
        }
    }

    /// <summary>
    /// Reused by GetProgresText, which returns this same builder, so its text must be consumed
    /// before the next call.
    /// </summary>
    StringBuilder sb = new StringBuilder();

    public CanvasGroup buttonGroup;
    public SelectionGroup selectionGroup;
    public GameObject extraHard;
    /// <summary>
    /// Seconds the card must stay selected before its buttons fade in. Reset to 0.3 whenever the
    /// card is not selected.
    /// </summary>
    float delay;

    public TextMeshProUGUI lblTitle;

    public TextMeshProUGUI lblProgress;
    public Image progressFill;

    public GameObject labelContinue;
    public GameObject labelStart;
    public GameObject labelContinueHard;
    public GameObject labelStartHard;

    public GameObject thumbnailContainer;

    public Image lockSprite;

    public GameObject buttonContainer;

    public TextMeshProUGUI completedBadge;

    public CanvasGroup completedGroup;

    LevelData.Chapter chapterData;

    /// <summary>
    /// Sets up the card from level data and save state. It starts hidden and shrunk so that
    /// DoUpdate animates it in.
    /// </summary>
    internal void Init(ChaptersPageRedesign chaptersPageRedesign, LevelData.Chapter chapterData, State.Chapter chapterState, int id, int globalID)
    {
        this.lblTitle.text = chapterData.niceName;

        this.page = chaptersPageRedesign;
        this.index = id;
        this.globalIndex = globalID;
        // Zero scale lets the Lerp in DoUpdate grow the card toward its target size.
        this.transform.localScale = Vector2.zero;
        this.selectionGroup.enabled = false;
        buttonGroup.alpha = 0;

        this.chapterData = chapterData;



        // The extra-hard marker appears only when a hard chapter exists and that chapter's own
        // save state is unlocked.
        extraHard.SetActive(chapterData.hardChapter != null && State.Current.chapters[chapterData.hardChapter.index].unlocked);

        delay = 0.3f;

        // Covers are indexed by chapter index. An index out of range or a null entry leaves the
        // prefab's sprite in place.
        if (chapterData.index < chaptersPageRedesign.covers.Count && chaptersPageRedesign.covers[chapterData.index] != null)
        {
            cover.sprite = chaptersPageRedesign.covers[chapterData.index];
        }

        // A chapter marked in progress with HighestLevel 0 is cleared, so the Start label shows
        // instead of Continue.
        if (chapterState.inProgress && chapterState.HighestLevel == 0)
        {
            chapterState.Clear(State.Current);
        }

        if (chapterData.hardChapter != null)
        {
            State.Chapter state = State.Current.chapters[chapterData.hardChapter.index];

            if (state.inProgress && state.HighestLevel == 0)
            {
                state.Clear(State.Current);
            }
            // The hard labels reflect the hard chapter's state after that same clearing rule.
            labelContinueHard.SetActive(state.inProgress);
            labelStartHard.SetActive(!state.inProgress);
        }

        // With a 1/60 s frame the lerp factor is about 0.17, so the fill moves a sixth of the way
        // toward its target instead of jumping.
        SetProgress(Time.deltaTime * 10);

        labelContinue.SetActive(chapterState.inProgress);
        labelStart.SetActive(!chapterState.inProgress);

        if (chapterState.unlocked)
        {
            this.lockSprite.gameObject.SetActive(false);
            buttonContainer.SetActive(true);
            lblProgress.gameObject.SetActive(true);

            cover.material = coverMaterial;

            lockOverlay.SetActive(false);
        }
        else
        {
            this.lockSprite.gameObject.SetActive(true);
            // The lock starts fully transparent; DoUpdate fades it up to lockColor once the card
            // has been selected for the delay.
            lockSprite.color = new Color(lockColor.r, lockColor.g, lockColor.b, 0);
            buttonContainer.SetActive(false);
            lblProgress.gameObject.SetActive(false);

            cover.material = lockedMaterial;

            lockOverlay.SetActive(true);
        }

        // Rebuilds the completed-badge layout at once so its size is correct on the first shown
        // frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.completedRectTransform);
    }

    public Image cover;

    public Material lockedMaterial;

    public Material coverMaterial;

    public Color lockColor;

    public GameObject lockOverlay;

    public RectTransform completedRectTransform;

    /// <summary>
    /// Called every frame by the page. Inactive cards are skipped entirely, leaving their scale and
    /// fades frozen.
    /// </summary>
    internal void DoUpdate()
    {
        float targetSize = 1;

        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }
        if (index != page.selected)
        {
            // Neighbours shrink to 0.75 and others to 0.65. For example, with selected 3, card 4
            // targets 0.75 and card 6 targets 0.65.
            targetSize = Mathf.Abs(page.selected - index) == 1 ? 0.75f : 0.65f;
        }

        // Moves a fraction deltaTime*5 of the remaining distance each frame. At 1/60 s that is one
        // twelfth.
        transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one * targetSize, Time.deltaTime * 5);


        // Save state is looked up by this card's index, not by chapterData.index.
        State.Chapter chapterState = State.Current.chapters[index];
        lblTitle.color = Color.Lerp(lblTitle.color, new Color(1, 1, 1, index == page.selected ? 0.88f : 0), Time.deltaTime * 10);

        if (index == page.selected)
        {
            // The confirm prompt is disabled while the selected chapter is locked.
            InstructionWidget.instance.confirmDisabled = !chapterState.unlocked;
            if (delay <= 0)
            {
                lockSprite.color = Color.Lerp(lockSprite.color, lockColor, Time.deltaTime * 15);
                buttonGroup.alpha = Mathf.Lerp(buttonGroup.alpha, 1, Time.deltaTime * 15);

                this.selectionGroup.enabled = true;

                this.buttonContainer.SetActive(chapterState.unlocked);

                // Activates the selection group once per selection, and only when no modal popup
                // is open. It then picks the default difficulty.
                if (this.selectionGroup.active == false && ModalPopup.activePopup == null)
                {
                    this.selectionGroup.active = true;

                    LevelData.Chapter selectedChapter = LevelData.chapters[State.Current.ChapterIndex];

                    // If the save's current chapter is the in-progress hard mode of this card, the
                    // hard option is preselected.
                    if (selectedChapter.hardModeFor != null && selectedChapter.hardModeFor.index == index && State.Current.chapters[selectedChapter.index].inProgress)
                    {
                        selectionGroup.selectedIndex = 1;
                    }
                    else if (chapterData.hardChapter != null)
                    {
                        if (State.Current.chapters[chapterData.hardChapter.index].inProgress)
                        {
                            // Both difficulties compare their lastSelected ticks, written by
                            // StartGame. The newer one wins, and equal ticks choose normal (0).
                            long last0 = State.Current.chapters[chapterData.index].lastSelected;
                            long last1 = State.Current.chapters[chapterData.hardChapter.index].lastSelected;

                            selectionGroup.selectedIndex = last1 > last0 ? 1 : 0;
                        }
                        else
                        {
                            selectionGroup.selectedIndex = 0;
                        }
                    }
                    else
                    {
                        selectionGroup.selectedIndex = 0;
                    }
                }
            }
            else
            {
                delay -= Time.deltaTime;
            }
        }
        else
        {
            // Deselecting restarts the delay and hides the buttons at once, while the lock fades
            // out gradually.
            delay = 0.3f;
            this.selectionGroup.enabled = false;
            buttonContainer.SetActive(false);
            this.buttonGroup.alpha = 0;
            this.lockSprite.color = Color.Lerp(lockSprite.color, new Color(lockColor.r, lockColor.g, lockColor.b, 0), Time.deltaTime * 15);
        }

        SetProgress(Time.deltaTime * 10);
    }

    /// <summary>
    /// Sets the fill and percentage label for the chapter property's difficulty. A chapter
    /// completed and not in progress counts as 1. Otherwise progress is HighestLevel over the level
    /// count; for example, 3 of 12 gives 0.25.
    /// </summary>
    void SetProgress(float lerper)
    {
        State.Chapter chapterState = State.Current.chapters[this.chapter.index];
        float progress;

        if (!chapterState.inProgress && chapterState.timesCompleted > 0)
        {
            progress = 1;
        }
        else
        {
            progress = (float)chapterState.HighestLevel / this.chapter.mode.levels.Count;
        }


        progressFill.fillAmount = Mathf.Lerp(progressFill.fillAmount, progress, lerper);
        // The label text is rebuilt only when progress changes. Its alpha drops to 0 so the new
        // text fades back in.
        if (progress != prevProgress)
        {
            lblProgress.SetText(GetProgresText(progress));
            lblProgress.color = new Color(1, 1, 1, 0);

            prevProgress = progress;
        }
        // Only the selected card's label fades up to 0.78125 alpha; the others fade to 0.
        lblProgress.color = Color.Lerp(lblProgress.color, new Color(1, 1, 1, index == page.selected ? 0.78125f : 0), Utilities.deltaTime * 10);

        completedBadge.enabled = chapterState.timesCompleted > 0;

        // Without a completion, the badge group is hidden at once instead of fading.
        if (!completedBadge.enabled)
        {
            completedGroup.alpha = 0;
        }
        else
        {
            completedGroup.alpha = Mathf.Lerp(completedGroup.alpha, index == page.selected ? 1 : 0, Utilities.deltaTime * 10);
        }
    }
    /// <summary>
    /// Truncates to two decimals through the shared builder. For example, 1/3 gives 0.3333 × 10000
    /// = 3333.33, floored to 3333, divided by 100 is 33.33, so the label reads "33.33%".
    /// </summary>
    StringBuilder GetProgresText(float progress)
    {
        sb.Clear();
        float floored = Mathf.Floor(progress * 100 * 100) / 100;

        sb.Append(floored);
        sb.Append('%');
        return sb;
    }

    /// <summary>
    /// Starts the highlighted difficulty, and ignores the click while that chapter is locked.
    /// </summary>
    public void ClickedStart()
    {
        if (!State.Current.chapters[this.chapter.index].unlocked)
        {
            return;
        }
        StartGame(this.chapter.index);
    }
    /// <summary>
    /// Clicking an unselected card only selects it, and does not start it.
    /// </summary>
    public void ClickedSelect()
    {
        if (this.index != page.selected)
        {
            page.selected = this.index;
        }
    }
    /// <summary>
    /// Makes the chapter current, stamps lastSelected with the current ticks for the difficulty
    /// choice in DoUpdate, and resumes at the highest level reached before switching to the Game
    /// scene.
    /// </summary>
    void StartGame(int index)
    {
        State.Current.ChapterIndex = index;

        State.Current.chapter.lastSelected = DateTime.Now.Ticks;

        State.Current.chapter.LevelIndex = State.Current.chapter.HighestLevel;
        Transition.Show("Game", true);
    }

    /// <summary>
    /// Stores the shown flag in PlayerPrefs and starts the current chapter whatever result is
    /// passed.
    /// </summary>
    void HardModeMessageClosed(int result)
    {
        PlayerPrefs.SetInt("demo-hard-mode-message-shown", 1);
        StartGame(this.chapter.index);
    }
}
public class EasyModePage : MenuPage
{
    public GameObject btnStart;
    public GameObject btnContinue;
    public GameObject btnClear;

    public override void Show()
    {
        base.Show();

        // Save slot 4 counts as a new game when it is empty or errored. Only then is Start offered
        // instead of Continue and Clear.
        bool newGame = State.states[4].empty || State.states[4].error;

        btnStart.SetActive(newGame);
        btnContinue.SetActive(!newGame);
        btnClear.SetActive(!newGame);

        selectionGroup.ReInit();
        // Focus goes to item 0 for a new game and item 1 otherwise, after ReInit rebuilds the
        // group for the changed buttons.
        selectionGroup.selectedIndex = newGame ? 0 : 1;
    }

    public void StartGame()
    {
        // Selects save slot 4 before opening the chapter page, so the chapter cards read that
        // slot's state.
        State.SelectState(4);

        MenuManager.instance.ShowPage("ChaptersRedesign");
    }

    public void ClearGame()
    {
        // After a confirmed clear the page is deactivated and shown again, so Show recomputes
        // which buttons appear. When the clear is declined, the selection group is reactivated
        // instead.
        SaveGamePageItem.Clear(4, (result) =>
        {
            if (result)
            {
                this.gameObject.SetActive(false);
                this.Show();
            }
            else
            {
                selectionGroup.active = true;
            }
        });
    }
}
public class HomePage : MenuPage
{
    /// <summary>
    /// Static, so it keeps its value across scene reloads within one run.
    /// </summary>
    public static bool firstTime = true;
    public GameObject recordings;
    public GameObject wishlist;
    public GameObject wishlistGOG;
    public GameObject discord;
    public GameObject easyMode;

    public GameObject demoReleaseNote;

    public override void Show()
    {
        base.Show();

        // The recordings entry appears only when the debug setting is on in a dev build.
        recordings.SetActive(UserSettings.debugMode && MenuManager.DEVBUILD);
        wishlist.SetActive(false);
        wishlistGOG.SetActive(false);
        discord.SetActive(false);

        demoReleaseNote.SetActive(false);

        easyMode.SetActive(State.EasyModeEnabled);

        if (firstTime)
        {


            firstTime = false;
        }
    }

    public override void Update()
    {
        base.Update();

        bool confirmed = InputManager.instance.inputs[InputAsset.Input.Type.MenuBack].pressedThisFrame;
    }

    public void Wishlist()
    {
        // The lambda returns false while confirm is held, so the link opens on the first check
        // after the confirm input is released.
        DelayManager.RepeatUntilTrue(() =>
        {
            if (InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].isPressed)
            {
                return false;
            }
            Application.OpenURL(MenuManager.WISHLIST);
            return true;
        });
    }

    public void Discord()
    {
        // The same wait as Wishlist: the link opens only once confirm is no longer held.
        DelayManager.RepeatUntilTrue(() =>
        {
            if (InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].isPressed)
            {
                return false;
            }
            Application.OpenURL(MenuManager.DISCORD);
            return true;
        });
    }
}
public class LogoPage : MenuPage
{
    public RectTransform confirm;
    public CanvasGroup confirmCanvasGroup;

    /// <summary>
    /// Seconds before the page reacts to input. Show sets it to 1.8.
    /// </summary>
    public float delay;

    Animator animator;

    /// <summary>
    /// exiting is set once a choice is made; fadeCompleted is set by FadeComplete, and the page
    /// switches to Home only after that.
    /// </summary>
    bool exiting = false;
    bool fadeCompleted = false;

    public GameObject demoLabel;
    public GameObject languageSelect;
    public CanvasGroup lauguageCanvasGroup;
    public TextMeshProUGUI lblOtherLanguage;
    void Awake()
    {
        animator = GetComponent<Animator>();
        demoLabel.SetActive(false);
    }
    public override void Show()
    {
        base.Show();

        delay = 1.8f;
        confirmCanvasGroup.alpha = 0;
        lauguageCanvasGroup.alpha = 0;
        exiting = false;
        fadeCompleted = false;

        if (Application.isEditor)
        {
            Debug.Log(Translator.Lang);
            Debug.Log(Translator.ShowSelectionAtLaunch);
        }

        // Shows either the language choice or the confirm prompt, never both. The second language
        // button is labelled with the current language and uses its replacement font when one
        // exists.
        if (Translator.ShowSelectionAtLaunch)
        {
            confirm.gameObject.SetActive(false);
            languageSelect.SetActive(true);


            Translator.Language language = Translator.Lang;

            lblOtherLanguage.text = language.LanguageString;
            if (language.asset != null && language.asset.replacementFont != null)
            {
                lblOtherLanguage.font = language.asset.replacementFont;
            }
        }
        else
        {
            confirm.gameObject.SetActive(true);
            languageSelect.SetActive(false);
        }
    }

    public override void Update()
    {
        base.Update();

        // During the initial delay nothing fades and no input is read.
        if (delay > 0)
        {
            delay -= Utilities.deltaTime;
            return;
        }

        if (exiting)
        {
            confirmCanvasGroup.alpha = Mathf.Lerp(confirmCanvasGroup.alpha, 0, Utilities.deltaTime * 10);

            // Home is shown only after FadeComplete has run, so the fade can finish first.
            if (fadeCompleted)
            {
                MenuManager.instance.ShowPage("Home");
            }
        }
        else
        {


            lauguageCanvasGroup.alpha = Mathf.Lerp(confirmCanvasGroup.alpha, 1, Utilities.deltaTime * 10);
            confirmCanvasGroup.alpha = Mathf.Lerp(confirmCanvasGroup.alpha, 1, Utilities.deltaTime * 10);

            // Input is accepted only once the prompt has faded past 0.6 alpha. With a 1/60 s step
            // and a 10× factor that takes about six frames from 0.
            if (confirmCanvasGroup.alpha >= 0.6f && confirm.gameObject.activeSelf)
            {
                if (InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].pressedThisFrame || Input.GetMouseButtonDown(0))
                {
                    animator.Play("LogoFade", -1, 0);
                    FmodSoundPlayer.click1.start();
                    exiting = true;
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds the confirm layout every frame after updates so its size follows text changes.
    /// </summary>
    void LateUpdate()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(confirm);
    }

    public void FadeComplete()
    {
        fadeCompleted = true;
    }

    /// <summary>
    /// Ignored until the language panel has faded past 0.6 alpha, which matches the confirm gate in
    /// Update.
    /// </summary>
    public void SelectEnglish()
    {
        if (lauguageCanvasGroup.alpha >= 0.6f)
        {
            languageSelect.gameObject.SetActive(false);

            Translator.Lang = Translator.Language.English;

            animator.Play("LogoFade", -1, 0);
            FmodSoundPlayer.click1.start();
            exiting = true;
        }
    }

    /// <summary>
    /// Keeps the current language and starts the same exit fade as the other choices.
    /// </summary>
    public void SelectOtherLanguage()
    {
        if (lauguageCanvasGroup.alpha >= 0.6f)
        {
            languageSelect.gameObject.SetActive(false);

            Translator.Language oldLang = Translator.Lang;
            Translator.Lang = Translator.Language.English;

            Translator.Lang = oldLang;


            animator.Play("LogoFade", -1, 0);
            FmodSoundPlayer.click1.start();
            exiting = true;
        }
    }
}
public class MenuManager : MonoBehaviour
{
    public const bool TIMEBOMB = false;

    public static MenuManager instance;

    List<MenuPage> pages;
    public SpriteRenderer miremex;
    public bool miremexVisible = true;
    /// <summary>
    /// Seconds left before ShowPage works again. It is not serialized, so it starts at 0 and is
    /// counted down in Update with unscaled time.
    /// </summary>
    [NonSerialized] public float delay;
    public static bool DEVBUILD
    {
        get
        {
            return BuildManager.instance.devBuild;
        }
    }

    public static string WISHLIST
    {
        get
        {
            return "https://www.gog.com/game/miremex";
        }
    }

    public static string DISCORD
    {
        get
        {
            return "https://discord.gg/example";
        }
    }

    public Camera uiCam;
    public Camera mainCam;
    public TextMeshProUGUI demoText;
    public GameObject quit;
    public UnityEngine.U2D.PixelPerfectCamera ppc;
    public Canvas canvas;

    public Transition transition;

    public FirstFrameBlocker firstFrameBlocker;

    bool firstFrame = true;

    /// <summary>
    /// Order matters: settings are initialized before runInBackground and scaleMode are read, and
    /// instance is set before ShowPage runs.
    /// </summary>
    void Awake()
    {
        Transition.instance = transition;

        firstFrameBlocker.gameObject.SetActive(true);
        demoText.gameObject.SetActive(false);

        SplitInfo.instance.mode = SplitInfo.Mode.Menus;

        UserSettings.CheckVSync();

        UserSettings.Init();

        // A capture framerate of 60 makes game time advance a fixed 1/60 s per frame, regardless
        // of real frame time.
        Time.captureFramerate = 60;

        Time.timeScale = 1;

        Application.runInBackground = UserSettings.runInBackground;

        instance = this;
        // Passing true includes inactive children, so hidden pages can still be found by name.
        pages = new List<MenuPage>(this.gameObject.GetComponentsInChildren<MenuPage>(true));

        // When returning from a game, the chapter page opens and the flag is cleared so the next
        // load shows the logo.
        if (ChapterComplete.fromGame)
        {
            ShowPage("ChaptersRedesign");
            ChapterComplete.fromGame = false;
        }
        else
        {
            ShowPage("Logo");
        }

        miremex.color = new Color(1, 1, 1, 0);

        ppc.stretchFill = UserSettings.scaleMode == UserSettings.ScaleMode.Stretched;

        uiCam.orthographicSize = mainCam.orthographicSize;
        Rect uiRect = mainCam.rect;
        uiRect.width += 0.0001f;
        uiCam.rect = uiRect;

        ppc.stretchFill = UserSettings.scaleMode == UserSettings.ScaleMode.Stretched;

        // With no current save, Cleaner.Clean runs and all achievements are checked. Otherwise
        // only the current save is checked. Either check is deferred to OnAdaptorReady if game
        // services are not ready yet.
        if (State.Current == null)
        {
            Cleaner.Clean();
            if (GameServices.AdaptorReady)
            {
                CheckAllAchievements();
            }
            else
            {
                GameServices.OnAdaptorReady += CheckAllAchievements;
            }
        }
        else
        {
            if (GameServices.AdaptorReady)
            {
                CheckStateAchievements();
            }
            else
            {
                GameServices.OnAdaptorReady += CheckStateAchievements;
            }
        }

    }

    void CheckAllAchievements()
    {
        AchievementManager.CheckAchievements();
    }
    void CheckStateAchievements()
    {
        AchievementManager.CheckAchievements(State.Current);
    }

    /// <summary>
    /// Removes both handlers, since Awake may have subscribed either one.
    /// </summary>
    void OnDestroy()
    {
        GameServices.OnAdaptorReady -= CheckAllAchievements;
        GameServices.OnAdaptorReady -= CheckStateAchievements;
    }

    /// <summary>
    /// Music starts one frame after Start begins.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        FModMusicPlayer.Init();
        FModMusicPlayer.PlaySong(0);
    }

    /// <summary>
    /// Shows the page whose GameObject name matches and hides every other page, so an unknown name
    /// hides all of them. Calls during the 0.2 s delay are dropped.
    /// </summary>
    public void ShowPage(string pageName)
    {
        if (this.delay > 0)
        {
            return;
        }
        foreach (MenuPage page in this.pages)
        {
            if (page.name == pageName)
            {
                page.Show();
            }
            else
            {
                page.Hide();
            }
        }
        this.delay = 0.2f;
    }

    void Update()
    {
        if (Application.isEditor && Input.GetKeyDown(KeyCode.R))
        {

            FModMusicPlayer.PlaySong(-1);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Menus");
        }

        if (Application.isEditor || BuildManager.instance.devBuild)
        {
            if (Input.GetKeyDown(KeyCode.G))
            {
                GameServices.Reset();
            }
        }

        UserSettings.CheckVSync();

        // The canvas is enabled from the second Update onward.
        if (firstFrame)
        {
            firstFrame = false;
        }
        else
        {
            canvas.enabled = true;
        }



        // Fades the miremex sprite toward the visibility requested by the current page.
        miremex.color = new Color(1, 1, 1, Mathf.Lerp(miremex.color.a, miremexVisible ? 1 : 0, Utilities.deltaTime * 10));


        if (delay > 0)
        {
            delay -= Time.unscaledDeltaTime;
        }
    }

    void LateUpdate()
    {
        ppc.stretchFill = UserSettings.scaleMode == UserSettings.ScaleMode.Stretched;
        uiCam.orthographicSize = mainCam.orthographicSize;
        Rect uiRect = mainCam.rect;
        uiRect.width += 0.0001f;
        uiCam.rect = uiRect;
    }

    public void Quit()
    {
        DelayManager.Delay(0.25f, Application.Quit);
    }
}
public class MenuPage : MonoBehaviour
{
    public bool backVisible = true;
    public bool miremexVisible = true;
    public bool instructionsVisible = true;
    public bool expiresVisible = true;
    public bool playBack = true;
    public UnityEngine.Events.UnityEvent OnBack;

    public SelectionGroup selectionGroup;

    /// <summary>
    /// Ignored during the page-switch delay. It resets the selection to the first item before
    /// invoking the configured handler.
    /// </summary>
    public void Back()
    {
        if (MenuManager.instance.delay > 0)
        {
            return;
        }

        if (selectionGroup != null)
        {
            selectionGroup.selectedIndex = 0;
        }
        if (playBack)
        {
            FmodSoundPlayer.PlayBackSound();
        }
        OnBack.Invoke();
    }

    public virtual void Update()
    {
        // Back input does nothing while a modal popup is active.
        if (InputManager.instance.inputs[InputAsset.Input.Type.MenuBack].pressedThisFrame)
        {
            if (ModalPopup.activePopup == null)
            {
                this.Back();
            }
        }
    }

    /// <summary>
    /// Pushes this page's settings into the shared manager and instruction widget. Each selection
    /// item gets 0.3 s of disabledTimer, keeping it from reacting right after the switch.
    /// </summary>
    public virtual void Show()
    {
        this.gameObject.SetActive(true);

        MenuManager.instance.miremexVisible = this.miremexVisible;
        InstructionWidget.instance.backVisible = this.backVisible;
        InstructionWidget.instance.gameObject.SetActive(this.instructionsVisible);
        MenuManager.instance.demoText.gameObject.SetActive(this.expiresVisible && MenuManager.DEVBUILD && false);

        if (this.selectionGroup != null && this.selectionGroup.selectionItems != null)
        {
            for (int i = 0; i < selectionGroup.selectionItems.Count; i++)
            {
                selectionGroup.selectionItems[i].disabledTimer = 0.3f;
            }
        }
    }

    public virtual void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
public class RecordingsPage : MenuPage
{
    private string recordingsFolder;
    public GameObject folderButtonTemplate;
    public GameObject fileButtonTemplate;

    List<GameObject> folderButtons = new List<GameObject>();
    List<GameObject> fileButtons = new List<GameObject>();

    /// <summary>
    /// Makes sure the playback folder under persistentDataPath exists before any listing.
    /// </summary>
    void Awake()
    {
        recordingsFolder = System.IO.Path.Combine(Application.persistentDataPath, "playback");
        if (!System.IO.Directory.Exists(recordingsFolder))
        {
            System.IO.Directory.CreateDirectory(recordingsFolder);
        }
    }

    public override void Show()
    {
        base.Show();

        this.ShowFolderButtons();
        selectionGroup.ReInit();

        Debug.Log(recordingsFolder);
    }

    /// <summary>
    /// Destroys the previous buttons, then clones the folder template once per subfolder. The
    /// template is active only during cloning, so the clones start active while the template stays
    /// hidden.
    /// </summary>
    void ShowFolderButtons()
    {
        foreach (GameObject item in folderButtons)
        {
            DestroyImmediate(item);
        }
        folderButtons.Clear();

        foreach (GameObject item in fileButtons)
        {
            DestroyImmediate(item);
        }
        fileButtons.Clear();

        this.folderButtonTemplate.SetActive(true);

        foreach (string folder in System.IO.Directory.GetDirectories(recordingsFolder))
        {
            GameObject go = Instantiate(this.folderButtonTemplate);
            go.transform.SetParent(this.folderButtonTemplate.transform.parent, false);
            folderButtons.Add(go);

            go.GetComponentInChildren<TextMeshProUGUI>().text = System.IO.Path.GetFileName(folder);

            go.GetComponent<Button>().onClick.AddListener(delegate ()
            {
                ShowFileButtons(folder);
            });

            // A folder named "self" has its files listed automatically as the folders are built.
            if (System.IO.Path.GetFileName(folder) == "self")
            {
                ShowFileButtons(folder);
            }
        }

        this.folderButtonTemplate.SetActive(false);
        this.fileButtonTemplate.SetActive(false);
    }
    /// <summary>
    /// Lists the files in one folder, replacing any earlier list. SetAsFirstSibling places each new
    /// button first, so buttons appear in reverse enumeration order.
    /// </summary>
    void ShowFileButtons(string folder)
    {
        foreach (GameObject item in fileButtons)
        {
            DestroyImmediate(item);
        }
        fileButtons.Clear();

        fileButtonTemplate.SetActive(true);

        foreach (string file in System.IO.Directory.GetFiles(folder))
        {
            string ext = System.IO.Path.GetExtension(file);
            // Bug markers show as red, non-clickable entries.
            if (ext == ".bugmarker")
            {
                GameObject go = Instantiate(fileButtonTemplate);
                go.transform.SetParent(this.fileButtonTemplate.transform.parent, false);

                go.transform.SetAsFirstSibling();

                fileButtons.Add(go);

                go.GetComponentInChildren<TextMeshProUGUI>().text = "BUG MARKER";
                go.GetComponent<Button>().interactable = false;
                go.GetComponent<Image>().color = new Color(1, 0, 0, 0.5f);
            }

            if (ext == ".recording")
            {
                GameObject go = Instantiate(fileButtonTemplate);
                go.transform.SetParent(this.fileButtonTemplate.transform.parent, false);

                go.transform.SetAsFirstSibling();

                fileButtons.Add(go);

                go.GetComponentInChildren<TextMeshProUGUI>().text = System.IO.Path.GetFileNameWithoutExtension(file);
                go.GetComponent<Button>().onClick.AddListener(delegate ()
               {
                   Debug.Log(file);

                   // Clicking parses the file as JSON into InputRecorder.playback and then loads
                   // the Game scene.
                   InputRecorder.playback = JsonUtility.FromJson<InputRecorder.Recording>(System.IO.File.ReadAllText(file));
                   UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
               });
            }
        }
        fileButtonTemplate.SetActive(false);
        // Rebuilds the selection group so it covers the new buttons.
        selectionGroup.ReInit();
    }
}
public class SaveGamePage : MenuPage, UnityEngine.ISerializationCallbackReceiver
{
    public List<SaveGamePageItem> items;

    public static SaveGamePage instance;
    public UnityEngine.RectTransform clearMessage;

    /// <summary>
    /// instance is assigned whenever Unity deserializes this object, not in Awake.
    /// </summary>
    public void OnAfterDeserialize()
    {
        instance = this;
    }

    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// Initializes each slot item with its position, then selects the current save's slot, or 0
    /// when none is loaded.
    /// </summary>
    public override void Show()
    {
        base.Show();

        for (int i = 0; i < this.items.Count; i++)
        {
            this.items[i].Init(i);
        }

        if (State.Current != null)
        {
            this.selectionGroup.selectedIndex = State.Current.Index;
        }
        else
        {
            this.selectionGroup.selectedIndex = 0;
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(clearMessage);

        // Resets SplitInfo's slot, chapter and level to -1 while this page is shown.
        SplitInfo.instance.saveSlot = -1;
        SplitInfo.instance.chapter = -1;
        SplitInfo.instance.level = -1;
    }

    public override void Update()
    {
        base.Update();

        // Rebuilds the clear-message layout every frame so its size follows text changes.
        LayoutRebuilder.ForceRebuildLayoutImmediate(clearMessage);
    }
}
