/*
 * Maps logical action names such as "Accelerate" to physical joystick button names, reads them,
 * and also gives a dead-zone-adjusted axis reader. ConfigureControls loads bindings for each
 * gamepad type from PlayerPrefs, with defaults per type, through AssignButton, which keeps the
 * mapping one-to-one and writes it back. GetButton and GetButtonUp then OR the state of every
 * button mapped to a name. Init lazily fills the shared list of sixteen joystick button names that
 * SenseInput components receive.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Drasania {
    public static class Input {
        /// <summary>
        /// Keyed by action name; AssignButton keeps each list to at most one target, and each
        /// target under at most one name.
        /// </summary>
        private static Dictionary<string, List<string>> mappings = new Dictionary<string, List<string>>();
        private static List<string> targets = new List<string>();

        /// <summary>
        /// Set before the list is filled, so repeated calls from any public method add the sixteen
        /// names only once.
        /// </summary>
        private static bool initialized = false;

        public static float GetAxis(string axisName, float deadzone, float scaling=1f) {
            deadzone = Mathf.Clamp01(deadzone);

            var raw = UnityEngine.Input.GetAxisRaw(axisName);
            var sign = Mathf.Sign(raw);

            var value = Mathf.Abs(raw);
            // Rescales the part beyond the dead zone to 0..1: raw -0.6 with deadzone 0.2 gives
            // (0.6-0.2)/0.8 = 0.5, then scaling 1 and the sign give -0.5.
            value = Mathf.Clamp01(value - deadzone) / (1f - deadzone);
            value = Mathf.Clamp01(value * scaling);

            return sign * value;
        }

        public static bool GetButton(string buttonName) {

            Init();

            bool value = false;

            List<string> buttons;
            if(mappings.TryGetValue(buttonName, out buttons)) {
                for(int i=0; i<buttons.Count; i++) {
                    // Names with no mapping, or with an emptied list, return false.
                    value |= UnityEngine.Input.GetButton(buttons[ i ]);
                }
            }

            return value;
        }

        public static bool GetButtonUp(string buttonName) {

            Init();

            bool value = false;

            List<string> buttons;
            if(mappings.TryGetValue(buttonName, out buttons)) {
                for(int i=0; i<buttons.Count; i++) {
                    value |= UnityEngine.Input.GetButtonUp(buttons[ i ]);
                }
            }

            return value;
        }

        static void Init() {
            if(initialized)
                return;

            initialized = true;

            // Inclusive bound: adds "Joystick Button 0" through "Joystick Button 15".
            for(int i=0; i<=15; i++) {
                targets.Add("Joystick Button " + i.ToString());
            }

        }

        public static void ConfigureControls(Config.JoystickType gamepadType) {

            // The enum name becomes part of each PlayerPrefs key, "Buttonmap:<type>:<action>". It
            // is passed on so AssignButton stores under the same type instead of reading
            // Config.instance.
            string type = gamepadType.ToString();
            if(gamepadType == Config.JoystickType.MFi) {
                AssignButton("Accelerate", PlayerPrefs.GetString("Buttonmap:"+type+":Accelerate", "Joystick Button 14"), type);
                AssignButton("Brake", PlayerPrefs.GetString("Buttonmap:"+type+":Brake", "Joystick Button 13"), type);
                AssignButton("UseRocket", PlayerPrefs.GetString("Buttonmap:"+type+":UseRocket", "Joystick Button 15"), type);
                AssignButton("Restart", PlayerPrefs.GetString("Buttonmap:"+type+":Restart", "Joystick Button 12"), type);
                AssignButton("Pause", PlayerPrefs.GetString("Buttonmap:" + type + ":Pause", "Joystick Button 0"), type);

            }else
            if(gamepadType == Config.JoystickType.PS3) {
                AssignButton("Accelerate", PlayerPrefs.GetString("Buttonmap:"+type+":Accelerate", "Joystick Button 2"), type);
                AssignButton("Brake", PlayerPrefs.GetString("Buttonmap:"+type+":Brake", "Joystick Button 3"), type);
                AssignButton("UseRocket", PlayerPrefs.GetString("Buttonmap:"+type+":UseRocket", "Joystick Button 0"), type);
                AssignButton("Restart", PlayerPrefs.GetString("Buttonmap:"+type+":Restart", "Joystick Button 1"), type);
                AssignButton("Pause", PlayerPrefs.GetString("Buttonmap:" + type + ":Pause", "Joystick Button 10"), type);

            }else{
                AssignButton("Accelerate", PlayerPrefs.GetString("Buttonmap:"+type+":Accelerate", "Joystick Button 0"), type);
                AssignButton("Brake", PlayerPrefs.GetString("Buttonmap:"+type+":Brake", "Joystick Button 1"), type);
                AssignButton("UseRocket", PlayerPrefs.GetString("Buttonmap:"+type+":UseRocket", "Joystick Button 3"), type);
                AssignButton("Restart", PlayerPrefs.GetString("Buttonmap:"+type+":Restart", "Joystick Button 4"), type);
                AssignButton("Pause", PlayerPrefs.GetString("Buttonmap:" + type + ":Pause", "Joystick Button 11"), type);
            }

            // AssignButton only sets the strings in PlayerPrefs; this call writes them out.
            PlayerPrefs.Save();
        }

        public static SenseInput AssignButton(string name, Action<string> action) {

            Init();

            var gameObject = new GameObject("SenseInput - " + name);
            var senseInput = gameObject.AddComponent<SenseInput>();
            senseInput.name = name;
            // Hands over the same list instance, so the component sees the sixteen names filled by
            // Init.
            senseInput.targets = targets;
            senseInput.callback = action;
            return senseInput;
        }

        public static void RemoveAssignmentsForTarget(string target) {

            Init();

            // remove the target from all actions
            foreach(var pair in mappings) {
                pair.Value.RemoveAll(s => s == target);
            }
        }

        public static void RemoveAssignmentsForName(string name) {

            Init();

            if(mappings.ContainsKey(name)) {
                // The key is kept with an empty list, so GetButton and GetButtonUp return false
                // for it.
                mappings[ name ].Clear();
            }
        }

        public static void AssignButton(string name, string target, string type=null) {

            Init();

            if(type == null) {
                type = Config.instance.joystickType.ToString();
            }

            // Both removals run first. The action loses its old button, and the button is taken
            // from whatever action held it, so rebinding never leaves one button driving two
            // actions.
            RemoveAssignmentsForName(name);
            RemoveAssignmentsForTarget(target);

            if(!mappings.ContainsKey(name)) {
                mappings[ name ] = new List<string>();
            }

            List<string> buttons = mappings[ name ];
            if(!buttons.Contains(target)) {
                mappings[ name ].Add(target);
            }

            // Not saved here; the value persists only once PlayerPrefs.Save runs, as
            // ConfigureControls does, or Unity saves on quit.
            PlayerPrefs.SetString("Buttonmap:"+type+":"+name, target);

        }
    }
}
