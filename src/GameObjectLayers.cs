/*
 * Layer indices for the Popup and Menu layers, looked up by name on every read.
 */
using UnityEngine;

public static class GameObjectLayers
{
    static public int Popup { get { return LayerMask.NameToLayer("Popup"); } }
    static public int Menu { get { return LayerMask.NameToLayer("Menu"); } }
}
