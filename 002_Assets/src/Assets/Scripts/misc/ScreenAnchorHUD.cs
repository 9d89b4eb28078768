using UnityEngine;

/// <summary>
/// like ScreenAnchor but use the HUD stack 
/// </summary>
public class ScreenAnchorHud : BaseMonoBehaviour
{
  public TextAnchor anchor;

  public Camera cameraProjection;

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
    updatePosition();
  }

  private void updatePosition()
  {
    // Does nothing until both the stack and the camera exist.
    if (BtmAlimentaryStack.instance == null || cameraProjection == null)
    {
      return;
    }

    BtmAlimentaryStack stack = BtmAlimentaryStack.instance;

    // Only x is changed. Centre anchors stay where they are.
    switch (anchor)
    {
      case TextAnchor.UpperLeft:
      case TextAnchor.MiddleLeft:
      case TextAnchor.LowerLeft:
        {
          //Here we assume that in HUD space, X < 0 is the right of the screen.
          Vector3 vScreenRightMostFree = cameraProjection.ScreenToWorldPoint(stack.GetLeftBoundScreen());
          transform.positionX(vScreenRightMostFree.x);
        }
        break;

      case TextAnchor.UpperRight:
      case TextAnchor.MiddleRight:
      case TextAnchor.LowerRight:
        {
          //Here we assume that in HUD space, X > 0 is the left of the screen.
          Vector3 vScreenLeftMostFree = cameraProjection.ScreenToWorldPoint(stack.GetRightBoundScreen());
          transform.positionX(vScreenLeftMostFree.x);
        }
        break;
    }
  }
}
