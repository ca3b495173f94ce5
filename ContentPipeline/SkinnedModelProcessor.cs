/*
 * Turns an imported model that has a skeleton into a skinned model. It flattens the skeleton into
 * indexed bones and collects each bone's bind transform, inverse absolute bind transform, parent
 * index and a name-to-index map. It converts every animation into one time-sorted keyframe list.
 * The standard model processor then builds the meshes with SkinnedEffect, and the result carries
 * all of this as SkinningData in its Tag.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using SkinnedModel;

namespace ContentPipeline
{
    /// <summary>
    /// Builds a skinned model drawn with SkinnedEffect; its Tag holds the SkinningData (skeleton,
    /// bone names and every animation by name).
    /// </summary>
    [ContentProcessor(DisplayName = "Skinned Model")]
    public class SkinnedModelProcessor : ModelProcessor
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            BoneContent skeleton = MeshHelper.FindSkeleton(input);
            if (skeleton == null)
                throw new InvalidContentException("No skeleton found in the model.", input.Identity);

            IList<BoneContent> bones = MeshHelper.FlattenSkeleton(skeleton);
            List<Matrix> bindPose = new List<Matrix>();
            List<Matrix> inverseBindPose = new List<Matrix>();
            List<int> skeletonHierarchy = new List<int>();
            Dictionary<string, int> boneIndices = new Dictionary<string, int>();
            for (int i = 0; i < bones.Count; i++)
            {
                bindPose.Add(bones[i].Transform);
                // Inverse of the bone's absolute bind transform, which takes a vertex from model
                // space into that bone's space.
                inverseBindPose.Add(Matrix.Invert(bones[i].AbsoluteTransform));
                // The root's parent is not a BoneContent in the list, so IndexOf gives -1 as the
                // root's parent index.
                skeletonHierarchy.Add(bones.IndexOf(bones[i].Parent as BoneContent));
                boneIndices[bones[i].Name] = i;
            }

            Dictionary<string, AnimationClip> animationClips = new Dictionary<string, AnimationClip>();
            foreach (KeyValuePair<string, AnimationContent> animation in skeleton.Animations)
            {
                List<Keyframe> keyframes = new List<Keyframe>();
                foreach (KeyValuePair<string, AnimationChannel> channel in animation.Value.Channels)
                {
                    int bone;
                    // Channels for nodes that are not bones of this skeleton are dropped.
                    if (!boneIndices.TryGetValue(channel.Key, out bone))
                        continue;
                    foreach (AnimationKeyframe keyframe in channel.Value)
                        keyframes.Add(new Keyframe(bone, keyframe.Time, keyframe.Transform));
                }
                // Keyframes of all bones are merged into one list; OrderBy is stable, so keys with
                // equal times keep their channel order.
                animationClips[animation.Key] = new AnimationClip(animation.Value.Duration,
                    keyframes.OrderBy(keyframe => keyframe.Time).ToList());
            }

            // Set before base.Process so the materials are built for SkinnedEffect.
            DefaultEffect = MaterialProcessorDefaultEffect.SkinnedEffect;
            ModelContent model = base.Process(input, context);
            model.Tag = new SkinningData(animationClips, bindPose, inverseBindPose, skeletonHierarchy, boneIndices);
            return model;
        }
    }
}
