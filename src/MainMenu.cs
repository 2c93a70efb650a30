/*
 * Settings panel that binds sliders and toggles to the AppSettings object held by SaveManager,
 * applies changes live to the character handed to Initialize, and writes the settings to disk when
 * the panel is destroyed. Start fills each control from the settings before adding its listener,
 * so setting the initial values does not run the handlers. Buttons close the panel, cycle the
 * character's animation state, open the timer or credit widget, or shut down. Start needs
 * newVersion and versionText assigned; every other control is optional and skipped when null.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MainMenu : MonoBehaviour
{
    [SerializeField] private Slider scaleSlider;         
    [SerializeField] private Slider volumeSlider;
    [SerializeField] private Toggle idleVoiceToggle;
    [SerializeField] private Toggle signalVoiceToggle;
    [SerializeField] private Toggle mouseFollowToggle;
    [SerializeField] private Toggle randomVideoToggle;
    [SerializeField] private Toggle shadowToggle;
    [SerializeField] private Toggle moveAnimationToggle;
    [SerializeField] private TextMeshProUGUI animationStateText;
    [SerializeField] private TextMeshProUGUI versionText;
    [SerializeField] private GameObject newVersion;
    [SerializeField] private GameObject creditWidget; 
    [SerializeField] private string[] animationStateName;

    /// <summary>
    /// Null until Initialize runs; each handler that touches the character checks it first.
    /// </summary>
    private Character character;
    private AppSettings settings;
    /// <summary>
    /// The one credit widget this menu created; while it is set, OnCreditButton makes no second
    /// one, and OnDestroy removes it along with the menu.
    /// </summary>
    private GameObject creditInstance;

    void Start()
    {
        // This is the same object SaveManager holds, so toggle edits change its settings
        // immediately, before any save.
        settings = SaveManager.instance.settings;

        if (scaleSlider != null)
        {
            // The slider range matches the clamp SaveManager applies on load, 0.5 to 1.2, so a
            // loaded scale always fits the slider.
            scaleSlider.minValue = SaveManager.instance.minScale;
            scaleSlider.maxValue = SaveManager.instance.maxScale;
            scaleSlider.value = settings.scale;
            scaleSlider.onValueChanged.AddListener(OnScaleSliderChanged); // 値が変わったら呼ぶ
        }

        if (volumeSlider != null)
        {
            volumeSlider.value = settings.volume;
            volumeSlider.onValueChanged.AddListener(OnVolumeSliderChanged);
        }

        if (idleVoiceToggle != null)
        {
            idleVoiceToggle.isOn = settings.idleVoiceEnabled;
            idleVoiceToggle.onValueChanged.AddListener(value =>
            {
                settings.idleVoiceEnabled = value;
            });
        }

        if (moveAnimationToggle != null)
        {
            moveAnimationToggle.isOn = settings.moveAnimationEnabled;
            moveAnimationToggle.onValueChanged.AddListener(value =>
            {
                settings.moveAnimationEnabled = value;
            });
        }

        if (signalVoiceToggle != null)
        {
            signalVoiceToggle.isOn = settings.signalVoiceEnabled;
            signalVoiceToggle.onValueChanged.AddListener(value =>
            {
                settings.signalVoiceEnabled = value;
            });
        }

        if (mouseFollowToggle != null)
        {
            mouseFollowToggle.isOn = settings.mouseFollowEnabled;
            mouseFollowToggle.onValueChanged.AddListener(value =>
            {
                settings.mouseFollowEnabled = value;
            });
        }

        if (randomVideoToggle != null)
        {
            randomVideoToggle.isOn = settings.randomVideoEnabled;
            randomVideoToggle.onValueChanged.AddListener(value =>
            {
                settings.randomVideoEnabled = value;
            });
        }

        if (shadowToggle != null)
        {
            shadowToggle.isOn = settings.shadowEnabled;
            shadowToggle.onValueChanged.AddListener(value =>
            {
                settings.shadowEnabled = value;

                if (character != null)
                {
                    character.EnableShadow(value);
                }
            });
        }

        // The badge shows on any difference between the two strings, not only when the server's is
        // newer.
        var serverVersion = DownloadManager.instance.serverVersion;
        var clientVersion = Application.version;

        newVersion.SetActive(clientVersion != serverVersion);

        versionText.SetText(clientVersion);
    }

    private void OnDestroy()
    {
        // Every change made in the panel reaches disk only here, whether the menu is closed, shut
        // down, or left for the timer.
        SaveManager.instance.SaveSettings(settings);

        if (creditInstance != null)
        {
            Destroy(creditInstance);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Initialize(Character in_character)
    {
        character = in_character;

        if (animationStateText != null && character != null)
        {
            // The enum value is used as an array index, so animationStateName needs an entry for
            // each state below Max.
            animationStateText.SetText(animationStateName[(int)character.animationState]);
        }
    }

    public void OnCloseButton()
    {
        Destroy(gameObject);
    }

    public void OnShutdownButton()
    {
        if (character != null)
        {
            // With a character, the menu only closes and shutdown is left to the character;
            // without one, the app quits at once.
            character.PlayShutdownAnimation();

            Destroy(gameObject);
        }
        else
        {
            Application.Quit();
        }
    }


    public void OnHomePageButton()
    {
        Application.OpenURL("https://homepage.example/public/");
    }

    public void OnTwitterButton()
    {
        Application.OpenURL("https://x.com/sample_creator");
    }

    public void OnCreditButton()
    {
        // Creditオブジェクトを生成
        if (creditWidget != null && creditInstance == null)
        {
            creditInstance = Instantiate(creditWidget);
            // Passing false keeps the widget's local layout values, so it is placed inside the
            // menu rather than keeping a world position.
            creditInstance.transform.SetParent(transform, false);
        }
    }

    public void OnStateChangeButton()
    {
        if (character != null)
        {
            // Cycles through the states: stepping past the last state reaches Max, which wraps
            // back to Stand.
            var newState = character.animationState + 1;
            
            if (newState >= AnimationState.Max)
            {
                newState = AnimationState.Stand;
            }

            character.ChangeMotionState(newState, true);

            if (animationStateText != null)
            {
                animationStateText.SetText(animationStateName[(int)newState]);
            }

            // Stored so the chosen state is saved when the menu is destroyed.
            settings.animationState = newState;
        }
    }

    public void OnTimerButton()
    {
        if (character != null)
        {
            character.CreateTimerWidget();
        }

        // The menu closes whether or not a timer was created.
        OnCloseButton();
    }

    /// <summary>
    /// Without a character, neither the scale nor the setting changes, so the slider can drift from
    /// the saved value.
    /// </summary>
    private void OnScaleSliderChanged(float value)
    {
        if (character != null)
        {
            // Uniform scale, e.g. 0.8 gives (0.8, 0.8, 0.8).
            character.transform.localScale = Vector3.one * value;
            settings.scale = value;
        }
    }
    
    private void OnVolumeSliderChanged(float value)
    {
        if (character != null)
        {
            // Only an AudioSource on the character's own object is adjusted; if there is none,
            // just the setting is updated.
            var audioSource = character.GetComponent<AudioSource>();

            if (audioSource != null)
            {
                audioSource.volume = value;
            }

            settings.volume = value;
        }
    }
}
