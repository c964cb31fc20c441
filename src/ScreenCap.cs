/*
 * Captures numbered PNG screenshots, storing the next index in PlayerPrefs so numbering continues
 * across sessions.
 */
using UnityEngine;

public class ScreenCap : MonoBehaviour {
    private const string _keyString = "ScreenshotIndex";

    public bool takeShotThisFrame;
    private int _shotIndex;

    public int superSize = 2;

    void Start() {
        // Without a saved key, numbering starts at zero.
        if (PlayerPrefs.HasKey(_keyString)) {
            _shotIndex = PlayerPrefs.GetInt(_keyString);
        }
    }

    void Update() {
    }

    private void TakeScreenshot() {
        // D4 pads to four digits, so index 7 gives Screenshot_0007.png.
        string name = string.Format("Screenshot_{0}.png", _shotIndex.ToString("D4"));
        
        Application.CaptureScreenshot(name, superSize);
        _shotIndex++;
        PlayerPrefs.SetInt(_keyString, _shotIndex);
        // Saving immediately keeps the incremented index even if the app exits abruptly.
        PlayerPrefs.Save();
        
        takeShotThisFrame = !takeShotThisFrame;
    }
}
