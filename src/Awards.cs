/*
 * A menu that adds nothing to the Menu base class.
 */
using UnityEngine;

public class Awards : Menu
{
}
