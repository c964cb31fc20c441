using UnityEngine;
using System.Linq;

public class ScreenNewsOfTheDay : ScreenBase {
    public UILabel oText;
    public UITexture oTexture;

    /// <summary>
    /// Places the news text and image at the spots and sizes the news manager gives; with no image
    /// the texture is hidden.
    /// </summary>
    private void Start() {
        // Get the LOC correct text value, the rect where it should be located and set it.
        oText.text = NewsOfTheDayManager.GetInstance().LocalizedText;

        Rect rect = NewsOfTheDayManager.GetInstance().TextRect;

        oText.SetDimensions((int)rect.width, (int)rect.height);
        oText.transform.localPosition = new Vector3(rect.x, rect.y);

        if(NewsOfTheDayManager.GetInstance().ImageTexture2D != null) {
            // Create the preview from the loaded image, resizing as necessary.
            oTexture.mainTexture = NewsOfTheDayManager.GetInstance().ImageTexture2D;
            // Pixel-perfect sizing is applied first and then replaced by the given size.
            oTexture.MakePixelPerfect();

            Vector2 origin = NewsOfTheDayManager.GetInstance().ImageOrigin;
            oTexture.transform.localPosition = new Vector3(origin.x, origin.y);

            Vector2 size = NewsOfTheDayManager.GetInstance().ImageSize;

            // These numbers must be whole numbers or MakePixelPerfect will fail on them.
            oTexture.width = (int)size.x;
            oTexture.height = (int)size.y;
        } else {
            oTexture.gameObject.SetActive(false);
        }
    }

    public override void ActionBack() {
        Dismiss();
    }

    private void ActionOK() {
        Dismiss();
    }

    public void Dismiss() {
        // Frees the news image and other unused assets before leaving.
        Resources.UnloadUnusedAssets();
        MoveBackward();
    }
}
