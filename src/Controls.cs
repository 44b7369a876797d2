/*
 * Merges player input from accelerometer tilt, touch, keyboard, iCade-style keys and joystick into
 * one InputController that callers read through state. Each device has its own InputController
 * that its reader fills. Update runs touch processing, then the iCade, joystick and accelerometer
 * reads, and then rebuilds the composite from scratch with Append in a fixed order. The status
 * field and MasterInput.popupBlocksAllInput decide whether all inputs, only restart, or nothing is
 * merged. The device readers run every frame whatever the status, so each device's state stays
 * current even while the composite is held empty.
 */
#define SUPPORT_CONTROL_ICADE

using System;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class 
Controls 
{
    /// <summary>
    /// Enabled merges every input, OnlyRestart merges only the restart flag, and Disabled leaves
    /// the composite cleared.
    /// </summary>
    public enum Status
    {
        Enabled,
        OnlyRestart,
        Disabled,
    }
    
    /// <summary>
    /// One frame of input from one source. lean is analog, and the booleans are button states.
    /// </summary>
    public class InputController 
    {
        public Vector2 lean = Vector2.zero;
        public bool throttle;
        public bool powerup;
        public bool brake;
        public bool idle;
        public bool pause;
        public bool restart;
        public bool go;
        
        /// <summary>
        /// Snaps each lean axis to -1, 0 or 1, with full deflection at 0.66 or more. For example,
        /// lean (0.7, -0.5) gives (1, 0), and (-0.66, 0.9) gives (-1, 1).
        /// </summary>
        public Vector2
        digitalLean {
            get {
                const float stick = 0.66f;
                
                float x = Mathf.Sign(lean.x) * System.Convert.ToInt32(Mathf.Abs(lean.x) / stick >= 1.00f);
                float y = Mathf.Sign(lean.y) * System.Convert.ToInt32(Mathf.Abs(lean.y) / stick >= 1.00f);
                
                return new Vector2(x, y);
            }
        }
        
        /// <summary>
        /// Reports any lean or button except go, so a frame where only go is set returns false.
        /// </summary>
        public bool 
        IsAnyButtonPressed() {
            return (lean.x != 0 || lean.y != 0 ||
                    throttle ||
                    powerup ||
                    brake ||
                    pause ||
                    restart ||
                    idle);
        }
        
        internal void 
        Clear() {
            lean = Vector2.zero;
            throttle = false;
            powerup = false;
            brake = false;
            idle = false;
            pause = false;
            restart = false;
            go = false;
        }
        
        /// <summary>
        /// Folds another source into this one. Lean axes are overwritten only by non-zero values,
        /// so the last source with a non-zero axis wins. Buttons are ORed together. With
        /// onlyRestart, every input except restart is ignored.
        /// </summary>
        internal void
        Append(InputController other, bool onlyRestart = false) {
            if (!onlyRestart) {
                if (other.lean.x != 0.0f) lean.x = other.lean.x;
                if (other.lean.y != 0.0f) lean.y = other.lean.y;
                throttle |= other.throttle;
                powerup |= other.powerup;
                brake |= other.brake;
                idle |= other.idle;
                pause |= other.pause;
                go |= other.go;
            }
            
            restart |= other.restart;
        }
    }
    
    public Status status;
    
    private HUD hud;
    /// <summary>
    /// Each device keeps its own controller so that Update can merge them in priority order.
    /// compositeController holds the merged result.
    /// </summary>
    private InputController keyboardController   = new InputController();
    private InputController iCadeController      = new InputController();
    private InputController joystickController   = new InputController();
    private InputController compositeController  = new InputController();
    private InputController accelerometerController = new InputController();

    public
    Controls(HUD hud) {
        this.hud = hud;
    }
    
    public InputController
    state {
        get {
            return compositeController;
        }
    }
    
    public bool
    isKeyboardThrottling {
        get {
            return keyboardController.throttle;
        }
    }
    
    /// <summary>
    /// Call once per frame before reading state, because the composite is rebuilt here.
    /// </summary>
    public void 
    Update() {
		hud.ProcessTouches();

        ReadICadeControls();
        ReadJoystickControls();
        ReadAccelerometer();
        
        // Clearing first means the composite holds only this frame's merged input, or nothing at
        // all when input is blocked.
        compositeController.Clear();
        
        if ((status != Status.Disabled) && !MasterInput.popupBlocksAllInput) {
            bool onlyRestart = status == Status.OnlyRestart;
        
            // The order sets lean priority. For example, an accelerometer lean.x of 0.4 followed
            // by a joystick lean.x of -1 gives -1, but a joystick at 0 leaves 0.4.
            compositeController.Append(accelerometerController, onlyRestart);
            compositeController.Append(hud.touchController, onlyRestart);
            compositeController.Append(keyboardController, onlyRestart);
            compositeController.Append(iCadeController, onlyRestart);
            compositeController.Append(joystickController, onlyRestart);
        }
    }
    
    /// <summary>
    /// Maps tilt on the device x axis to lean.x, with a 0.1 dead zone and a gain of 10. For
    /// example, an acceleration of 0.15 gives ramped = -(0.15 - 0.1) = -0.05, which becomes -0.5
    /// and then a lean.x of 0.5. Full lean is reached at |acceleration| of 0.2 or more.
    /// </summary>
    private void 
    ReadAccelerometer() {
        if (!GameSystem.instance.isWatchingReplay && Config.instance.useAccelerometer) {
            Vector3 acceleration = Input.acceleration;
            const float sensitivity = 0.5f;
            const float sensitivity_factor = sensitivity * 20.0f;
            const float accelerometerDeadZone = 0.1f;
            
            float accel = acceleration.x;
            if (Mathf.Abs(accel) > accelerometerDeadZone)
            {
                // The sign of accel (±1), used to shift the value toward zero by the dead-zone
                // width.
                float sensing = accel / Mathf.Abs(accel);

                float ramped = -(accel - accelerometerDeadZone * sensing);
                float leanFloat = ramped * sensitivity_factor;
                leanFloat = Mathf.Clamp(leanFloat, -1.0f, 1.0f);
                accelerometerController.lean.x = -leanFloat;
            }
        }
        else
        {
            // Lean is forced to zero while watching a replay or when the accelerometer is turned
            // off in Config.
            accelerometerController.lean.x = 0.0f;
        }
    }
    
    /// <summary>
    /// Clears the per-device and composite controllers and resets the HUD's touch state.
    /// </summary>
    public void 
    Reset() {
        keyboardController.Clear();
        iCadeController.Clear();
        joystickController.Clear();
        compositeController.Clear();
        hud.Reset();
    }
    
    /// <summary>
    /// Calls to this method compile only when SUPPORT_CONTROL_KEYBOARD is defined. Pause and
    /// restart use GetButtonUp, so they are true only on the frame the button is released.
    /// </summary>
    [Conditional ("SUPPORT_CONTROL_KEYBOARD")]
    private void 
    ReadKeyboardControls() {
        keyboardController.lean.x = (Input.GetButton("LeanRight")?1:0) - (Input.GetButton("LeanLeft")?1:0);
        keyboardController.lean.y = Input.GetAxis("LeanY");
        keyboardController.brake = Input.GetButton("Brake");
        keyboardController.pause = Input.GetButtonUp("Pause");
        keyboardController.powerup = Input.GetButton("UseRocket");
        keyboardController.throttle = Input.GetButton("Accelerate");
        keyboardController.restart = Input.GetButtonUp("Restart");
    }
    
    /// <summary>
    /// The #define at the top of the file enables this reader. The lean axes are sums, so pressing
    /// both opposing keys gives 0 on that axis.
    /// </summary>
    [Conditional ("SUPPORT_CONTROL_ICADE")]      
    private void 
    ReadICadeControls() {
        Vector2 lean = Vector2.zero;        
        lean.x += Gametel.GetKey(3) ? 1 : 0;
        lean.x += Gametel.GetKey(2) ? -1 : 0;
        lean.y += Gametel.GetKey(0) ? 1 : 0;
        lean.y += Gametel.GetKey(1) ? -1 : 0;
        
        iCadeController.lean = lean;
        iCadeController.pause = Gametel.GetKeyUp(7);
        iCadeController.restart = Gametel.GetKeyUp(6);
        iCadeController.brake = Gametel.GetKey(9);
        iCadeController.powerup = Gametel.GetKey(10);
        iCadeController.throttle = Gametel.GetKey(8);
    }
    
    /// <summary>
    /// Reads lean according to the configured joystick type, then reads the buttons shared by all
    /// types.
    /// </summary>
    private void 
    ReadJoystickControls() {
        var cfg = Config.instance;
        
        if (!cfg.isJoystickConnected) {
            // Clearing when no joystick is connected keeps an unplugged pad from leaving stale
            // input in the merge.
            joystickController.Clear();
            return;
        }
        
        float axis = 0;
        
        switch (cfg.joystickType) {
            case Config.JoystickType.MFi:
                axis = UnityEngine.Input.GetAxis("Joystick Axis 1");
                joystickController.lean.x = axis;
                
                // In each branch, a digital lean button overrides the analog axis read just above
                // it.
                if (UnityEngine.Input.GetButton("Joystick Button 5")) {
                    joystickController.lean.x = 1f;
                } else if (UnityEngine.Input.GetButton("Joystick Button 7")) {
                    joystickController.lean.x = -1f;
                }
                
                break;
            case Config.JoystickType.PS3:
                axis = Drasania.Input.GetAxis("Joystick Axis 1", 0.4f, 3f);
                joystickController.lean.x = axis;
                
                if (UnityEngine.Input.GetButton("Joystick Button 5")) {
                    joystickController.lean.x = 1f;
                } else if (UnityEngine.Input.GetButton("Joystick Button 7")) {
                    joystickController.lean.x = -1f;
                }
                
                break;
            case Config.JoystickType.Unknown:
                axis = UnityEngine.Input.GetAxis("Joystick Axis 1");
                joystickController.lean.x = axis;
                
                if (Drasania.Input.GetButton("Lean Left")) {
                    joystickController.lean.x = -1.0f; 
                } else if (Drasania.Input.GetButton("Lean Right")) {
                    joystickController.lean.x = 1.0f;
                }
            
                break;
        }
        
        // Pause and restart use GetButtonUp, so they fire once on release rather than every frame
        // the button is held.
        joystickController.pause = Drasania.Input.GetButtonUp("Pause");
        joystickController.brake = Drasania.Input.GetButton("Brake");
        joystickController.powerup = Drasania.Input.GetButton("UseRocket");
        joystickController.throttle = Drasania.Input.GetButton("Accelerate");
        joystickController.restart = Drasania.Input.GetButtonUp("Restart");
    }
}
