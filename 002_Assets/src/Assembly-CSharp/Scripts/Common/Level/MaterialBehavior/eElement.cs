// Element that an actor carries or that touches it (fire, electricity, beams, blasts).
public enum eElement
{
	None,
	Neutral,
	Fire,
	HighVoltageBeam,
	LaserBeam,
	MagnetBeam,
	ResetBeam,
	TNTBlow,
	Air,
}
