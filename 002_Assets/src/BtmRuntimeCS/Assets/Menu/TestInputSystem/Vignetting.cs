/*
 * Builds a rectangular vignette frame as one procedural mesh of eight quads, four corners and four
 * bands, around an area horizontalLength by verticalLenght. buildMesh creates the ProceduralMesh
 * once and clears it on later calls. It runs on Awake, on inspector edits, also in edit mode, and
 * whenever scale is set. The color setter repaints the existing mesh without rebuilding it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Vignetting : BaseMonoBehaviour {
  private ProceduralMesh proceduralMesh = null;

  /// <summary>
  /// This is the side of each square corner quad. Each length must be at least twice this value, or
  /// the band sizes in buildMesh come out negative.
  /// </summary>
  public float cornerWidth = 1;
  public float horizontalLength = 1;
  public float verticalLenght = 1;

  /// <summary>
  /// buildMesh reuses this, so a rebuild keeps the last colour.
  /// </summary>
  Color meshColor = Color.black;
  public Color color {
    set {
      this.meshColor = value;
      this.proceduralMesh.setColor(value);
      this.proceduralMesh.apply();
      this.GetComponent<MeshFilter>().sharedMesh = this.proceduralMesh.mesh;
    }
    get {
      return this.meshColor;
    }
  }

  public Vector3 scale {
    set {
      // Only x is doubled, so get does not return what was set: setting (3, 2, 0) and then reading
      // gives (6, 2, 1).
      horizontalLength = value.x * 2;
      verticalLenght = value.y;
      this.buildMesh();
    }
    get {
      return new Vector3(horizontalLength, verticalLenght, 1f);
    }
  }

  void Awake() {
    this.buildMesh();
  }

  void OnValidate() {
    this.buildMesh();
  }

  void buildMesh() {
    if (this.proceduralMesh == null) {
      this.proceduralMesh = new ProceduralMesh();
      this.proceduralMesh.init();
    } else {
      this.proceduralMesh.clear();
    }

    // These are the band lengths between corners. Example: lengths 10 and 6 with cornerWidth 1
    // give 8 and 4.
    float horizontalLength2 = this.horizontalLength - 2 * this.cornerWidth;
    float verticalLenght2 = this.verticalLenght - 2 * this.cornerWidth;

    // The offset is minus half of each total length, (-5, -3) in that example, for quads laid out
    // from (0, 0). The corners share UV rect (0, 0, 1, 1) and differ only in the two flags.
    // Horizontal bands use (1, 0, 1, 1) and vertical bands use (0, 0, 1, 0).
    Vector2 offset = new Vector2(
      -this.cornerWidth - horizontalLength2 * 0.5f,
      -this.cornerWidth - verticalLenght2 * 0.5f);

    // upper left corner
    this.proceduralMesh.addQuad(
      new Rect(0, 0, this.cornerWidth, this.cornerWidth),
      new Rect(0, 0, 1, 1),
      offset,
      false, true);
    
    // upper band
    this.proceduralMesh.addQuad(
      new Rect(this.cornerWidth, 0, horizontalLength2, this.cornerWidth),
      new Rect(1, 0, 1, 1),
      offset,
      false, true);
    
    // upper right corner
    this.proceduralMesh.addQuad(
      new Rect(
        this.cornerWidth + horizontalLength2, 0,
        this.cornerWidth, this.cornerWidth),
      new Rect(0, 0, 1, 1),
      offset,
      true, true);
    
    // right band
    this.proceduralMesh.addQuad(
      new Rect(
        this.cornerWidth + horizontalLength2, this.cornerWidth,
        this.cornerWidth, verticalLenght2),
      new Rect(0, 0, 1, 0),
      offset,
      true, false);
    
    // lower right corner
    this.proceduralMesh.addQuad(
      new Rect(
        this.cornerWidth + horizontalLength2, this.cornerWidth + verticalLenght2,
        this.cornerWidth, this.cornerWidth),
      new Rect(0, 0, 1, 1),
      offset,
      true, false);
    
    // lower band
    this.proceduralMesh.addQuad(
      new Rect(this.cornerWidth,
               this.cornerWidth + verticalLenght2,
               horizontalLength2, this.cornerWidth),
      new Rect(1, 0, 1, 1),
      offset,
      false, false);
    
    // left band
    this.proceduralMesh.addQuad(
      new Rect(0,
               this.cornerWidth,
               this.cornerWidth, verticalLenght2),
      new Rect(0, 0, 1, 0),
      offset,
      false, false);
    
    // lower left corner
    this.proceduralMesh.addQuad(
      new Rect(0, this.cornerWidth + verticalLenght2,
               this.cornerWidth, this.cornerWidth),
      new Rect(0, 0, 1, 1),
      offset,
      false, false);
    
    // Applies the kept colour, then hands the mesh to the MeshFilter as its shared mesh.
    this.proceduralMesh.setColor(this.color);
    this.proceduralMesh.apply();
    this.GetComponent<MeshFilter>().sharedMesh = this.proceduralMesh.mesh;
  }
}
