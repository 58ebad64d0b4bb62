/*
 * Collects a text description for a replay. On open it clears and focuses the field and opens the
 * on-screen keyboard. On send it passes the text to onSend once and closes; closing clears onSend,
 * so each open needs a new callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareReplayWindow : Window{

    public System.Action<string> onSend;
    public Text replayDescription;
    public InputField replayDescriptionField;

    private TouchScreenKeyboard touchScreenKeyboard;

    public override void OnOpen () {
        base.OnOpen();
        replayDescriptionField.text = string.Empty;
        replayDescriptionField.Select();
        touchScreenKeyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);

        if (Application.isMobilePlatform)
        {
            transform.localPosition = new Vector3(0f, 100f);
        }
    }

    public void OnSymbolAdded(){
        // Runs the displayed text through Utils.ValidateString after each added character.
        replayDescription.text = Utils.ValidateString(replayDescription.text);
    }

    void Update()
    {
        UpdatePositionWithKeyboard();
    }

    public void OnSend () {
        if( onSend != null ){
            onSend(replayDescription.text);
        }
        Close();
    }

    public override void OnClose () {
        base.OnClose();
        onSend = null;
    }
}
