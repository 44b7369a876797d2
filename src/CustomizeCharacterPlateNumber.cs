/*
 * Limits number-plate entry to three digits and prefills it from the saved bike skin, while debug
 * builds accept any character and use the default keyboard.
 */
using UnityEngine;

public class CustomizeCharacterPlateNumber : MonoBehaviour
{
    private const int numberOfDigits = 3;

    public UIInput input;

    void Start ()
    {
        input.onValidate = Validate;
        input.characterLimit = numberOfDigits;

        BikeSkin bikeSkin = PublicProfile.GetMe().bikeSkin;
        // A null saved plate text shows as an empty field.
        input.value = bikeSkin.numberPlateText ?? string.Empty;

        if (Debug.isDebugBuild)
        {
            input.keyboardType = UIInput.KeyboardType.Default;
        }
    }

    char Validate(string text, int charIndex, char ch)
    {
        if (ch >= '0' && ch <= '9' && text.Length <= numberOfDigits ||
            Debug.isDebugBuild)
        {
            return ch;
        }

        // Returning the null character rejects the typed character.
        return '\0';
    }
}
