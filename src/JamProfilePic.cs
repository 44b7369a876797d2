/*
 * Declares no members; all behaviour is inherited from Menu.
 */
using UnityEngine;

public class JamProfilePic : Menu
{
}
