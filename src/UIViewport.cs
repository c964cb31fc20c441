using UnityEngine;

/// <summary>
/// This script will link the desired viewport to match the target destination defined by 'topLeft', 'bottomRight', 
/// and 'sourceCamera'. This script should be placed on each viewport where you want it to follow the target destination.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1.0f;
    Camera mCam;

    void Start()
    {
        mCam = GetComponent<Camera>();

        if (sourceCamera == null)
            sourceCamera = Camera.main;
    }

    void LateUpdate()
    {
        if (topLeft != null && bottomRight != null)
        {
            // Only topLeft's active state decides visibility; while it is inactive the camera
            // stops rendering.
            if (topLeft.gameObject.activeInHierarchy)
            {
                Vector3 p0 = sourceCamera.WorldToScreenPoint(topLeft.position);
                Vector3 p1 = sourceCamera.WorldToScreenPoint(bottomRight.position);

                // Screen y grows upward, so bottomRight supplies the bottom edge. Values are
                // divided by screen size to give 0..1 viewport units.
                Rect rect = new Rect(p0.x / Screen.width, p1.y / Screen.height,
                    (p1.x - p0.x) / Screen.width, (p0.y - p1.y) / Screen.height 
                );

                // Scales with the share of screen covered, e.g. fullSize 1 and a rect half the
                // screen tall gives 0.5.
                float screenSize = fullSize * rect.height;

                if (rect != mCam.rect) mCam.rect = rect;
                if (mCam.orthographicSize != screenSize) mCam.orthographicSize = screenSize;
                mCam.enabled = true;
            }
            else
            {
                mCam.enabled = false;
            }
        }
    }
}
