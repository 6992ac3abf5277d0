/*
 * Blocks game key input while a text field has focus, by polling the field's focus every frame in
 * a coroutine started on enable. isDisabled records whether keys are currently intercepted, so
 * each intercept call is paired with one release call.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using RalsaNo;

public class DisableGameInputWhenInputFieldActive : MonoBehaviour
{
    [SerializeField]
    protected TMP_InputField inputField;

    protected bool isDisabled;
    
    private void OnEnable()
    {
        StartCoroutine(DisableAsNeededCoroutine());
    }

    private void OnDisable()
    {
        // Disabling stops the coroutine, so any interception still held is released here;
        // otherwise keys would stay intercepted.
        if (isDisabled)
        {
            InputManager.Instance?.ReleaseKeys(this);
            isDisabled = false;
        }
    }

    protected IEnumerator DisableAsNeededCoroutine()
    {
        InputManager inputManager = InputManager.Instance;

        while (true)
        {
            if (inputField.isFocused && !isDisabled)
            {
                inputManager.InterceptKeys(this);
                isDisabled = true;
            }
            else if (!inputField.isFocused && isDisabled)
            {
                inputManager.ReleaseKeys(this);
                isDisabled = false;
            }

            yield return null;
        }
    }
}
