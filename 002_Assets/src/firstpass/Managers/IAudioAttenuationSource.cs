// Where a sound comes from: its distance to the listener attenuates it.
public interface IAudioAttenuationSource
{
	bool IsAttenuationSourceDirty();
	float EvalutateDistance(AudioNode _node);
}
