/*
 * Turns press and release events from HUD.ProcessTouches into input flags on the InputController
 * passed in, choosing the action by this button's type. Without a GameSystem instance it only logs
 * the button name and state. Pause and restart are set only on press and cleared by HUD on the
 * next call. The buy buttons also pause and start a purchase, and do nothing on release.
 */
using System;
using static Controls;
using UnityEngine;

public class HUDButton : MonoBehaviour {
    
    /// <summary>
    /// Set in the inspector and stored as the enum's integer value, so changing a number below
    /// changes what saved buttons mean.
    /// </summary>
    [SerializeField] public Type type;

    [Serializable]
    public enum Type {
        Accelerate		= 65, // 'A'
        Idle			= 73, // 'I'
        Brake			= 66, // 'B'
        LeanLeft		= 76, // 'L'
        LeanRight		= 82, // 'R'
        Pause			= 80, // 'P'
        Restart			= 69, // 'E'
        Rocket			= 84, // 'T'
        BuyRocket20     = 88, // 'X'
        BuyRocket80     = 67, // 'C'
        BuyRocket500    = 90, // 'Z'
        Go              = 79, // 'O'
    }

    public void OnButtonPress(bool pressed, InputController touchController) {
        if (!MonoSingleton<GameSystem>.hasInstance) {
            Debug.Log(Enum.GetName(typeof(Type), type) + ": " + pressed);
        } else {
            // Each press sets one flag; lean left and lean right write the same axis, so the later
            // press wins.
            if (pressed) { // on press
                switch (type) {
                    case Type.Accelerate:
                        touchController.throttle = true;
                        break;
                    case Type.Idle:
                        touchController.idle = true;
                        break;
                    case Type.Rocket:
                        touchController.powerup = true;
                        break;
                    case Type.Brake:
                        touchController.brake = true;
                        break;
                    case Type.Pause:
                        touchController.pause = true;
                        break;
                    case Type.LeanLeft:
                        touchController.lean.x = -1f;
                        break;
                    case Type.LeanRight:
                        touchController.lean.x = 1f;
                        break;
                    case Type.Restart:
                        touchController.restart = true;
                        break;
					case Type.Go:
						touchController.go = true;
						break;

                    case Type.BuyRocket20:
                        // The purchase is started with a product id string and input is paused at
                        // the same time; releasing the button does nothing.
                        touchController.pause = true;
                        RecvAndroidMessage.BuyRocket(null, "rocket20");
                        break;
                    case Type.BuyRocket80:
                        touchController.pause = true;
                        RecvAndroidMessage.BuyRocket(null, "rocket80");
                        break;
                    case Type.BuyRocket500:
                        touchController.pause = true;
                        RecvAndroidMessage.BuyRocket(null, "rocket500");
                        break;
                    default:
                        break;
                }
            } else { // on release
                switch (type) {
                    case Type.Accelerate:
                        touchController.throttle = false;
                        break;
                    case Type.Idle:
                        touchController.idle = false;
                        break;
                    case Type.Rocket:
                        touchController.powerup = false;
                        break;
                    case Type.Brake:
                        touchController.brake = false;
                        break;
                    // Pause and restart need no release handling because ProcessTouches clears
                    // them at the start of every call.
                    case Type.Pause:
                        break;
                    case Type.LeanLeft:
                    case Type.LeanRight:
                        // Example: hold left (x = -1), press right (x = 1), release left: x is
                        // still 1, so right is kept. The axis resets only if it still points this
                        // button's way.
                        if ((type == Type.LeanLeft && touchController.lean.x < 0)
                          ||(type == Type.LeanRight && touchController.lean.x > 0)) {
                            touchController.lean.x = 0f;
                        }
                        break;
					case Type.Go:
						touchController.go = false;
						break;
                    default:
                        break;
                }
            }
        }
    }
}
