/*
 * Runs the in-game HUD as a scene-wide singleton that other game code drives through its public
 * methods: mission buttons, start, failed and complete mission panels, water and money-bag
 * counters, the timer, the speedometer, and the pause and purchase panels. A mission start goes
 * through ShowStartMissionPanel, which freezes time and stores the price, then through one of the
 * start or cancel buttons, which report back to MissionsController. When the complete panel is
 * hidden, a stored success counter is bumped, and either a rating dialogue or a simulated
 * transition runs before MissionsController is told. Two polling coroutines read CarController and
 * CriminalsAutopilot to drive the speedometer needle and a smoothed distance value. Showing and
 * hiding the mission buttons share one tween list, which each call kills and clears before it
 * queues new tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using OBTAVEL;
using OBTAVEL.Audio;
using OBTAVEL.SceneManagement;
using Game;
using System;
using System.Linq;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and never cleared in this class, so it refers to the most recently
    /// awakened UIManager.
    /// </summary>
    public static UIManager instance;

    #region References

    [Header("References")]
    [SerializeField]
    private CoinsPanel _coinsPanel;
    /// <summary>
    /// Used only by StartMissionByCoinsButton for the balance check and the deduction; the other
    /// coin calls go through CoinsManager.instance.
    /// </summary>
    public CoinsManager coinsManager;
    public Image waterDropImage;
    /// <summary>
    /// Its world position is projected to screen space to place the spawn point of each picked
    /// water drop and money bag.
    /// </summary>
    public Transform carControllerTransform;
    [SerializeField]
    private List<CarPanel> _missionsPanelsList;
    public GameObject missionsIndicatorsPanel;
    public Text missionsIndicatorsTimerText;
    /// <summary>
    /// The show and hide animations touch only the children at index 1 and 2, so this transform
    /// needs at least three children; child 0 keeps its scale.
    /// </summary>
    public RectTransform missionsButtonsPanel;
    public GameObject pausePanel;
    public GameObject waterGatheringPanel;
    public GameObject moneyBagsGatheringPanel;
    public RectTransform pickedBagsTarget;
    public Slider waterGatheringSlider;
    public GameObject outOfWaterObject;
    public Text moneyGatheringText;
    public Text missionsAmountText;
    public Transform notificationImageTransform;
    public GameObject purchasePanel;
    [SerializeField]
    private Image _fader;
    [SerializeField]
    private List<CarPanel> missionPanels;

    [SerializeField]
    private MissionCompletePanel _missionCompletePanel;

    #region Failed Mission Panel

    [Header("MissionFailedWindow")]
    [SerializeField]
    private GameObject missionFailedPanel;
    [SerializeField]
    private Button failedMissionPanelFader;
    [SerializeField]
    private Image failedMissionImage;
    [SerializeField]
    private Sprite policeMissionFailedSprite;
    [SerializeField]
    private Sprite taxiMissionFailedSprite;
    [SerializeField]
    private Sprite firerscueMissionFailedSprite;
    [SerializeField]
    private Button confirmMissionFailedButton;
    #endregion

    #region Timer

    [Header("Timer")]
    [SerializeField]
    private GameObject timerPanel;
    [SerializeField]
    private Text timerText;
    [SerializeField]
    private Image timerPanelImage;
    [SerializeField]
    private Sprite criminalCarTimerSprite;
    [SerializeField]
    private Sprite taxiMissionTimerSprite;

    #endregion

    #region Start mission panel

    [Header("Start mission panel")]
    public GameObject startMissionPanel;
    public GameObject startButton;
    public GameObject startByCoinsButton;
    public Text startByCoinsPriceText;
    public Image startMissionImage;
    [Space(5)]
    public Sprite taxiMissionSprite;
    public Sprite policeMissionSprite;
    public Sprite fireFightMissionSprite;
    #endregion

    #region Speedometer

    public Image speedometerBackImage;
    public Image arrow1Object;
    public Image arrow2Object;
    public Image arrow3Object;
    public Image glass1Object;
    public Image glass2Object;
    public Image glass3Object;
    /// <summary>
    /// Guard that lets ActivateSpeedometer start at most one update loop; clearing it stops the
    /// loop at its next tick.
    /// </summary>
    private bool isSpeedometerActive;
    [Header("Speedometer settings")]
    public float speedometerUpdateTime = 0.2f;
    /// <summary>
    /// The needle that the speedometer coroutine rotates; UpdateSpeedometer reassigns it to the
    /// arrow image that matches the car type.
    /// </summary>
    public RectTransform speedometerArrow;
    /// <summary>
    /// Last coefficient applied to the needle; starting at -1 makes the first tick update the
    /// needle unless movingCoef is itself -1.
    /// </summary>
    private float prevMovingSpeedCoef = -1;
    [Space(5)]
    public Sprite taxiSpeedometerBackSprite;
    public Sprite policeSpeedometerBackSprite;
    public Sprite firefightSpeedometerBackSprite;

    #endregion

    #region Progress bar

    private bool isProgressBarActive;

    #endregion

    /// <summary>
    /// Stored by ShowStartMissionPanel and read back when the player chooses to pay with coins.
    /// </summary>
    private int lastOpenedMissionPrice;
    /// <summary>
    /// Both pools are assigned in Start, so the Generate methods below need Start to have run.
    /// </summary>
    [Space(5)]
    private Pool waterDropUIPool;
    private Pool moneyBagUIPool;
    private CarPanel currentActiveMissionPanel;
    #endregion

    /// <summary>
    /// Holds the tweens of the mission-button animations plus any added through AddUIAnimation; the
    /// next show or hide call kills every active entry and clears the list.
    /// </summary>
    private List<Tween> missionsPanelsAnimationsList = new List<Tween>();

    /// <summary>
    /// Raised whenever any panel in missionPanels fires OnClicked.
    /// </summary>
    public Action OnSomeButtonClicked;

    /// <summary>
    /// Raised after the complete panel closes, once the rating dialogue or the transition has
    /// finished, and before MissionsController is notified.
    /// </summary>
    public Action OnMissionCompleteClosed;
    public MissionCompletePanel MissionCompletePanel
    {
        get { return _missionCompletePanel; }
    }
    public RectTransform PickedCoinsTarget
    {
        get { return _coinsPanel.CoinsImage.rectTransform; }
    }

    private void Awake()
    {
        // Resets this stored music volume to full each time this component awakes.
        PlayerPrefs.SetFloat("TempMusicVolume", 1f);

        instance = this;

        // The indicators panel is switched on before OnTouchUp below, because ShowMissionsButtons
        // does nothing while that panel is inactive.
        missionsIndicatorsPanel.SetActive(true);
        pausePanel.SetActive(false);
        waterGatheringPanel.SetActive(false);
        moneyBagsGatheringPanel.SetActive(false);

        InitFailedMissionWindow();

        OnTouchUp();
    }

    private void Start()
    {
        // Pools are looked up by name; the Generate methods call GetPooledObject on these
        // references.
        waterDropUIPool = PoolManager.GetPoolByName("WaterDropUI");
        moneyBagUIPool = PoolManager.GetPoolByName("MoneyBagUI");

        ActivateSpeedometer();

        foreach (var panel in missionPanels)
        {
            panel.OnClicked += CheckMissionButtonsClick;
        }

        // A successful purchase both credits coins and closes the purchase panel through the
        // overload that takes ProductProperties. These are static events, so OnDisable removes the
        // same handlers to keep them from calling into a disabled UI.
        OBTAVEL.IAP.BillingManagerBase.OnPurchaseSucceded += CoinsManager.instance.BuyCoins;
        OBTAVEL.IAP.BillingManagerBase.OnPurchaseSucceded += ClosePurchasePanelButton;
        _missionCompletePanel.OnPanelHidden += OnCompleteMissionPanelClosed;
    }

    private void OnDisable()
    {
        OBTAVEL.IAP.BillingManagerBase.OnPurchaseSucceded -= CoinsManager.instance.BuyCoins;
        OBTAVEL.IAP.BillingManagerBase.OnPurchaseSucceded -= ClosePurchasePanelButton;
        _missionCompletePanel.OnPanelHidden -= OnCompleteMissionPanelClosed;
    }

    private void CheckMissionButtonsClick()
    {
        if (OnSomeButtonClicked != null)
            OnSomeButtonClicked();
    }

    public void ShowCoinsPanel()
    {
        CoinsManager.instance.ShowCoinsPanel();
    }

    public void HideCoinsPanel()
    {
        CoinsManager.instance.HideCoinsPanel();
    }

    /// <summary>
    /// The background fader and the confirm button both close the failed window in the same way.
    /// </summary>
    private void InitFailedMissionWindow()
    {
        failedMissionPanelFader.onClick.AddListener(DisabaleFailedMissionWindow);
        confirmMissionFailedButton.onClick.AddListener(DisabaleFailedMissionWindow);

        missionFailedPanel.SetActive(false);
    }

    /// <summary>
    /// Turns off touch input, then picks the sprite and the analytics label by mission type. Any
    /// other Mission value, such as Tutorial, keeps the previous sprite and logs an empty reason.
    /// </summary>
    public void EnableFailedMissionWindow(Mission failedMission)
    {
        TouchController.Active = false;

        string failReason = string.Empty;

        switch (failedMission)
        {
            case Mission.Taxi:
                failReason = "TaxiMissionFailed";
                failedMissionImage.overrideSprite = taxiMissionFailedSprite;
                break;
            case Mission.Police:
                failedMissionImage.overrideSprite = policeMissionFailedSprite;
                failReason = "PoliceMissionFailed";
                break;
            case Mission.FireFight:
                failReason = "FirerescueMissionFailed";
                failedMissionImage.overrideSprite = firerscueMissionFailedSprite;
                break;
        }

        // While the indicators panel is inactive, HideMissionsButtons and ShowMissionsButtons
        // return without doing anything.
        HideMissionsIndicatorsPanel();

        missionFailedPanel.SetActive(true);

        AnalyticsManager.LogEvent(GameEvents.MissionState.ToString(), failReason);
    }

    /// <summary>
    /// Ends the mission through MissionsController before hiding the window.
    /// </summary>
    public void DisabaleFailedMissionWindow()
    {
        MissionsController.instance.FinishMission();
        missionFailedPanel.SetActive(false);
    }

    /// <summary>
    /// With showOpened true, the buttons follow the current touch state: hidden while a finger is
    /// down, shown otherwise. With false, the children from index 1 on are snapped to zero scale
    /// before activation, so the panel appears with its buttons folded.
    /// </summary>
    public void ShowMissionsIndicatorsPanel(bool showOpened = true)
    {
        Debug.Log($"show missions indicators panel: {showOpened}");

        if (showOpened)
        {
            missionsIndicatorsPanel.SetActive(true);

            if (TouchController.IsTouchActive)
            {
                OnTouchStart();
            }
            else
            {
                OnTouchUp();
            }
        }
        else
        {
            // Starting at 1 leaves child 0 at its current scale.
            for (int i = 1; i < missionsButtonsPanel.childCount; i++)
            {
                missionsButtonsPanel.GetChild(i).localScale = Vector3.zero;
            }

            missionsIndicatorsPanel.SetActive(true);
        }
    }

    public void HideMissionsIndicatorsPanel()
    {
        missionsIndicatorsPanel.SetActive(false);
    }

    public void OnTouchStart()
    {
        HideMissionsButtons();
    }

    public void OnTouchUp()
    {
        ShowMissionsButtons();
    }

    /// <summary>
    /// Formats the time as minutes:seconds, so 125.7 s gives 2 minutes 5 seconds and shows "2:05".
    /// TimeSpan.Minutes is only the minute part, so 3700 s shows "1:40" because the hour is
    /// dropped. Nothing happens while no mission panel is active.
    /// </summary>
    public void UpdateMissionsIndicatorTimer(float timeToMissionChange)
    {
        TimeSpan t = TimeSpan.FromSeconds(timeToMissionChange);

        if (currentActiveMissionPanel != null)
            currentActiveMissionPanel.UpdateTimer(string.Format("{0:D1}:{1:D2}", t.Minutes, t.Seconds));
    }

    public void OnNewMissionIsActive(CarPanel activeMissionPanel)
    {
        currentActiveMissionPanel = activeMissionPanel;
    }

    #region Water Gathering

    /// <summary>
    /// Punches the panel by 0.3 over 0.5 s with one vibration and resets the slider to 0.
    /// </summary>
    public void ShowWaterGatheringPanel()
    {
        waterGatheringPanel.SetActive(true);
        waterGatheringPanel.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f, 1);
        waterGatheringSlider.value = 0;
    }

    public void HideWaterGatheringPanel()
    {
        waterGatheringPanel.SetActive(false);
    }

    public void UpdateWaterGatheringPanel(float newValue)
    {
        waterGatheringSlider.value = newValue;
    }

    public void ShowLowWaterLevelWarning()
    {
        StartCoroutine(OutOfWaterCoroutine());
    }

    /// <summary>
    /// Blinks the warning every 0.3 s for up to 30 toggles, about 9 s, and punches it each time it
    /// turns on. The loop stops early once the water panel is inactive, and the warning is forced
    /// off at the end.
    /// </summary>
    IEnumerator OutOfWaterCoroutine()
    {
        outOfWaterObject.SetActive(true);
        outOfWaterObject.transform.DOPunchScale(new Vector3(0.6f, 0.6f, 0.6f), 0.3f, 1);

        // The panel check runs before each wait, so hiding the panel during a wait still allows
        // one more toggle.
        for (int i = 0; i < 30 && waterGatheringPanel.activeSelf; i++)
        {
            yield return new WaitForSeconds(0.3f);
            outOfWaterObject.SetActive(!outOfWaterObject.activeSelf);
            if (outOfWaterObject.activeSelf)
                outOfWaterObject.transform.DOPunchScale(new Vector3(0.6f, 0.6f, 0.6f), 0.3f, 1);
        }

        outOfWaterObject.SetActive(false);
    }

    /// <summary>
    /// The drop spawns at the car's screen point, moved by a random integer offset in [-50, 50) on
    /// x and [0, 50) on y; when it reaches the UI, the water panel gets a small punch.
    /// </summary>
    public void GeneratePickedByCarWaterDrop()
    {
        var pooledObject = waterDropUIPool.GetPooledObject(Camera.main.WorldToScreenPoint(carControllerTransform.position).AddToX(UnityEngine.Random.Range(-50, 50)).AddToY(UnityEngine.Random.Range(0, 50)));
        pooledObject.GetComponent<UIPickedItem>().MoveToUI(() =>
        {
            waterGatheringPanel.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 1);
        });
    }

    #endregion

    #region Money bags gathering

    /// <summary>
    /// Hides the timer panel, then shows the count as "gathered / total", for example "2 / 5".
    /// </summary>
    public void ShowMoneyBagsGatheringPanel(int currentlyGatheredMoneyBags, int totalBagsAmount)
    {
        timerPanel.SetActive(false);

        moneyBagsGatheringPanel.SetActive(true);
        moneyBagsGatheringPanel.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f, 1);
        moneyGatheringText.text = currentlyGatheredMoneyBags + " / " + totalBagsAmount;
    }

    public void HideMoneyBagsGatheringPanel()
    {
        moneyBagsGatheringPanel.SetActive(false);
    }

    /// <summary>
    /// The text changes at once, while the bag sound is delayed by 0.5 s, the same duration as the
    /// punch.
    /// </summary>
    public void UpdateMoneyBagsGatheringPanel(int currentlyGatheredMoneyBags, int totalBagsAmount)
    {
        moneyGatheringText.text = currentlyGatheredMoneyBags + " / " + totalBagsAmount;

        moneyBagsGatheringPanel.transform.DOPunchScale(Vector3.one / 10, 0.5f, 1);

        StartCoroutine(Waiter(0.5f, () => Game.AudioHandler.PlayMoneyBagUI()));
    }

    /// <summary>
    /// The callback goes straight to MoveToUI; it may be null.
    /// </summary>
    public void GeneratePickedByCarMoneyBag(Action onBagReachedTarget = null)
    {
        var pos = Camera.main.WorldToScreenPoint(carControllerTransform.position).AddToX(UnityEngine.Random.Range(-50, 50)).AddToY(UnityEngine.Random.Range(0, 50));
        var pooledObject = moneyBagUIPool.GetPooledObject(pos);
        var uiItem = pooledObject.GetComponent<UIPickedItem>();
        uiItem.MoveToUI(onBagReachedTarget);
    }

    #endregion

    /// <summary>
    /// If any mission panel is below full scale, the buttons are shown first and the highlight
    /// starts when they finish; otherwise the highlight starts at once. The highlight then hides
    /// the buttons again. currentActiveMissionPanel must be set. If the indicators panel is
    /// inactive, ShowMissionsButtons does nothing and the highlight never starts.
    /// </summary>
    public void RemingAboutCurrentMission()
    {
        if (missionPanels.Any(panel => panel.transform.localScale != Vector3.one))
        {
            ShowMissionsButtons(() =>
            {
                currentActiveMissionPanel.HighlightPanel(HideMissionsButtons);
            });
        }
        else
        {
            currentActiveMissionPanel.HighlightPanel(HideMissionsButtons);
        }

    }

    #region Show/Hide Mission Panel

    /// <summary>
    /// Freezes the game through Time.timeScale 0 and mutes the engine. Police and FireFight get
    /// their own image, and any other value gets the taxi image. A price of 0 shows the free start
    /// button; any other price shows the coin button with the price.
    /// </summary>
    public void ShowStartMissionPanel(Mission missionToStart, int price)
    {
        startMissionPanel.SetActive(true);
        lastOpenedMissionPrice = price;

        Time.timeScale = 0;
        CarController.instance.MuteEngine(true);

        if (missionToStart == Mission.Police)
        {
            startMissionImage.sprite = policeMissionSprite;
        }
        else if (missionToStart == Mission.FireFight)
        {
            startMissionImage.sprite = fireFightMissionSprite;
        }
        else
        {
            startMissionImage.sprite = taxiMissionSprite;
        }

        startMissionImage.SetNativeSize();

        if (price == 0)
        {
            startButton.SetActive(true);
            startByCoinsButton.SetActive(false);
        }
        else
        {
            startButton.SetActive(false);
            startByCoinsButton.SetActive(true);
            startByCoinsPriceText.text = price.ToString();
        }
    }

    /// <summary>
    /// Picks the analytics label by mission; a value outside the four cases logs an empty string.
    /// </summary>
    public void ShowMissionCompletePanel(Mission completedMission)
    {
        string missionState = string.Empty;

        switch (completedMission)
        {
            case Mission.Taxi:
                missionState = "TaxiMissionComplete";
                break;
            case Mission.Police:
                missionState = "PoliceMissionComplete";
                break;
            case Mission.FireFight:
                missionState = "FirerescueMissionComplete";
                break;
            case Mission.Tutorial:
                missionState = "TutorialComplete";
                break;
        }

        AnalyticsManager.LogEvent(GameEvents.MissionState.ToString(), missionState);

        _missionCompletePanel.ShowPanel(completedMission);
    }

    /// <summary>
    /// Context-menu entry that shows the panel as Tutorial, with no analytics event.
    /// </summary>
    [ContextMenu("TestCallCompletePanel")]
    public void TestCallCompletePanel()
    {
        _missionCompletePanel.ShowPanel(Mission.Tutorial);
    }

    /// <summary>
    /// Increments the stored success count, so a stored 2 becomes 3 and shows the rating dialogue,
    /// as 6 does too. Any other count runs a simulated transition with audio release switched off,
    /// switches it back on at the end, and then closes.
    /// </summary>
    private void OnCompleteMissionPanelClosed()
    {
        int sucsessfulMissionsCount = BufferManager.GetVar<int>(BufferedData.SuccessfulMissionsCount.ToString()) + 1;

        BufferManager.SetVar(BufferedData.SuccessfulMissionsCount.ToString(), sucsessfulMissionsCount);

        if (sucsessfulMissionsCount == 3 || sucsessfulMissionsCount == 6)
        {
            RateMePlugin.RateMeModule.ShowDialogue(true);
            RateMePlugin.RateMeModule.OnCloseDialogue += OnRated;
        }
        else
        {
            AudioControllerBase.ReleaseOnChangeScene(false);
            SceneLoaderBase.SimulateTransition(() =>
            {
                AudioControllerBase.ReleaseOnChangeScene(true);
                OnCloseMissionCompletePanel();
            }, true, -1f);
        }
    }

    /// <summary>
    /// The rating result is ignored; unsubscribing here keeps later dialogues from calling this
    /// handler again.
    /// </summary>
    private void OnRated(bool rateResult)
    {
        OnCloseMissionCompletePanel();

        RateMePlugin.RateMeModule.OnCloseDialogue -= OnRated;
    }

    private void OnCloseMissionCompletePanel()
    {
        if (OnMissionCompleteClosed != null)
            OnMissionCompleteClosed();

        MissionsController.instance.OnMissionCompletePanelClosed();
    }

    public void HideStartMissionPanel()
    {
        startMissionPanel.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Free start: hides the panel and confirms the start.
    /// </summary>
    public void StartMissionButton()
    {
        HideStartMissionPanel();
        MissionsController.OnStartMissionConfirmed();
    }

    /// <summary>
    /// The panel hides before the check. With 80 coins and a price of 100, no coins are taken and
    /// the purchase panel opens; a balance equal to the price is enough.
    /// </summary>
    public void StartMissionByCoinsButton()
    {
        HideStartMissionPanel();

        if (coinsManager.Coins >= lastOpenedMissionPrice)
        {
            coinsManager.LooseSomeCoins(lastOpenedMissionPrice);
            MissionsController.OnStartMissionConfirmed();
        }
        else
        {
            ShowPurchasePanel();
        }
    }

    /// <summary>
    /// Hides the panel and reports the cancelled start.
    /// </summary>
    public void CloseStartMissionPanelButton()
    {
        HideStartMissionPanel();
        MissionsController.OnStartMissionCanceled();
    }

    /// <summary>
    /// Pauses through PauseManager; Time.timeScale may still be 0 from ShowStartMissionPanel.
    /// </summary>
    private void ShowPurchasePanel()
    {
        PauseManager.SetPause(true);
        purchasePanel.SetActive(true);
    }

    /// <summary>
    /// Button path: hides the panel and cancels the start, but leaves PauseManager's pause set.
    /// </summary>
    public void ClosePurchasePanelButton()
    {
        purchasePanel.SetActive(false);
        MissionsController.OnStartMissionCanceled();
    }

    /// <summary>
    /// Called on purchase success; unlike the button path, this overload also lifts the
    /// PauseManager pause.
    /// </summary>
    public void ClosePurchasePanelButton(OBTAVEL.IAP.ProductProperties prop)
    {
        purchasePanel.SetActive(false);
        MissionsController.OnStartMissionCanceled();
        PauseManager.SetPause(false);
    }

    /// <summary>
    /// Cancels the pending start, shows an interstitial ad and hides the panel; the pause is left
    /// as it is.
    /// </summary>
    public void PurchaseCoins()
    {
        MissionsController.OnStartMissionCanceled();
        ManagerGoogle.ShowInterstitial();
        purchasePanel.SetActive(false);
    }

    /// <summary>
    /// Opens the pause panel, pauses through PauseManager and disables touch input; ResumeGame
    /// undoes all three.
    /// </summary>
    public void PauseButton()
    {
        pausePanel.SetActive(true);
        PauseManager.SetPause(true);
        TouchController.Active = false;
    }

    /// <summary>
    /// Once the ad delay has passed, the resume happens behind a simulated transition with audio
    /// release toggled as on mission completion; otherwise it happens at once.
    /// </summary>
    public void ResumeButton()
    {
        if (ManagerGoogle.IsInterDelayPassed())
        {
            AudioControllerBase.ReleaseOnChangeScene(false);
            SceneLoaderBase.SimulateTransition(() =>
            {
                AudioControllerBase.ReleaseOnChangeScene(true);
                ResumeGame();
            }, true, -1f);
        }
        else
        {
            ResumeGame();
        }
    }

    private void ResumeGame()
    {
        pausePanel.SetActive(false);

        PauseManager.SetPause(false);
        TouchController.Active = true;
    }

    /// <summary>
    /// Reloads by the build index of the scene named "Game".
    /// </summary>
    public void ReloadButton()
    {
        SceneManager.LoadScene(SceneManager.GetSceneByName("Game").buildIndex);
    }

    /// <summary>
    /// Lifts the pause before switching straight to the main menu.
    /// </summary>
    public void MenuButton()
    {
        PauseManager.SetPause(false);
        SceneLoader.SwitchToScene(Scenes.MainMenu, TransitionMethod.Immediately);
    }

    #region Speedometer

    public void ShowSpeedometer()
    {
        speedometerBackImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Taxi uses arrow and glass 1, Police uses 3, and any other type uses 2. The chosen arrow
    /// becomes the needle the coroutine rotates.
    /// </summary>
    public void UpdateSpeedometer(CarController.CarType carType)
    {
        if (carType == CarController.CarType.Taxi)
        {
            speedometerBackImage.sprite = taxiSpeedometerBackSprite;

            arrow1Object.gameObject.SetActive(true);
            arrow2Object.gameObject.SetActive(false);
            arrow3Object.gameObject.SetActive(false);

            glass1Object.gameObject.SetActive(true);
            glass2Object.gameObject.SetActive(false);
            glass3Object.gameObject.SetActive(false);

            speedometerArrow = arrow1Object.GetComponent<RectTransform>();
        }
        else if (carType == CarController.CarType.Police)
        {
            speedometerBackImage.sprite = policeSpeedometerBackSprite;

            arrow1Object.gameObject.SetActive(false);
            arrow2Object.gameObject.SetActive(false);
            arrow3Object.gameObject.SetActive(true);

            glass1Object.gameObject.SetActive(false);
            glass2Object.gameObject.SetActive(false);
            glass3Object.gameObject.SetActive(true);

            speedometerArrow = arrow3Object.GetComponent<RectTransform>();
        }
        else
        {
            speedometerBackImage.sprite = firefightSpeedometerBackSprite;
            arrow1Object.gameObject.SetActive(false);
            arrow2Object.gameObject.SetActive(true);
            arrow3Object.gameObject.SetActive(false);

            glass1Object.gameObject.SetActive(false);
            glass2Object.gameObject.SetActive(true);
            glass3Object.gameObject.SetActive(false);

            speedometerArrow = arrow2Object.GetComponent<RectTransform>();
        }
    }

    public void HideSpeedometer()
    {
        speedometerBackImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called from Start; the flag prevents a second loop.
    /// </summary>
    private void ActivateSpeedometer()
    {
        if (!isSpeedometerActive)
            StartCoroutine(SpeedometerUpdateCoroutine());
    }

    private void DisableSpeedometer()
    {
        isSpeedometerActive = false;
    }

    /// <summary>
    /// The needle angle is Lerp(118, -118, movingCoef / (1 + boost)). With movingCoef 0.5 and no
    /// boost the angle is 0; with 1.2 and boost 0.5 the fraction is 0.8 and the angle is -70.8.
    /// Mathf.Lerp clamps the fraction, so the needle stops at -118. The needle is only written when
    /// the coefficient changes.
    /// </summary>
    private IEnumerator SpeedometerUpdateCoroutine()
    {
        isSpeedometerActive = true;

        while (isSpeedometerActive)
        {
            var movingCoef = CarController.instance.movingCoef;

            if (prevMovingSpeedCoef != movingCoef)
            {
                var speedFraction = movingCoef / (1 + CarController.instance.CurrentMaxSpeedBoost);
                speedometerArrow.eulerAngles = new Vector3(0, 0, Mathf.Lerp(118, -118, speedFraction));
                prevMovingSpeedCoef = movingCoef;
            }

            yield return new WaitForSeconds(speedometerUpdateTime);
        }
    }
    #endregion

    #region Progress Bar

    /// <summary>
    /// Smoothed distance written by the police coroutine; it starts at 0.
    /// </summary>
    private float progressBarCurrentState;

    public void ResetProgressBar()
    {
    }

    /// <summary>
    /// Starts the loop only during a Police mission and only if it is not already running.
    /// </summary>
    public void ActivateProgressBar()
    {
        if (!isProgressBarActive && MissionsController.CurrentMission == Mission.Police)
        {
            StartCoroutine(ProgressBarPoliceUpdateCoroutine());
        }
    }

    public void DisableProgressBar()
    {
        isProgressBarActive = false;
        ResetProgressBar();
    }

    /// <summary>
    /// During the two chasing states, the stored value moves 30% toward the criminal's distance
    /// each tick, so from 0 toward 10 it goes 3, then 5.1. A distance of -1 skips that tick.
    /// </summary>
    private IEnumerator ProgressBarPoliceUpdateCoroutine()
    {
        isProgressBarActive = true;

        while (isProgressBarActive)
        {
            MissionsController.State currentState = MissionsController.CurrentState;

            if (currentState == MissionsController.State.PoliceCatchACriminalChasing
                || currentState == MissionsController.State.PoliceCatchACriminalHighwayCatching)
            {
                float distanceToPlayer = CriminalsAutopilot.instance.distanceToPlayerState;

                if (distanceToPlayer != -1)
                {
                    progressBarCurrentState = Mathf.Lerp(progressBarCurrentState, distanceToPlayer, 0.3f);
                }
            }

            yield return new WaitForSeconds(speedometerUpdateTime);
        }
    }
    #endregion

    #region Timer panel

    /// <summary>
    /// Acts only while the timer panel is hidden, so repeated calls do not clear the text or replay
    /// the punch. It sits lower for police money gathering during a chase, and uses the taxi sprite
    /// only for taxi missions.
    /// </summary>
    public void ShowTimerPanel()
    {
        if (!timerPanel.activeSelf)
        {
            timerPanel.gameObject.SetActive(true);
            timerText.color = new Color(1, 1, 1, 1);
            timerText.text = string.Empty;

            if (MissionsController.CurrentMission == Mission.Police
                 && MissionsController.CurrentPoliceMissionType == MissionsController.PoliceMissionType.MoneyGathering
                 && MissionsController.CurrentState == MissionsController.State.PoliceCatchACriminalChasing)
            {
                timerPanel.transform.localPosition = new Vector3(-187, -543);
            }
            else
            {
                timerPanel.transform.localPosition = new Vector3(-187, -390);
            }

            timerPanel.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.5f, 1);

            timerPanelImage.sprite = MissionsController.CurrentMission == Mission.Taxi ? taxiMissionTimerSprite : criminalCarTimerSprite;
            timerPanelImage.color = Color.white;
        }
    }

    public void HideTimerPanel()
    {
        timerPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// 125 s shows "2:05"; minutes are not wrapped, so 3700 s shows "61:40".
    /// </summary>
    public void UpdateTimerPanel(int seconds)
    {
        timerText.text = string.Format("{0:D1}:{1:D2}", seconds / 60, seconds % 60);
    }
    #endregion

    #region Transitions

    /// <summary>
    /// Runs the fade on this component, so it stops if this object is disabled.
    /// </summary>
    public void FadeTransition(float duration, Action OnFadeStart = null, Action OnFadeTop = null, Action OnFadeFinish = null)
    {
        StartCoroutine(FadeTransitionCoroutine(duration, OnFadeStart, OnFadeTop, OnFadeFinish));
    }

    /// <summary>
    /// Each half takes duration / 2; with 1 s, the fader reaches full opacity after 0.5 s,
    /// OnFadeTop runs, and it clears 0.5 s later. The waits use each tween's Duration, so the
    /// callbacks line up with the ends of the tweens.
    /// </summary>
    private IEnumerator FadeTransitionCoroutine(float duration, Action OnFadeStart = null, Action OnFadeTop = null, Action OnFadeFinish = null)
    {
        _fader.gameObject.SetActive(true);

        float halfDuration = duration / 2;

        if (OnFadeStart != null)
        {
            OnFadeStart();
        }

        yield return new WaitForSeconds(_fader.DOFade(1, halfDuration).SetEase(Ease.Linear).Duration());

        if (OnFadeTop != null)
        {
            OnFadeTop();
        }

        yield return new WaitForSeconds(_fader.DOFade(0, halfDuration).SetEase(Ease.Linear).Duration());

        if (OnFadeFinish != null)
        {
            OnFadeFinish();
        }

        _fader.gameObject.SetActive(false);
    }

    public void UpdateMissionsPanel()
    {
        foreach (CarPanel panel in _missionsPanelsList)
        {
            panel.UpdateUI();
        }
    }

    /// <summary>
    /// Runs the callback after a scaled-time delay; null is allowed.
    /// </summary>
    IEnumerator Waiter(float timeToWait, Action OnWaitEnd)
    {
        yield return new WaitForSeconds(timeToWait);

        if (OnWaitEnd != null)
        {
            OnWaitEnd();
        }
    }
    #endregion

    /// <summary>
    /// Tweens added here are killed by the next call to show or hide the buttons.
    /// </summary>
    public void AddUIAnimation(Tween tweenToAdd)
    {
        missionsPanelsAnimationsList.Add(tweenToAdd);
    }

    /// <summary>
    /// Shrinks child 2, then child 1 after 0.07 s, each over 0.2 s with InBack. A child 2 larger
    /// than 1, for example during a highlight, is snapped back to 1 first. The delayed call is kept
    /// in the list so that a later call can kill it before child 1 starts shrinking.
    /// </summary>
    public void HideMissionsButtons()
    {
        if (missionsIndicatorsPanel.activeSelf)
        {
            if (missionsPanelsAnimationsList.Count > 0)
            {
                foreach (var anim in missionsPanelsAnimationsList)
                {
                    if (anim.IsActive())
                        anim.Kill();
                }

                missionsPanelsAnimationsList.Clear();
            }

            var lastMissionPanelTransform = missionsButtonsPanel.GetChild(2);

            if (lastMissionPanelTransform.localScale != Vector3.zero)
            {
                if (lastMissionPanelTransform.localScale.x > 1)
                {
                    lastMissionPanelTransform.localScale = Vector3.one;
                }

                missionsPanelsAnimationsList.Add(lastMissionPanelTransform.DOScale(0, 0.2f).SetEase(Ease.InBack));
            }

            Tween tween = DOVirtual.DelayedCall(0.07f, () =>
            {
                var secondMissionPanelTransform = missionsButtonsPanel.GetChild(1);

                if (secondMissionPanelTransform.localScale != Vector3.zero)
                {
                    missionsPanelsAnimationsList.Add(secondMissionPanelTransform.DOScale(0, 0.2f).SetEase(Ease.InBack));
                }
            });

            missionsPanelsAnimationsList.Add(tween);
        }
    }

    /// <summary>
    /// Grows child 1, then child 2 after 0.07 s, each over 0.2 s with OutBack. onButtonsShown runs
    /// when child 2 finishes, or inside the delayed call if child 2 is already at full size. If a
    /// later show or hide call kills the delayed call, or if the panel is inactive, the callback
    /// never runs.
    /// </summary>
    public void ShowMissionsButtons(Action onButtonsShown = null)
    {
        if (missionsIndicatorsPanel.activeSelf)
        {
            if (missionsPanelsAnimationsList.Count > 0)
            {
                foreach (var anim in missionsPanelsAnimationsList)
                {
                    if (anim.IsActive())
                        anim.Kill();
                }

                missionsPanelsAnimationsList.Clear();
            }

            var secondMissionPanelTransform = missionsButtonsPanel.GetChild(1);

            if (secondMissionPanelTransform.localScale != Vector3.one)
            {
                missionsPanelsAnimationsList.Add(secondMissionPanelTransform.DOScale(1, 0.2f).SetEase(Ease.OutBack));
            }

            Tween tween = DOVirtual.DelayedCall(0.07f, () =>
            {
                var lastMissionPanelTransform = missionsButtonsPanel.GetChild(2);

                if (lastMissionPanelTransform.localScale != Vector3.one)
                {
                    missionsPanelsAnimationsList.Add(lastMissionPanelTransform.DOScale(1, 0.2f).SetEase(Ease.OutBack).OnComplete(() =>
                    {
                        if (onButtonsShown != null)
                            onButtonsShown();
                    }));
                }
                else
                {
                    if (onButtonsShown != null)
                        onButtonsShown();
                }
            });

            missionsPanelsAnimationsList.Add(tween);
        }
    }
}
