using UnityEngine;


/// <summary>
/// Mirror blocks fly on MagnetBeam the same way metal does, but carry no charge.
/// </summary>
public class MirrorMaterialBehavior : MagnetCommonMaterialBehavior {
	
	// CONSTANTS
	// SERIALIZED ATTRIBUTES
	// NON-SERIALIZED ATTRIBUTES
	// ABSTRACT Impl
	protected override eElement GetFlyReactElement() { 
		return eElement.MagnetBeam;
	}
}
