/*
 * Profile menu whose handlers push the awards, pits and profile picture menus by name.
 */
using System;
using Drasania.Net;
using UnityEngine;

public class JamProfile : Menu
{
    private void OnClickAwards()
    {
        MonoSingleton<MenuSystem>.instance.Push("Awards");
    }

    private void OnClickPits()
    {
        MonoSingleton<MenuSystem>.instance.Push("Pits");
    }

    private void OnClickProfilePicture()
    {
        MonoSingleton<MenuSystem>.instance.Push("JamProfilePic");
    }

    private void OnClickTwitter()
    {
        // The Twitter and premium handlers only show an OK alert with this text.
        Alert.Show("NOT YET AVAILABLE", Alert.Type.Ok, (Alert.Delegate)null);
    }

    private void OnClickPremium()
    {
        Alert.Show("NOT YET AVAILABLE", Alert.Type.Ok, (Alert.Delegate)null);
    }
}
