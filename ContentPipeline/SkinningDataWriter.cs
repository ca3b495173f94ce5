/*
 * Serializes SkinningData into the compiled content. It writes a clip count, then for each clip
 * its name, duration ticks, keyframe count and keyframes (bone index, time ticks, matrix). It then
 * writes a bone count and, for each bone, its bind pose, inverse bind pose, parent index and name.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using SkinnedModel;

namespace ContentPipeline
{
    /// <summary>
    /// Writes SkinningData in the layout that SkinnedModel.SkinningDataReader reads.
    /// </summary>
    [ContentTypeWriter]
    public class SkinningDataWriter : ContentTypeWriter<SkinningData>
    {
        protected override void Write(ContentWriter output, SkinningData value)
        {
            output.Write(value.AnimationClips.Count);
            foreach (KeyValuePair<string, AnimationClip> clip in value.AnimationClips)
            {
                output.Write(clip.Key);
                output.Write(clip.Value.Duration.Ticks);
                output.Write(clip.Value.Keyframes.Count);
                foreach (Keyframe keyframe in clip.Value.Keyframes)
                {
                    output.Write(keyframe.Bone);
                    output.Write(keyframe.Time.Ticks);
                    output.Write(keyframe.Transform);
                }
            }

            // Turns the name-to-index map into an array indexed by bone; a bone with no name entry
            // is written as an empty string.
            string[] boneNames = new string[value.BindPose.Count];
            foreach (KeyValuePair<string, int> bone in value.BoneIndices)
                boneNames[bone.Value] = bone.Key;
            output.Write(value.BindPose.Count);
            for (int bone = 0; bone < value.BindPose.Count; bone++)
            {
                output.Write(value.BindPose[bone]);
                output.Write(value.InverseBindPose[bone]);
                output.Write(value.SkeletonHierarchy[bone]);
                output.Write(boneNames[bone] ?? string.Empty);
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            // Assembly-qualified name of the reader type that loads this data at run time.
            return "SkinnedModel.SkinningDataReader, SkinnedModel";
        }
    }
}
