/*
 * Screen announcing an unlocked division. Its DoBack override is empty, so the usual back action
 * does nothing here. Releasing Accelerate, while no scene is loading and no menu is transitioning,
 * calls base.DoBack directly and leaves the screen.
 */
using UnityEngine;


public class UnlockedDivision : Menu
{
    public override void OnExit()
    {
        string divisionName = null;
        Divisions divisions = Divisions.instance;
        for( int i = 0 ; i < divisions.divisions.Count ; i++ )
        {
            DivisionDescriptor d = divisions.divisions[ i ];
            if( d.unlocked == false ) break;
            divisionName = d.filename;
        }
    }

    protected override void DoBack()
    {
        // empty
    }

    protected override void Update()
    {
        if( !SceneLoader.isLoading && !MonoSingleton<MenuSystem>.instance.IsTransitioning() && Drasania.Input.GetButtonUp("Accelerate") )
        {
            base.DoBack(); 
        }

        base.Update();
    }
}
