/*
 * Countdown timer panel: plus and minus set whole minutes from 1 to 99, holding either repeats it,
 * and start counts down in unscaled time, then asks the character to play its timer voice.
 * Initialize must run first, since it wires every button and attaches the LongPressHandler
 * components that drive holding. While running, the minute buttons are hidden and Update skips the
 * hold logic.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimerWindow : MonoBehaviour
{
    private int setMinutes = 5;
    [SerializeField] private Button plusButton;
    [SerializeField] private Button minusButton;
    [SerializeField] private Button startButton;
    [SerializeField] private Button stopButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private TextMeshProUGUI timerText;
    private Character character;
    private float endTime;
    private bool isRunning = false;

    private bool isPlusHeld;
    private bool isMinusHeld;
    private float plusHoldTimer;
    private float minusHoldTimer;
    /// <summary>
    /// With 0.1 s, a held button steps about ten times per second.
    /// </summary>
    private float holdInterval = 0.1f; // 押しっぱなし間隔（秒）

    public void Initialize(Character character)
    {
        stopButton.gameObject.SetActive(false);

        this.character = character;

        timerText.text = "";
        UpdateMinuteText();

        if (plusButton != null)
        {
            plusButton.onClick.AddListener(OnPlusButton);

            var handler = plusButton.gameObject.AddComponent<LongPressHandler>();

            // Starting at -0.1, the first repeat comes after 0.2 s held and then every 0.1 s; the
            // button's click on release adds one more step.
            handler.onPointerDown += () =>
            {
                isPlusHeld = true;
                plusHoldTimer = -holdInterval; // 即反応させる
            };

            handler.onPointerUp += () => isPlusHeld = false;
        }

        if (minusButton != null)
        {
            minusButton.onClick.AddListener(OnMinusButton);

            var handler = minusButton.gameObject.AddComponent<LongPressHandler>();

            handler.onPointerDown += () =>
            {
                isMinusHeld = true;
                minusHoldTimer = -holdInterval;
            };

            handler.onPointerUp += () => isMinusHeld = false;
        }

        if (startButton != null)
        {
            startButton.onClick.AddListener(OnStartButton);
        }

        if (stopButton != null)
        {
            stopButton.onClick.AddListener(OnStopButton);
        }

        if (closeButton != null)
        {
            closeButton.onClick.AddListener(OnCloseButton);
        }
    }

    void Update()
    {
        if(!isRunning)
        {
            if (isPlusHeld)
            {
                // Unscaled time keeps the repeat rate independent of the game's time scale.
                plusHoldTimer += Time.unscaledDeltaTime;

                if (plusHoldTimer >= holdInterval)
                {
                    plusHoldTimer = 0f;
                    OnPlusButton();
                }
            }

            if (isMinusHeld)
            {
                minusHoldTimer += Time.unscaledDeltaTime;

                if (minusHoldTimer >= holdInterval)
                {
                    minusHoldTimer = 0f;
                    OnMinusButton();
                }
            }

            // Returning here means no countdown or display update while idle.
            return;
        }

        float now = Time.unscaledTime;

        if (now < endTime)
        {
            float remain = endTime - now;
            // Example: 125.7 s left gives min 2 and sec 5, shown as 02:05.
            int min = Mathf.FloorToInt(remain / 60f);
            int sec = Mathf.FloorToInt(remain % 60f);

            timerText.SetText($"{min:D2}:{sec:D2}");
        }
        else
        {
            // Clearing the flag makes the voice play once; the stop button stays shown until
            // pressed, which restores the minute controls and text.
            isRunning = false;
            timerText.SetText("00:00");

            PlayTimerVoice();
        }
    }

    void OnPlusButton()
    {
        setMinutes += 1;

        // Caps at two digits so the D2 display never widens.
        if (setMinutes > 99)
        {
            setMinutes = 99;
        }

        UpdateMinuteText();
    }

    void OnMinusButton()
    {
        setMinutes -= 1;

        if (setMinutes < 1)
        {
            setMinutes = 1;
        }

        UpdateMinuteText();
    }

    void UpdateMinuteText()
    {
        timerText.SetText($"{setMinutes:D2}:00");
    }

    void OnStartButton()
    {
        stopButton.gameObject.SetActive(true);
        startButton.gameObject.SetActive(false);
        plusButton.gameObject.SetActive(false);
        minusButton.gameObject.SetActive(false);

        // endTime is an absolute time: 5 minutes started at 100 s ends at 400 s.
        endTime = Time.unscaledTime + (setMinutes * 60f);
        isRunning = true;
    }

    void OnStopButton()
    {
        isRunning = false;
        
        stopButton.gameObject.SetActive(false);
        startButton.gameObject.SetActive(true);
        plusButton.gameObject.SetActive(true);
        minusButton.gameObject.SetActive(true);

        UpdateMinuteText();
    }

    private void OnCloseButton()
    {
        Destroy(gameObject);
    }

    void PlayTimerVoice()
    {
        if (character != null)
        {
            character.PlayTimerVoice();
        }
    }
}
