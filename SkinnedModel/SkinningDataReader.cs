/*
 * Rebuilds SkinningData from the content stream. It reads a count of animation clips, and for each
 * clip its name, its duration in ticks and a count-prefixed list of keyframes, each an int, a tick
 * time and a matrix. It then reads a bone count, and for each bone its bind pose, inverse bind
 * pose, parent index and name. No field is tagged, so reads must follow the written order exactly.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// Reads the SkinningData that the content processor stores in a skinned model's Tag.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            Dictionary<string, AnimationClip> animationClips = new Dictionary<string, AnimationClip>();
            int clipCount = input.ReadInt32();
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                TimeSpan duration = new TimeSpan(input.ReadInt64());
                int keyframeCount = input.ReadInt32();
                List<Keyframe> keyframes = new List<Keyframe>(keyframeCount);
                for (int k = 0; k < keyframeCount; k++)
                    keyframes.Add(new Keyframe(input.ReadInt32(), new TimeSpan(input.ReadInt64()), input.ReadMatrix()));
                // Dictionary.Add throws ArgumentException on a repeated clip name, which fails the
                // whole load.
                animationClips.Add(name, new AnimationClip(duration, keyframes));
            }

            int boneCount = input.ReadInt32();
            List<Matrix> bindPose = new List<Matrix>(boneCount);
            List<Matrix> inverseBindPose = new List<Matrix>(boneCount);
            List<int> skeletonHierarchy = new List<int>(boneCount);
            Dictionary<string, int> boneIndices = new Dictionary<string, int>();
            for (int bone = 0; bone < boneCount; bone++)
            {
                bindPose.Add(input.ReadMatrix());
                inverseBindPose.Add(input.ReadMatrix());
                skeletonHierarchy.Add(input.ReadInt32());
                // The indexer overwrites, so a repeated bone name keeps the index of the last bone
                // that used it.
                boneIndices[input.ReadString()] = bone;
            }
            return new SkinningData(animationClips, bindPose, inverseBindPose, skeletonHierarchy, boneIndices);
        }
    }
}
