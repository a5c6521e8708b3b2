// Stand-in for Spine's skeleton data (Spine.Skeleton, Spine.SkeletonData, Spine.Animation): the animations of
// a skeleton with their durations, read from the skeleton's JSON export.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Spine
{
    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public float Duration { get; private set; }
    }

    public class SkeletonData
    {
        /// <summary>
        /// Duration given to every animation of a skeleton whose data is missing.
        /// </summary>
        public const float PlaceholderDuration = 1f;

        readonly List<Animation> _animations = new List<Animation>();
        readonly bool _placeholder;

        /// <summary>
        /// Reads the "animations" of a skeleton JSON export: an animation lasts until its last key
        /// ("time" anywhere in its timelines). Null json makes placeholder data that has every animation.
        /// </summary>
        public SkeletonData(string json)
        {
            _placeholder = json == null;
            if (_placeholder)
            {
                return;
            }
            JObject animations = JObject.Parse(json)["animations"] as JObject;
            if (animations == null)
            {
                return;
            }
            foreach (JProperty animation in animations.Properties())
            {
                float duration = 0f;
                if (animation.Value is JContainer timelines)
                {
                    foreach (JToken token in timelines.Descendants())
                    {
                        if (token is JProperty key && key.Name == "time" && (key.Value.Type == JTokenType.Float || key.Value.Type == JTokenType.Integer))
                        {
                            duration = Math.Max(duration, (float)key.Value);
                        }
                    }
                }
                _animations.Add(new Animation(animation.Name, duration));
            }
        }

        /// <summary>
        /// The animation of that name, or null if the skeleton has none.
        /// </summary>
        public Animation FindAnimation(string animationName)
        {
            if (_placeholder)
            {
                return new Animation(animationName, PlaceholderDuration);
            }
            foreach (Animation animation in _animations)
            {
                if (animation.Name == animationName)
                {
                    return animation;
                }
            }
            return null;
        }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; private set; }
    }
}
