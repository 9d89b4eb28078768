/*
 * Reuses BackgroundPlane unchanged under its own component type.
 */
using UnityEngine;


public class BackgroundWater : BackgroundPlane {

}
