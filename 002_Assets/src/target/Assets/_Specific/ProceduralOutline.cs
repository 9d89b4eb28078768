/*
 * Serializable data describing one block mesh: the mesh itself, the vertex range of its fill
 * quads, and its outline quads. Each outline quad is given by its first vertex index and the edges
 * it covers.
 */
using UnityEngine;

[System.Serializable]
public class OutlineQuad {
    public int vertex;
    public Edge edges;
}

[System.Serializable]
public class BlockMesh {
    
    /*
        Example : full block
            +-----+-----+-----+-----+
            3  12     9  18     15  |
            |     |     |     |     |
            o-----o-----o-----o-----+
            |     |     |     |     |
            |     |     |     |     |
            +-----+-----+-----+-----o
            2  13     8  19     14  |
            |     |     |     |     |
            o-----o-----o-----o-----+
            |     |     |     |     |
            |     |     |     |     |
            +-----+-----+-----o-----o
            1  10     7  20     16  |
            |     |     |     |     |
            o-----o-----o-----o-----+
            |     |     |     |     |
            |     |     |     |     |
            +-----+-----+-----+-----+ 
            0 11    6   21    17
            ^                       ^
            fillStartIndex          fillEndIndex
    */

    public Mesh mesh;
    /// <summary>
    /// fillEndIndex is exclusive, because the fill UV loop runs only while the index is below it.
    /// </summary>
    public int fillStartIndex;
    public int fillEndIndex;
    public OutlineQuad[] outlineQuads;

    /// <summary>
    /// Resets the index range and drops the outline list, leaving the mesh assigned.
    /// </summary>
    public void clear() {
        fillStartIndex = 0;
        fillEndIndex = 0;
        outlineQuads = null;
    }
}
