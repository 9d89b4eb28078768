/*
 * Switches a Vignetting object between three modes and forwards colour and scale to it.
 */
using UnityEngine;

public class TestVignetting : BaseMonoBehaviour {
  public enum Mode {
    None,
    Sprite,
    MeshCorner,
  };

  public Vignetting vignettingMesh;

  public Mode mode = Mode.MeshCorner;

  void Start() {
    this.applyMode();
  }

  /// <summary>
  /// Reapplies the mode when it is edited in the inspector.
  /// </summary>
  void OnValidate() {
    this.applyMode();
  }

  public Color color {
    set {
      this.vignettingMesh.color = value;
    }
    get {
      return this.vignettingMesh.color;
    }
  }

  public Vector3 scale {
    set {
      this.vignettingMesh.scale = value;
    }
    get {
      return this.vignettingMesh.scale;
    }
  }

  /// <summary>
  /// Cycles None, Sprite, MeshCorner, then back to None.
  /// </summary>
  public void NextMode() {
    switch (this.mode) {
    case Mode.None:
      this.SetMode(Mode.Sprite);
      break;
    case Mode.Sprite:
      this.SetMode(Mode.MeshCorner);
      break;
    case Mode.MeshCorner:
      this.SetMode(Mode.None);
      break;
    }
  }
  public void SetMode(Mode _mode) {
    this.mode = _mode;
    this.applyMode();
  }
  /// <summary>
  /// Only MeshCorner shows the vignetting mesh; None and Sprite both hide it.
  /// </summary>
  private void applyMode() {
    switch (this.mode) {
    case Mode.None:
      this.vignettingMesh.gameObject.SetActive(false);
      break;
    case Mode.MeshCorner:
      this.vignettingMesh.gameObject.SetActive(true);
      break;
    case Mode.Sprite:
      this.vignettingMesh.gameObject.SetActive(false);
      break;
    }
  }
}
