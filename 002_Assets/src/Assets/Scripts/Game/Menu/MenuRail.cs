/*
 * Scrolls a sprite's texture sideways by the distance a followed transform moved along x,
 * converting world units to UV through the sprite's x scale.
 */
using UnityEngine;

public class MenuRail : BaseMonoBehaviour
{
    public Transform robotToFollow;
    public PlaneXY sprite;

    float lastRobotX;
    float posToUvRatio;


    protected void Start () {
        lastRobotX = robotToFollow.position.x;
        // For example, a local x scale of 4 gives 0.25, so a 2-unit move shifts the UV by 0.5.
        posToUvRatio = 1 / sprite.transform.localScale.x;
    }

    protected void LateUpdate () {
        float robotX = robotToFollow.position.x;
        sprite.uvPosition.x += (robotX - lastRobotX) * posToUvRatio;
        lastRobotX = robotX;
    }
}
