// Stand-in for 2D Toolkit's tk2dAnimatedSprite: plays named clips of its library on the frame loop.
using UnityEngine;

public class tk2dAnimatedSprite : tk2dSprite
{
	public tk2dSpriteAnimation anim;

	tk2dSpriteAnimationClip m_clip;
	bool m_playing;
	float m_clipTime;

	// The clip last asked for; a clip the library lacks holds only its name.
	public tk2dSpriteAnimationClip CurrentClip { get { return m_clip; } }

	public void Play(string name)
	{
		tk2dSpriteAnimationClip clip = anim != null ? anim.GetClipByName(name) : null;
		m_clip = clip ?? new tk2dSpriteAnimationClip { name = name };
		m_clipTime = 0f;
		m_playing = m_clip.frames.Length > 0;
		ShowFrame(0);
	}

	public bool isPlaying()
	{
		return m_playing;
	}

	public bool isPlaying(string name)
	{
		return m_playing && m_clip.name == name;
	}

	protected void Update()
	{
		if (!m_playing)
			return;
		m_clipTime += Time.deltaTime;
		int frame = Mathf.FloorToInt(m_clipTime * m_clip.fps);
		int count = m_clip.frames.Length;
		if (m_clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && frame >= count)
		{
			ShowFrame(count - 1);
			m_playing = false;
			return;
		}
		ShowFrame(frame % count);
	}

	void ShowFrame(int frame)
	{
		if (frame < m_clip.frames.Length && m_clip.frames[frame] != null)
			spriteId = m_clip.frames[frame].spriteId;
	}
}
