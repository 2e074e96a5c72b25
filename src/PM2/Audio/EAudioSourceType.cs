namespace PM2.Audio
{
	// What an audio source plays, for the volume and enable settings of its kind.
	public enum EAudioSourceType
	{
		_Sfx2D,
		_Sfx3D,
		_Music2D,
		_Music3D,
		_Ambiance2D,
		_Ambiance3D
	}
}
