using System;
using Drasania.Net;

/// <summary>
/// A collection of classes that ease the proccess of mutating menu entries if they're listed in
/// MC's 'events'. 
/// Could be useful since deeply nested menu items or sufficiently obscured elements make it extremely
/// hard to know what the hell is happening
/// 
///  A) EventMenuHelper.Restorable is an abstract class implementing a Polling task. you'll have to define two things:
///  1) LoadEvent: does task when matching event is found on course
///  2) Restore: does task when event has been removed
///  
/// B) Example tasks are encapsulated further into derivatives, 
///  1) EventMenuHelper.SpriteRestore : Swaps a sprite with an (atlas, spritename)
///  2) EventMenuHelper.ButtonRestore : Swaps both normal and press sprite of a UIButton
/// </summary>
public static class EventMenuHelper {

    /// <summary>
    /// Poll alternates between loaded and restored, so each callback fires once per transition; a
    /// raised updateCount reloads an event already loaded.
    /// </summary>
    public class Restorable : Pollable {
        public bool hasLoadedEvent { get; private set; }
        public bool hasRestored { get; private set; }

        protected CachedEvent cachedEvent;
        private int lastSeenUpdateCount;

        private Action onEventLoaded, onRestore;

        public Restorable(CachedEvent cachedEvent,
                          Action onEventLoaded, Action onRestore) {
            this.cachedEvent = cachedEvent;

            this.onEventLoaded = onEventLoaded;
            this.onRestore = onRestore;
        }

        /// <summary>
        /// Both checks run in the same call, so a load can be followed at once by a restore when
        /// the event already reports it no longer exists.
        /// </summary>
        public void Poll() {
            // When cachedEvent is newly discovered on course
            bool freshlySince = cachedEvent != null && cachedEvent.updateCount > lastSeenUpdateCount;

            // If not already loaded or newly received the cachedEvent
            if ((!hasLoadedEvent || freshlySince) && this.ShouldLoadEvent() ) {
                // cachedEvent is non-null here only because the base ShouldLoadEvent demands it;
                // an override returning true without an event would fail on this read.
                lastSeenUpdateCount = cachedEvent.updateCount;

                hasLoadedEvent = true;
                hasRestored = false;
                // See if should change into eventSprite
                LoadEvent();
                // see if proper callback is registered and execute
                if (onEventLoaded != null) {
                    onEventLoaded();
                }
            }

            // If Restore needed
            if (hasLoadedEvent && !hasRestored && ShouldRestore()) {
                lastSeenUpdateCount = cachedEvent.updateCount;

                hasLoadedEvent = false;
                hasRestored = true;

                Restore();

                if (onRestore != null) {
                    onRestore();
                }
            }
        }

        protected virtual void LoadEvent() {  }
        protected virtual void Restore() { }

        #region Condition for loading or restoring
        /// <summary>
        /// All three must hold: an event, its item, and its data fully loaded by the event manager.
        /// </summary>
        protected virtual bool ShouldLoadEvent() {
            EventManager manager = MonoSingleton<TurboNet>.instance.eventManager;
            // if cachedEvent and all of its data are loaded
            if (cachedEvent != null && cachedEvent.HasItem() && manager.IsAllEventDataLoaded(cachedEvent.Get()) ) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An item whose exists flag is false counts as removed.
        /// </summary>
        protected virtual bool ShouldRestore() {
            // if cachedEvent no longer exists
            if (cachedEvent == null || !cachedEvent.HasItem() || !cachedEvent.Get().exists) {
                return true;
            }
            return false;
        }
        #endregion

    }

    /// <summary>
    /// Atlas, name and size are backed up when constructed, and Restore returns to exactly that
    /// state, so changes made to the sprite in between are lost.
    /// </summary>
    public class SpriteRestore : Restorable {
        // Reference
        protected UISprite sprite;
        // Backup
        protected UIAtlas originalAtlas;
        protected string originalSpriteName;
        protected int originalWidth, originalHeight;

