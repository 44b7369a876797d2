/*
 * Acts as a singleton front end over the MenuStack on the same GameObject: it builds menus from
 * prefabs by name, forwards stack operations, and gates input during transitions. Push, Pop and
 * PopUntil mark a transition and disable input before the stack starts. The OnFinishedTransition
 * handler hooked up in Init turns both back on. Input is applied by switching the menu camera on
 * or off, combining this class's own flag with popup state. A second background texture can also
 * be cross-faded over the base background.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent( typeof( MenuStack ) )]
public class MenuSystem : MonoSingleton<MenuSystem>
{    
    [SerializeField] UICamera menuCamera;
    [SerializeField] GameObject background;
    [SerializeField] UITexture backgroundTwo; //The texture that may or may not fade on top of background

    MenuStack menuStack; 
    /// <summary>
    /// True from the start of a Push or Pop until the stack reports a finished transition.
    /// </summary>
    bool isTransitioning = false; 

    bool m_inputEnabled = true; 

    protected override void Init()
    {
        menuStack = GetComponent<MenuStack>(); 
        menuStack.onFinishedTransition += OnFinishedTransition;

        // Starts hidden. MenuStack.Push activates this same GameObject when the first menu
        // arrives.
        gameObject.SetActive( false );

        UpdateInputEnabledState();
        
        if( backgroundTwo != null )
        {
            // The overlay starts fully transparent and inactive, so the first ChangeBackground
            // fades it in from zero.
            backgroundTwo.alpha = 0f; 
            backgroundTwo.gameObject.SetActive( false ); 
        }
    }

    public void RestoreBackground()
    {
        ChangeBackground( null ); 
    }

    /// <summary>
    /// A texture fades the overlay in over the base background, and null fades it back out. Returns
    /// false when either background is not assigned.
    /// </summary>
    public bool ChangeBackground( Texture2D texture )
    {
        if( background == null || backgroundTwo == null )
        {
            return false;
        }
        
        float prevAlpha = backgroundTwo.alpha;
        float nextAlpha;


        if( texture != null )
        {
            nextAlpha = 1f;

            backgroundTwo.mainTexture = texture;

            UIStretch backgroundTexStretch = backgroundTwo.GetComponent<UIStretch>();
            backgroundTexStretch.initialSize = new Vector2( texture.width, texture.height ); 
			 
			backgroundTwo.gameObject.SetActive( true ); 
        }
        else
        {
            nextAlpha = 0f; 
        }

        // The base background is shown before the fade so it is visible beneath a fading overlay.
        background.gameObject.SetActive( true ); 

        EventDelegate del = new EventDelegate 
        (
            delegate()  
            { 
                // When the fade ends, a fully faded-out overlay is hidden, and a visible overlay
                // hides the base background instead.
                if( backgroundTwo.alpha <= 0.0f )
                {
                    backgroundTwo.gameObject.SetActive( false); 
                }
                else
                {
                    background.gameObject.SetActive( false );  
                }
            }
        ); 

        // Duration scales with the alpha change. A full 0 to 1 fade takes 0.75 seconds, and a fade
        // from 0.4 to 1 takes 0.45.
        float animTime = Mathf.Abs( nextAlpha - prevAlpha );
        animTime *= 0.75f; 

        TweenAlpha tween = TweenAlpha.Begin( backgroundTwo.gameObject, animTime, nextAlpha ); 
        // Handlers from an earlier fade are cleared, so only this fade's handler runs.
        tween.onFinished.Clear();
        if( tween.enabled )
        {
            tween.onFinished.Add( del ); 
        }
        else
        {
            // If the tween is already disabled, the handler runs at once instead of waiting on it.
            del.Execute(); 
        }

        return true; 
    }

    public MenuStack.OnBecomeEmptyDelegate onBecomeEmptyDelegate
    {
        get { return menuStack.onBecomeEmptyDelegate; }
        set { menuStack.onBecomeEmptyDelegate = value; }
    }

    public int Count
    {
        get { return menuStack.Count; }
    }

    public T CreateMenu<T>() where T:Menu
    {
        // Uses the type's name as the prefab name.
        return CreateMenu<T>(  typeof( T ).Name, null ); 
    }

    /// <summary>
    /// A null addBackButton keeps the prefab's own setting. The prefab must carry a T component.
    /// </summary>
    public T CreateMenu<T>(string name, bool? addBackButton = null) where T : Menu
    {
        var prefab = GameResources.LoadPrefab(name);
        var newMenu = Instantiate(prefab) as GameObject;
        newMenu.name = prefab.name;
        var newMenuComponent = newMenu.GetComponent<T>();
        
        if(addBackButton != null)
        {
            newMenuComponent.addBackButton = (bool)addBackButton;
        }

        if(newMenuComponent.addBackButton)
        {
            var backBtnPrefab = GameResources.LoadPrefab("Back");

            var backButton = Instantiate(backBtnPrefab) as GameObject;
            backButton.name = backBtnPrefab.name;
            // The back button is parented directly under the new menu.
            backButton.transform.parent = newMenuComponent.transform;
        }
        return newMenuComponent;
    }

    public void Push( List<string> names )
    {
        Push( names.ToArray() ); 
    }

    public void Push( params string[] names )
    {
        Push( null, names ); 
    }

    public void Push(Action<Menu> onPushFinished, params string[] names)
    {
        Menu[] newMenu = new Menu[ names.Length ]; 

        for( int menu = 0; menu < names.Length; menu++ )
        {
            // Each name is instantiated as a plain Menu.
            newMenu[ menu ] = CreateMenu<Menu>( names[ menu ] );
        }

        Push( onPushFinished, newMenu ); 
    }

    public void Push( List<Menu> menus )
    {
        Push( menus.ToArray() ); 
    }

    public void Push( params Menu[] menus )
    {
        Push( null , menus ); 
    }

    public void Push(Action<Menu> onPushFinished, params Menu[] menus)
    {
        Debug.Log("____MENU SYSTEM____  PushMenu Start");
        
        // Input stays off until the stack reports the transition finished.
        isTransitioning = true;
        inputEnabled = false; 

        menuStack.Push( onPushFinished, menus ); 
        Debug.Log("____MENU SYSTEM____  PushMenu End");
    }

    //Need this version for autoPop, since we can't /add/ to the onFinished delegate without getting rid of the popup menus onFinished which
    //tells the popup system to move onto the next popup. (We need MenuSystem.Pop() to finish before the onFinished is run since we're popping in another menu with the popup info). 
    public void Pop( Action<Menu> onPopFinished = null )
    {
        isTransitioning = true;
        inputEnabled = false; 

        menuStack.Pop( onPopFinished ); 
    }


    public bool PopUntil<UntilThisMenu>(Action<Menu> onFinished = null) where UntilThisMenu : Menu
    {
        int menusPopped = 0;
        // These are saved so that, for example, a target already on top (menusPopped of 0) leaves
        // both flags as they were.
        bool wasTransitioning = isTransitioning;
        bool wasInputEnabled = inputEnabled;
        // Set before the stack pop, since a pop without animation finishes synchronously.
        isTransitioning = true;
        inputEnabled = false;
        bool success = menuStack.PopUntil<UntilThisMenu>(out menusPopped, onFinished);
        // With nothing popped no transition runs and no completion would re-enable input, so the
        // flags are restored.
        if(!(success && menusPopped > 0))
        {
            isTransitioning = wasTransitioning;
            inputEnabled = wasInputEnabled;
        }
        return success;
    }

    public Menu Peek()
    {
        return menuStack.Peek(); 
    }

    public bool IsEmpty()
    {
        return menuStack.IsEmpty();
    }

    public void Collapse()
    {
        menuStack.Collapse();  
    }

    public void Insert( Menu menu, int stackPosition )
    {
        menuStack.Insert( menu, stackPosition );  
    }

    public void Remove<T>() where T:Menu
    {
        menuStack.Remove<T>(); 
    }

    /// <summary>
    /// Runs after every stack transition, including each pop started by PopUntil, so the first one
    /// to finish turns input back on.
    /// </summary>
    void OnFinishedTransition()
    {
        inputEnabled = true; 
        isTransitioning = false; 
    }

    public bool inputEnabled
    {
        get
        { 
            return m_inputEnabled; 
        }

        set
        { 
            // The setter reapplies the camera state right away.
            m_inputEnabled = value;

            UpdateInputEnabledState(); 
        }
    }

    public bool IsTransitioning()
    {
        return isTransitioning;
    }

    public bool IsActive()
    {
        return gameObject.activeSelf;
    }

    public void UpdateInputEnabledState()
    {
        // The menu camera is enabled only when this flag is on, no popup is active and MasterInput
        // does not block all input. This is re-evaluated only when the method is called.
        bool shouldEnable = m_inputEnabled && !MonoSingleton<PopupSystem>.instance.IsActive() && !MasterInput.popupBlocksAllInput; 

        menuCamera.enabled = shouldEnable;
    }

    public List<StashedMenu> GetStashedMenus()
    {
        MenuStackStash stash = MenuStackStash.GetStash(menuStack.stashIdentifier); 

        return stash.storedMenus;
    }

    public void Stash()
    {
        menuStack.Stash();
    }

    public void StashPop()
    {
        menuStack.PopStash(); 
    }

    /// <summary>
    /// This should only be called when initializing the menu manager, while the main menu is in transevrit /after awake is called/ but before the menu is done transitioning 
    /// </summary>
    public void StartWithFirstChildMenu()
    {

        // Scans the anchor's children tagged "Menu". The first active one found while the stack is
        // empty is adopted, and every other tagged child is destroyed. Untagged children are left
        // alone.
        Transform menuParent = menuStack.anchor.transform; 

        for( int child = 0; child < menuParent.childCount; child++ )
        {
            Transform childObject = menuParent.GetChild( child ); 

            if( childObject.tag == "Menu" )
            {
                if( childObject.gameObject.activeSelf && menuStack.IsEmpty() )
                {
                    Menu childMenu = childObject.gameObject.GetComponent<Menu>(); 

                    menuStack.StartWithExistingMenu( childMenu ); 

                    // Reapplied because popup state may have changed since Init.
                    UpdateInputEnabledState(); 

                    Debug.Log( "Starts with " +  childObject.gameObject ); 
                }
                else
                {
                    Destroy( childObject.gameObject );
                }
            }
        }
    }
}
