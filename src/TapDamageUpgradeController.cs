/*
 * Drives a rewarded-ad button whose cooldown survives restarts. The time of the last use is saved
 * in PlayerPrefs under upgradeName. CheckAvailable runs from Start and every frame, and compares
 * that time with upgradeTimeout to either enable the button or show the time left. Consume starts
 * a new cooldown, shows the damage ad and raises OnConsume. When the app is paused with the
 * cooldown running and localNotification set, an Android notification is scheduled for the moment
 * the cooldown ends; pending ones are cancelled on every pause or resume.
 */
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TapDamageUpgradeController : MonoBehaviour
{
    public string upgradeName;
    /// <summary>
    /// Cooldown length in seconds, counted from the time Consume saved.
    /// </summary>
    public long upgradeTimeout;
    public TextMeshProUGUI timerText;
    public Button adButton;
    /// <summary>
    /// Raised by Consume right after the ad call.
    /// </summary>
    public UnityEvent OnConsume;

    /// <summary>
    /// Set once the cooldown is over or no timestamp exists, and cleared by Consume; while it is
    /// true, CheckAvailable only calls Show.
    /// </summary>
    private bool available;
    private GameManager gameManager;
    private Adsmanager adsManager;
    private long reward;

    public bool localNotification;
    public string notificationTitle;
    public string notificationMessage;

    // Use this for initialization
    void Start()
    {
        gameManager = FindObjectOfType<GameManager>();
        adsManager  = FindObjectOfType<Adsmanager>();
        
        CheckAvailable();
    }

    // Update is called once per frame
    void Update()
    {
        CheckAvailable();
    }

    public void CheckAvailable()
    {
        // Once available, each call just re-runs Show and returns, so the saved timer is read only
        // while the button is locked.
        if (!available)
        {
            Hide();
        }
        else
        {
            Show();
            return;
        }
        
        // Always false here, because the available case returned above; it makes the Show call
        // below run exactly when this call unlocks the button.
        bool wasAvailable = available;

        // A missing key means the upgrade was never consumed, so the button starts unlocked.
        string timerString = PlayerPrefs.GetString(upgradeName, string.Empty);

        // We have a saved timer.
        if (timerString != string.Empty)
        {
            // Consume writes the round-trip form, which parses in any culture; an older save in
            // the current culture's form parses too.
            System.DateTime resetDate = System.DateTime.Parse(timerString);
            
            // Elapsed time since the saved use; e.g. with upgradeTimeout 600, a use 601 seconds
            // ago unlocks the button.
            System.TimeSpan span = System.DateTime.Now - resetDate;
            
            // We have passed the cooldown.
            if (span.TotalSeconds > upgradeTimeout)
            {
                available = true;
            }
            // We are still within the cooldown.
            else
            {
                available = false;

                System.TimeSpan timeSpan = resetDate.AddSeconds(upgradeTimeout) - System.DateTime.Now;

                // From one whole hour on the label shows hours and minutes, e.g. 1h59m.
                if (timeSpan.Hours >= 1)
                {
                    timerText.text = timeSpan.Hours.ToString() + "h" + timeSpan.Minutes.ToString() + "m";
                }
                else
                {
                    // Under an hour the label shows minutes and seconds with no zero padding, e.g.
                    // 4 minutes 7 seconds left gives 4m7s.
                    timerText.text = timeSpan.Minutes.ToString() + "m" + timeSpan.Seconds.ToString() + "s";
                }
            }
        }
        // Timer is not saved, show the button.
        else
        {
            available = true;
        }

        if (available)
        {
            // Clears the countdown; Show below then writes its own label.
            timerText.text = string.Empty;
        }

        // If it was unavailable
        if (!wasAvailable && available)
        {
            Show();
        }
    }

    public void Consume()
    {
        // Cleared first so the next CheckAvailable sees the cooldown and reads the new timestamp.
        available = false;
        // Round-trip format, parsed back by CheckAvailable and OnApplicationPause.
        PlayerPrefs.SetString(upgradeName, System.DateTime.Now.ToString("o"));
        adsManager.ShowDamageAd();
        OnConsume.Invoke();
        Hide();
    }

    public void Show()
    {
        timerText.text = "Watch Ad";
        adButton.interactable = true;
    }
    
    public void Hide(bool force = false)
    {
        // Only disables the button; the label is left to CheckAvailable's countdown.
        adButton.interactable = false;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (!localNotification)
        {
            return;
        }
        
        // Cancels pending notifications from this plugin on both pause and resume, before a new
        // one may be scheduled below.
        CheckForLocalNotifications();
        
        if (pauseStatus)
        {
            // No reminder is needed when the button is already usable.
            if (available)
            {
                return;
            }

            string timerString = PlayerPrefs.GetString(upgradeName, string.Empty);

            if (timerString != string.Empty)
            {
                System.DateTime resetDate = System.DateTime.Parse(timerString);
                // Remaining cooldown, used as the notification delay so it fires when the button
                // unlocks.
                System.TimeSpan span      = resetDate.AddSeconds(upgradeTimeout) - System.DateTime.Now;

                // Random id, so each pause schedules a separate notification entry.
                Assets.SimpleAndroidNotifications.NotificationParams param = new Assets.SimpleAndroidNotifications.NotificationParams()
                {
                    Id = Random.Range(0, int.MaxValue),
                    Delay = span,
                    Title = notificationTitle,
                    Message = notificationMessage,
                    Ticker = "Ticker",
                    Sound = true,
                    Vibrate = false,
                    Light = true,
                    SmallIcon = Assets.SimpleAndroidNotifications.NotificationIcon.Event,
                    SmallIconColor = new Color(0, 0.5f, 0),
                    LargeIcon = "app_icon"
                };

                Assets.SimpleAndroidNotifications.NotificationManager.SendCustom(param);
            }
        }
    }

    void CheckForLocalNotifications()
    {
        Assets.SimpleAndroidNotifications.NotificationManager.CancelAll();
    }
}
