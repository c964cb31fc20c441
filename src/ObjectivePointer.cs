using UnityEngine;

/// <summary>
/// Arrow that follows a world target on screen, is clamped to the HUD edges, points at the target
/// and bobs along that line.
/// </summary>
public class ObjectivePointer : MonoBehaviour
{
  public UISprite oSpritePointer;
  public UILabel oDebugLabel;

  private Vector3 _worldPosition;
  private Vector3 _offset;

  private float _amplitude = 20.0f;
  private float _frequency = 4.0f;
  
  // Use this for initialization
  void Start()
  {	
  }

  void Update()
  {
  }

  public void SetData(Vector3 target)
  {
    SetData(target, Vector3.zero);
  }
  
  public void SetData(Vector3 target, Vector3 offset)
  {
    _worldPosition = target;
    // The pointer sits 2.5 world units above the given target.
    _worldPosition.y += 2.5f; //2.5f is a good height for Val inside her house when the pointer is on her notice board
    _offset = offset;
  }

  void LateUpdate()
  {
    Vector3 position = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(_worldPosition);
    transform.position = position + _offset;

    UIWidget widget = UIController.GetInstance().GetHUD().GetComponent<UIWidget>();
    float halfScreenWidth = widget.width * 0.5f;
    float halfPointerWidth = oSpritePointer.width * 0.5f;
    float minX = transform.localPosition.x - halfPointerWidth;
    float maxX = transform.localPosition.x + halfPointerWidth;
    float maxY = transform.localPosition.y;
    
    // X and the top are clamped against the HUD widget, in its own UI units.
    if(minX < -halfScreenWidth)
    {
      Vector3 screenPosition = transform.localPosition;
      screenPosition.x = -halfScreenWidth + halfPointerWidth;
      transform.localPosition = screenPosition;
    }
    if(maxX > halfScreenWidth)
    {
      Vector3 screenPosition = transform.localPosition;
      screenPosition.x = halfScreenWidth - halfPointerWidth;
      transform.localPosition = screenPosition;
    }
    if(maxY > widget.height * 0.5f)
    {
      Vector3 screenPosition = transform.localPosition;
      screenPosition.y = widget.height * 0.5f - oSpritePointer.height * 0.5f;
      transform.localPosition = screenPosition;
    }

    Vector3 toTarget = position - transform.position;
    // Vector3.Angle is unsigned, 0 to 180, so it is negated for targets above the arrow.
    float angle = Vector3.Angle(toTarget, Vector3.right);
    if(toTarget.y > 0)
    {
      angle = -angle;
    }
    oDebugLabel.text = string.Empty;

    Vector3 direction = new Vector3(0, 0, -angle);
    oSpritePointer.transform.rotation = Quaternion.Euler(direction);

    // The bounce swings from -30 to +10 along the direction to the target, given amplitude 20.
    float bounce = Mathf.Sin(Time.time * _frequency) * _amplitude - (_amplitude * 0.5f);
    Vector3 bounceDirection = toTarget.normalized * bounce;
    Vector3 newPosition = transform.localPosition + bounceDirection;
    transform.localPosition = newPosition;
  }
}
