/*
 * Keeps a stack of Menu components parented under an anchor and runs their enter and exit
 * animations when menus are pushed or popped. Push and Pop call OnExit and OnEnter on the menus
 * involved, start animations through PlayAnimations, and wait on whichever of the outgoing and
 * incoming animations is longer before calling OnFinishedTransition and the caller's callback.
 * Cleanup for each menu (hide, show, destroy) runs separately in OnFinishedMenuAnimation when that
 * menu's own animation ends. Pop and OnFinishedTransition share lastMenuToPop, so the GameObject
 * deactivates and onBecomeEmptyDelegate fires only after the transition that emptied the stack
 * completes. Saved stacks are handed to MenuStackStash, keyed by stashIdentifier.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class MenuStack : MonoBehaviour
{
    public delegate void OnBecomeEmptyDelegate();
    public delegate void OnFinishedTransitionDelegate();

    public UIAnchor anchor;
    public string  stashIdentifier;
    [SerializeField] GameObject[] backgrounds;

    /// <summary>
    /// The top of this stack is the current menu. Menus below it stay parented under the anchor but
    /// are usually inactive.
    /// </summary>
    Stack<Menu> menuStack = new Stack<Menu>();
    /// <summary>
    /// Set only by a Pop that leaves the stack empty. Push clears it, so a push made while that
    /// last pop is still animating stops the stack from deactivating afterwards.
    /// </summary>
    Menu lastMenuToPop;

    public OnBecomeEmptyDelegate    onBecomeEmptyDelegate = null;
    /// <summary>
    /// OnFinishedTransition calls this without a null check, so it must be assigned before any Push
    /// or Pop completes.
    /// </summary>
    public OnFinishedTransitionDelegate onFinishedTransition;

    public int Count
    {
        get { return menuStack.Count; }
    }

    void Start()
    {

    }

    /// <summary>
    /// Returns null if empty 
    /// </summary>
    /// <returns></returns>
    public Menu Peek()
    {
        // Returns null here instead of letting Stack.Peek throw on an empty stack.
        if( IsEmpty() )
        {
            return null; 
        }
        else
        {
            return menuStack.Peek(); 
        }
    }

    /// <summary>
    /// Menus are pushed in array order, so the last element becomes the new top and is the only one
    /// shown and animated. With an empty array and an empty stack, the Peek calls below throw.
    /// </summary>
    public void Push( Action<Menu> onPushFinished, params Menu[] menus )
    {
        //Turn active because menus might not be primed
        gameObject.SetActive( true );

        float prevMenusDelay = 0;
        ActiveAnimation prevMenusAnimation = null;
        float prevMenusTime = 0;

        if( menuStack.Count > 0 )
        {
            //If there is an active menu, animate him off screen
            Menu marryThisTweener = menuStack.Peek(); 

            // The outgoing top plays PushOut with no delay. Its nextMenuAnimationDelay sets how
            // long the incoming menu waits before its PushIn starts.
            marryThisTweener.OnExit();

            prevMenusAnimation = PlayAnimations( marryThisTweener, MenuAnimation.Direction.PushOut, 0, out prevMenusTime );
            prevMenusDelay = marryThisTweener.nextMenuAnimationDelay;
        }

        bool wasEmpty = ( menuStack.Count == 0 );

        foreach( Menu menu in menus )
        {
            // Every pushed menu starts inactive, so only the final top, reactivated just below, is
            // visible.
            menu.gameObject.SetActive( false ); 

            GameObjectTools.AddChild( anchor.transform, menu.transform ); 

            menuStack.Push( menu ); 
        }

        menuStack.Peek().gameObject.SetActive( true );

        menuStack.Peek().OnEnter(); 

        float newMenutime = 0;
        ActiveAnimation newMenuAnimation = null;
        if( wasEmpty ) //if it was empty, play the anim on the background object as well
        {
            // The background objects animate in together with the first menu pushed onto an empty
            // stack.
            List<GameObject> animTargets = new List<GameObject>( backgrounds ); 
            animTargets.Add( menuStack.Peek().gameObject ); 

            newMenuAnimation = PlayAnimations( menuStack.Peek(), animTargets.ToArray(), MenuAnimation.Direction.PushIn, prevMenusDelay, out newMenutime );
        }
        else
        {
            newMenuAnimation  = PlayAnimations( menuStack.Peek(), MenuAnimation.Direction.PushIn, prevMenusDelay, out newMenutime );
        }

        // The transition is tracked by whichever animation is longer. For example, an outgoing
        // length of 0.3 and an incoming length of 0.5 choose the incoming animation. Ties go to
        // the outgoing one, and a null choice means the transition completes right away.
        ActiveAnimation anim = ( newMenutime > prevMenusTime ) ? newMenuAnimation : prevMenusAnimation; 

        lastMenuToPop = null;
        
        if( anim == null )
        {
            OnFinishedTransition( menuStack.Peek() ); 
        
            if( onPushFinished != null ) 
            { 
                onPushFinished( menuStack.Peek() ); 
            }
        }
        else
        {
            // The top is read when the animation finishes, so the callback gets whatever menu is
            // on top at that moment.
            anim.onFinished.Add( new EventDelegate( () => { 
                
                OnFinishedTransition( menuStack.Peek() ); 

                if( onPushFinished != null ) 
                {
                    onPushFinished( menuStack.Peek() ); 
                } 
            } ) ); 
        }
    }

    public void Pop( Action<Menu> onPopFinished )
    {
        // Stack.Pop throws if the stack is empty.
        Menu toPop = menuStack.Pop();

        toPop.OnExit();

        float currentTime = 0;
        ActiveAnimation currentAnim = null;

        if( menuStack.Count == 0 )
        {
            // Popping the last menu also animates the backgrounds out, mirroring the first Push.
            List<GameObject> animTargets = new List<GameObject>( backgrounds ); 
            animTargets.Add( toPop.gameObject ); 

            currentAnim = PlayAnimations( toPop, animTargets.ToArray(), MenuAnimation.Direction.PopOut, 0, out currentTime );
        }
        else
        {
            currentAnim = PlayAnimations( toPop, MenuAnimation.Direction.PopOut, 0, out currentTime );
        }

        float prevMenuAnimDelay = -1;
        ActiveAnimation prevAnim        = null; 

        //It's still possible for the top menu to be empty, so we have to check again
        if( menuStack.Count > 0 )
        {
            // The popped menu's prevMenuAnimationDelay sets how long the menu it uncovers waits
            // before playing PopIn.
            float delay = toPop.prevMenuAnimationDelay;

            Menu peekMenu = menuStack.Peek(); 
            
            //Special case for switching between game modes
            if( peekMenu.name != "GameMode" )
            {
                //If there is an active menu, animate him back onto the scene
                peekMenu.gameObject.SetActive( true );

                Debug.Log( peekMenu.name );

                GameObjectTools.AddChild( anchor.transform, peekMenu.transform ); 

                peekMenu.OnEnter();

                prevAnim = PlayAnimations( peekMenu, MenuAnimation.Direction.PopIn, delay, out prevMenuAnimDelay );
            }
            else
            {
                // A menu named "GameMode" is not re-entered. "MainMenu" is pushed through the
                // MenuSystem singleton instead, which runs its own Push transition, and prevAnim
                // stays null.
                MonoSingleton<MenuSystem>.instance.Push("MainMenu"); 
            }
        }


        // prevMenuAnimDelay starts at -1, so when no menu re-enters, the popped menu's animation
        // is chosen even when its length is 0.
        ActiveAnimation anim = ( prevMenuAnimDelay > currentTime ) ? prevAnim : currentAnim; 

        // Only a pop that empties the stack arms the deactivate-on-empty handling in
        // OnFinishedTransition.
        if( IsEmpty() )
        {
            lastMenuToPop = toPop; 
        }

        if( anim == null )
        {
            OnFinishedTransition( toPop ); 
        
            if( onPopFinished != null ) 
            { 
                onPopFinished( toPop ); 
            }
        }
        else
        {
            anim.onFinished.Add( new EventDelegate( () => { 

                OnFinishedTransition( toPop ); 

                if(onPopFinished != null)
                { 
                    onPopFinished( toPop ); 
                }
            } ) ); 
        }
    }

    /// <summary>
    /// Pop off menus until the one specified is the current peek.
    /// 
    /// If the provided menu does not exist, this is a no-op and returns false.
    /// Out param gives the number of menus that were removed, so that the coordinating
    /// MenuSystem hosting this stack can manually decrement inputs.
    /// 
    /// </summary>
    /// <param name="onFinished"></param>
    public bool PopUntil<UntilThisMenu>(out int menusPopped, Action<Menu> onFinished = null) where UntilThisMenu : Menu
    {
        Type exitType = typeof(UntilThisMenu);
        menusPopped = 0;

        // Compares exact runtime types, so a subclass of UntilThisMenu does not count as a match.
        var menuExists = menuStack.Any(m => m.GetType() == exitType);
        if(!menuExists)
        {
            return false;
        }
        //Pop menus until we get to the desired type
        if( menuStack.Count > 0 )
        {
            // Each Pop starts its own animations and the loop does not wait for them. Because a
            // match was found above, the loop stops at the topmost menu of that type.
            while(menuStack.Peek().GetType() != exitType)
            {
                Pop(null);
                menusPopped += 1;
            }
            
            if(onFinished != null)
            {
                // Runs as soon as the pops have been started, before their animations finish.
                onFinished(menuStack.Peek());
            }
        }
        // Returns true even when the target was already on top and nothing was popped.
        return true;
    }

    public bool IsEmpty()
    {
        return ( menuStack.Count == 0 ); 
    }

    /// <summary>
    /// Keeps only the top menu. Every menu beneath it is dropped without OnExit or animation, and
    /// only those with destroyOnPopOut are destroyed.
    /// </summary>
    public void Collapse()
    {
        if( menuStack.Count > 0 )
        {
            Menu lastMenu = menuStack.Pop(); 

            while( menuStack.Count > 0 )
            {
                Menu nextMenu = menuStack.Pop(); 

                if( nextMenu.destroyOnPopOut )
                {
                    DestroyImmediate( nextMenu.gameObject ); 
                }
            }
            
            menuStack.Push( lastMenu ); 
        }
    }

    /// <summary>
    /// Recurses, popping the top until the count equals stackPosition, so positions count from the
    /// bottom. Example: with A, B, C (C on top), Insert(X, 1) pops C and B, pushes X, then restores
    /// B and C, giving A, X, B, C. Nothing is animated, entered or reparented.
    /// </summary>
    public void Insert( Menu menu, int stackPosition )
    {
        if( stackPosition < menuStack.Count )
        {
            Menu menuToCache = menuStack.Pop();

            Insert( menu, stackPosition ); 

            menuStack.Push( menuToCache ); 
        }
        else
        {
            menuStack.Push( menu ); 
        }
    }

    /// <summary>
    /// Walks down from the top and destroys the first menu that is a T, subclasses included. Menus
    /// above it are saved in tmpStack and pushed back in their original order.
    /// </summary>
    public void Remove<T>() where T:Menu
    {
        Stack<Menu> tmpStack = new Stack<Menu>();

        int totalMenuCount = menuStack.Count; 

        for( int menu = 0; menu < totalMenuCount; menu++ )
        {
            Menu peek = menuStack.Pop();

            if( peek is T )
            {
                //Call OnExit logic when we remove the top
                if(menu == 0)
                {
                    peek.OnExit();
                }
                Destroy( peek.gameObject ); 
                // Only the first match is removed.
                break;
            }
            else
            {
                tmpStack.Push( peek ); 
            }
        }

        while(tmpStack.Count != 0)
        {
            menuStack.Push(tmpStack.Pop());
        }
    }

    ActiveAnimation PlayAnimations( Menu menu, MenuAnimation.Direction dir, float delay, out float longestAnimLength )
    {
        return PlayAnimations( menu, new GameObject[] { menu.gameObject }, dir, delay, out longestAnimLength ); 
    }

    /// <summary>
    /// If menu animations are disabled or none start, cleanup runs at once, longestAnimLength stays
    /// 0, and null is returned, which Push and Pop treat as an instant transition.
    /// </summary>
    ActiveAnimation PlayAnimations( Menu menu, GameObject[] objectsToAnimate, MenuAnimation.Direction dir, float delay, out float longestAnimLength )
    {
        longestAnimLength = 0;
        ActiveAnimation activeAnim = null; 

        if( menu.enableMenuAnimations )
        {
            activeAnim = MenuAnimation.PlayAnimations( objectsToAnimate, dir, delay, out longestAnimLength );
        }

        if( activeAnim == null )
        {
            OnFinishedMenuAnimation( menu, dir ); 
        }
        else
        {
            // Otherwise cleanup for this menu waits until its own animation ends.
            activeAnim.onFinished.Add( new EventDelegate( () => { OnFinishedMenuAnimation( menu, dir ); } ) ); 
        }

        return activeAnim; 
    }

    void OnFinishedMenuAnimation( Menu menu, MenuAnimation.Direction dir )
    {
        // PushIn has no case, so nothing happens when a push-in animation ends.
        switch( dir )
        {
            case MenuAnimation.Direction.PushOut:
            {
                if( menu.deactivateOnPushOut )
                {
                    menu.gameObject.SetActive( false ); 
                }
                break; 
            }

            case MenuAnimation.Direction.PopIn:
            {
                menu.gameObject.SetActive( true ); 
                break; 
            }

            case MenuAnimation.Direction.PopOut:
            {
                if( menu.destroyOnPopOut )
                {
                    Destroy( menu.gameObject ); 
                }
                break; 
            }
        }
    }

    void OnFinishedTransition( Menu menu )
    {
        onFinishedTransition();

        // Deactivation happens only for the transition of the menu that emptied the stack, and
        // only if no Push has refilled it since.
        if( menu == lastMenuToPop )
        {
            lastMenuToPop = null; 

            if( IsEmpty() )
            {
                gameObject.SetActive( false ); 

                if( onBecomeEmptyDelegate != null )
                {
                    onBecomeEmptyDelegate();
                    // The delegate fires once and is then cleared, so it must be assigned again
                    // for the next time the stack empties.
                    onBecomeEmptyDelegate = null; 
                }
            }
        }

    }

    public void Stash()
    {
        MenuStackStash stash = MenuStackStash.GetStash( stashIdentifier ); 

        // Hands the live stack to the stash selected by stashIdentifier.
        stash.Stash( menuStack ); 
    }

    public void PopStash()
    {
        MenuStackStash stash = MenuStackStash.GetStash( stashIdentifier ); 

        stash.Pop(); 
    }

    /// <summary>
    /// Adopts a menu that already exists in the scene, with no animation or reparenting.
    /// </summary>
    public void StartWithExistingMenu(Menu menu)
    {
        gameObject.SetActive(true);

        menu.OnEnter();
        menuStack.Push(menu);
    }
}
