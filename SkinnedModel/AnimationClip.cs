using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// One animation: keyframes of all bones, sorted by time.
    /// </summary>
    public class AnimationClip
    {
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        public TimeSpan Duration { get; private set; }

        public List<Keyframe> Keyframes { get; private set; }

        /// <summary>
        /// Writes the pose at the given time into bones, which hold the pose to start from: each bone
        /// takes its last keyframe at or before time.
        /// </summary>
        internal void GetPose(TimeSpan time, Matrix[] bones)
        {
            foreach (Keyframe keyframe in Keyframes)
            {
                if (keyframe.Time > time)
                    break;
                bones[keyframe.Bone] = keyframe.Transform;
            }
        }

        /// <summary>
        /// Cuts the first part of the clip. The pose at the cut, built on the bind pose, becomes the
        /// first frame, so bones whose keys lay only before the cut keep their pose.
        /// </summary>
        public void RemoveHeaderClip(TimeSpan cut, List<Matrix> bindPose)
        {
            Matrix[] pose = bindPose.ToArray();
            GetPose(cut, pose);
            bool[] keyAtCut = new bool[pose.Length];

            List<Keyframe> keyframes = new List<Keyframe>();
            foreach (Keyframe keyframe in Keyframes)
            {
                if (keyframe.Time < cut)
                    continue;
                if (keyframe.Time == cut)
                    keyAtCut[keyframe.Bone] = true;
                keyframes.Add(new Keyframe(keyframe.Bone, keyframe.Time - cut, keyframe.Transform));
            }
            for (int bone = pose.Length - 1; bone >= 0; bone--)
            {
                if (!keyAtCut[bone])
                    keyframes.Insert(0, new Keyframe(bone, TimeSpan.Zero, pose[bone]));
            }

            Keyframes = keyframes;
            Duration = cut < Duration ? Duration - cut : TimeSpan.Zero;
        }

        /// <summary>
        /// Cuts the last part of the clip.
        /// </summary>
        public void RemoveEndClip(TimeSpan cut)
        {
            Duration = cut < Duration ? Duration - cut : TimeSpan.Zero;
            Keyframes.RemoveAll(keyframe => keyframe.Time > Duration);
        }
    }
}
