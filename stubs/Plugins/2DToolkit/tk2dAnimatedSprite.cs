// Stand-in for 2D Toolkit's sprite animation (tk2dAnimatedSprite, tk2dSpriteAnimation, its clips and frames):
// a played clip steps through its frames at its fps on the frame loop, and a clip that does not loop stops
// on its last frame.
using System;
using UnityEngine;

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    public enum WrapMode { Loop, Once }

    public string name = "";
    public float fps = 30f;
    public WrapMode wrapMode = WrapMode.Loop;
    public tk2dSpriteAnimationFrame[] frames;
}

[Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
}

public class tk2dAnimatedSprite : tk2dSprite
{
    [SerializeField] tk2dSpriteAnimation _library;
    tk2dSpriteAnimationClip _clip;
    float _clipTime;

    public tk2dSpriteAnimation Library
    {
        get { return _library; }
        set { _library = value; }
    }

    /// <summary>
    /// Plays the library's clip of that name from its first frame; a name not in the library is
    /// logged and nothing plays.
    /// </summary>
    public void Play(string name)
    {
        _clip = null;
        if (_library != null && _library.clips != null)
        {
            foreach (tk2dSpriteAnimationClip clip in _library.clips)
            {
                if (clip != null && clip.name == name)
                {
                    _clip = clip;
                    break;
                }
            }
        }
        if (_clip == null)
        {
            Debug.LogWarning("tk2dAnimatedSprite: no clip named '" + name + "' in " + (_library != null ? _library.name : "no library"));
            return;
        }
        _clipTime = 0f;
        ShowFrame(0);
    }

    void Update()
    {
        if (_clip == null)
        {
            return;
        }
        _clipTime += Time.deltaTime;
        int count = _clip.frames != null ? _clip.frames.Length : 0;
        int frame = (int)(_clipTime * _clip.fps);
        if (_clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && frame >= count)
        {
            ShowFrame(count - 1);
            _clip = null;
            return;
        }
        ShowFrame(count > 0 ? frame % count : 0);
    }

    void ShowFrame(int index)
    {
        if (_clip.frames == null || index < 0 || index >= _clip.frames.Length)
        {
            return;
        }
        tk2dSpriteAnimationFrame frame = _clip.frames[index];
        _collection = frame.spriteCollection;
        _spriteId = frame.spriteId;
    }
}
