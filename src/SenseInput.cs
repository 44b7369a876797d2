using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Waits for the next press of one of the target buttons and binds it to the action called name,
/// through Drasania.Input.AssignButton with the configured pad type. It then calls callback with
/// the button's name and destroys its game object, so it senses one press only. Destroying the
/// game object earlier cancels the wait. Made by Drasania.Input.AssignButton(name, action).
/// </summary>
public class SenseInput : MonoBehaviour {

    /// <summary>
    /// The action to bind, e.g. "Accelerate"; not the game object's name.
    /// </summary>
    public new string name;

    /// <summary>
    /// Button names as UnityEngine.Input knows them, e.g. "Joystick Button 3".
    /// </summary>
    public List<string> targets;

    public Action<string> callback;

    void Update() {
        for(int i=0; i<targets.Count; i++) {
            string target = targets[ i ];
            if(UnityEngine.Input.GetButtonDown(target)) {
                Drasania.Input.AssignButton(name, target);

                // Destroyed before the callback, which may ask for the next binding at once; the
                // next SenseInput starts sensing in the following frame.
                Destroy(gameObject);

                if(callback != null) {
                    callback(target);
                }
                return;
            }
        }
    }
}
