/*
 * Base menu for jam screens that can take on an event's look. A subclass picks an event with
 * GetEvent and passes it to SetupEvent. SetupEvent builds a Restorable with two steps: an apply
 * step that adds a logo sprite with a link, hides the header and info button, and sets the event
 * background, and a restore step that undoes this. Update keeps polling that Restorable while no
 * menu transition runs, and polling stops once eventPoll is null.
 */
using System;
using Drasania.Net;
using UnityEngine;

public class JamMenu : Menu
{
    [SerializeField]
    private GameObject header;

    [SerializeField]
    private GameObject infoButton;

    [SerializeField]
    private Transform eventNode;

    private GameObject eventLogo;

    protected EventMenuHelper.Restorable eventPoll;

    private bool isShowingEventLogo;

    private bool isShowingEventBackground;

    /// <summary>
    /// Returns null when the round has no event id; the current round uses the manager's cached
    /// current event instead of a lookup by id.
    /// </summary>
    protected CachedEvent GetEvent(JamRound jamRound, bool isCurrentRound)
    {
        CachedEvent result = null;
        if (!string.IsNullOrEmpty(jamRound.eventId))
        {
            EventManager eventManager = MonoSingleton<TurboNet>.instance.eventManager;
            result = ((!isCurrentRound) ? eventManager.GetEvent(jamRound.eventId) : eventManager.cachedCurrentEvent);
        }
        return result;
    }

    protected void SetupEvent(CachedEvent evnt, bool runOnlyOnce)
    {
        this.eventPoll = new EventMenuHelper.Restorable(evnt, delegate
        {
            // With runOnlyOnce, clearing eventPoll here stops Update from polling again after the
            // first apply.
            if (runOnlyOnce)
            {
                this.eventPoll = null;
            }
            EventManager eventManager = MonoSingleton<TurboNet>.instance.eventManager;
            UIAtlas atlas = eventManager.GetAtlas(evnt.Get());
            // Any existing logo is destroyed first so repeated applies do not stack logos.
            if (this.eventLogo)
            {
                UnityEngine.Object.Destroy(this.eventLogo);
                this.eventLogo = null;
            }
            if (atlas.GetSprite("jam_logo") != null)
            {
                this.eventLogo = new GameObject("EventLogo");
                this.eventLogo.layer = LayerMask.NameToLayer("Menu");
                this.eventLogo.transform.parent = this.eventNode;
                UISprite uisprite = this.eventLogo.AddComponent<UISprite>();
                uisprite.atlas = atlas;
                uisprite.spriteName = "jam_logo";
                uisprite.MakePixelPerfect();
                uisprite.depth = 5;
                uisprite.pivot = UIWidget.Pivot.TopRight;
                uisprite.width = Platform.GetMenuWidgetSize(uisprite.width);
                uisprite.height = Platform.GetMenuWidgetSize(uisprite.height);
                BoxCollider boxCollider = this.eventLogo.AddComponent<BoxCollider>();
                boxCollider.isTrigger = true;
                // With the TopRight pivot the sprite extends left and down from its origin, so the
                // collider is centred at minus half its size: a 200 by 100 sprite gives centre
                // (-100, -50) and size 200 by 100.
                boxCollider.center = new Vector2((float)(-(float)uisprite.width), (float)(-(float)uisprite.height)) * 0.5f;
                boxCollider.size = new Vector2((float)uisprite.width, (float)uisprite.height);
                string eventLogoUrl = null;
                // The link is read from the event's texts; if the key is absent it stays null and
                // clicking does nothing.
                evnt.Get().texts.TryGetValue("jam_url", out eventLogoUrl);
                UIButton uibutton = this.eventLogo.AddComponent<UIButton>();
                uibutton.defaultColor = (uibutton.disabledColor = (uibutton.hover = Color.white));
                uibutton.pressed = EventConstants.eventLogoPressedColor;
                uibutton.duration = 0f;
                uibutton.onClick.Add(new EventDelegate(delegate
                {
                    if (!string.IsNullOrEmpty(eventLogoUrl))
                    {
                        Application.OpenURL(eventLogoUrl);
                    }
                }));
                uisprite.color = Color.white;
                this.eventLogo.transform.localPosition = Vector3.zero;
                this.header.SetActive(false);
                if (this.infoButton != null)
                {
                    this.infoButton.SetActive(false);
                }
            }
            // The event background is applied whether or not the atlas holds a logo.
            MonoSingleton<MenuSystem>.instance.ChangeBackground(eventManager.GetTexture(evnt.Get(), "jam_background"));
        }, delegate
        {
            // The restore step shows the header and info button again, removes the logo and
            // restores the menu background.
            if (runOnlyOnce)
            {
                this.eventPoll = null;
            }
            this.header.SetActive(true);
            if (this.infoButton != null)
            {
                this.infoButton.SetActive(true);
            }
            if (this.eventLogo)
            {
                UnityEngine.Object.Destroy(this.eventLogo);
                this.eventLogo = null;
            }
            MonoSingleton<MenuSystem>.instance.RestoreBackground();
        });
        // Polled once right away so the event state applies without waiting for the next Update.
        this.eventPoll.Poll();
    }

    protected override void Update()
    {
        base.Update();
        if (!MonoSingleton<MenuSystem>.instance.IsTransitioning() && this.eventPoll != null)
        {
            this.eventPoll.Poll();
        }
    }
}
