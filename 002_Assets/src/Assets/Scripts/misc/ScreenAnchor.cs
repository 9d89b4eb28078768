/*
 * Shifts a left- or right-anchored object horizontally so it stays pinned to its screen edge when
 * the screen is wider or narrower than the 1024 by 768 layout. Other anchors are left untouched.
 */
using UnityEngine;

public class ScreenAnchor : BaseMonoBehaviour
{
  public TextAnchor anchor;

  private Vector2 initPos;

  protected void Awake()
  {
    initPosition();
  }

  protected void Update()
  {
    updatePosition();
  }

  private void initPosition()
  {
    // The starting position is the 4:3 layout position, and every update offsets from it.
    initPos = transform.position;
    updatePosition();
  }

  private void updatePosition()
  {
    switch (anchor)
    {
      case TextAnchor.UpperLeft:
      case TextAnchor.MiddleLeft:
      case TextAnchor.LowerLeft:
        {
          // This is the screen width in units of a 768-high screen. For example, 1920x1080 gives
          // about 1365.3, so the offset is (1024 - 1365.3) / 2, or about -170.7. Left anchors move
          // by that amount and right anchors by the opposite. At 4:3 the offset is zero.
          float screenAspectRatio = 768f * Screen.width / Screen.height;
          transform.positionX(initPos.x + ((1024f - screenAspectRatio) * 0.5f));
        }
        break;

      case TextAnchor.UpperRight:
      case TextAnchor.MiddleRight:
      case TextAnchor.LowerRight:
        {
          float screenAspectRatio = 768f * Screen.width / Screen.height;
          transform.positionX(initPos.x - ((1024f - screenAspectRatio) * 0.5f));
        }
        break;
    }
  }
}
