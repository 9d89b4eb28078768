/*
 * Registers as Manager.camera on enable and turns oneshot plays into main-camera shakes at x, y.
 */
using UnityEngine;

public class CameraEffectManager : MonoBehaviour
{
    void OnEnable()
    {
        Manager.camera = this;
    }

    public void play(CameraEffectOneshot _oneshot, Vector3 _position)
    {
        BtmMain.Instance.MainCamera.Shake(_oneshot, _position.x, _position.y);
    }
}