        protected string eventSpriteName;

        public SpriteRestore(CachedEvent cachedEvent, UISprite sprite,
                             string eventSpriteName, 
                             Action onEventLoaded = null, Action onRestore = null) : base(cachedEvent, onEventLoaded, onRestore) {

            originalAtlas = sprite.atlas;
            originalWidth = sprite.width;
            originalHeight = sprite.height;
            this.sprite = sprite;
            originalSpriteName = sprite.spriteName;
            this.eventSpriteName = eventSpriteName;
        }

        protected override void LoadEvent() {
            // Get atlas from cachedEvent
            EventManager manager = MonoSingleton<TurboNet>.instance.eventManager;
            UIAtlas eventAtlas = manager.GetAtlas(cachedEvent.Get());

            UISpriteData spriteData = eventAtlas.GetSprite(eventSpriteName);
            // A missing sprite leaves the widget unchanged, yet Poll still marks the event loaded
            // and runs onEventLoaded.
            if (spriteData == null) {
                return;
            }

            // Replace the atlas and sprite name with one from the event
            sprite.atlas = eventAtlas;
            sprite.spriteName = eventSpriteName;

            // Adjust width to preserve aspect ration
            float aspectRatio = (float)spriteData.width / spriteData.height;
            // The aspect lock is freed first so that setting width does not also resize height.
            sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            // Width follows the event art's shape: 120x60 art on a 40-high widget gives width 80.
            // Convert rounds rather than truncates.
            sprite.width = Convert.ToInt32(sprite.height * aspectRatio);
        }

        protected override void Restore() {
            sprite.atlas = originalAtlas;
            sprite.spriteName = originalSpriteName;
            sprite.width = originalWidth;
            sprite.height = originalHeight;
        }
    }

    /// <summary>
    /// Also swaps the button's state sprites; the widget itself is handled by the base class
    /// through button.sprite.
    /// </summary>
    public class ButtonRestore : SpriteRestore {
        public UIButton button;
        public string originalUpSpriteName;
        public string originalDownSpriteName;
        public string eventUpSpriteName;
        public string eventDownSpriteName;

        public ButtonRestore(CachedEvent cachedEvent, UIButton button,
                             string eventUpSpriteName, string eventDownSpriteName,
                             Action onEventLoaded = null, Action onRestore = null) : base(cachedEvent, button.sprite, eventUpSpriteName, onEventLoaded, onRestore) {
            this.button = button;
            originalUpSpriteName = button.normalSprite;
            originalDownSpriteName = button.pressedSprite;

            this.eventUpSpriteName = eventUpSpriteName;
            this.eventDownSpriteName = eventDownSpriteName;
        }

        protected override void LoadEvent() {
            EventManager manager = MonoSingleton<TurboNet>.instance.eventManager;
            UIAtlas eventAtlas = manager.GetAtlas(cachedEvent.Get());

            UISpriteData upSpriteData = eventAtlas.GetSprite(eventUpSpriteName);
            UISpriteData downSpriteData = eventAtlas.GetSprite(eventDownSpriteName);
            // Both sprites are checked before anything changes, so the button is never left with
            // only one swapped.
            if (upSpriteData == null || downSpriteData == null) {
                return;
            }

            // Handles adjustment in width
            base.LoadEvent();

            button.normalSprite = eventUpSpriteName;
            // Hover and disabled reuse the up sprite, and Restore sets them to the original up
            // sprite rather than to their own former values.
            button.hoverSprite = eventUpSpriteName;
            button.disabledSprite = eventUpSpriteName;
            button.pressedSprite = eventDownSpriteName;
        }

        protected override void Restore() {
            base.Restore();

            button.normalSprite = originalUpSpriteName;
            button.hoverSprite = originalUpSpriteName;
            button.disabledSprite = originalUpSpriteName;
            button.pressedSprite = originalDownSpriteName;
        }
    }


}
