using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// The skeleton and animations of a skinned model, stored in the model's Tag.
    /// </summary>
    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy, Dictionary<string, int> boneIndices)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
            BoneIndices = boneIndices;
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>
        /// Local transform of each bone, relative to its parent.
        /// </summary>
        public List<Matrix> BindPose { get; private set; }

        /// <summary>
        /// Mesh space to bone space, per bone.
        /// </summary>
        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>
        /// Parent index of each bone (-1 for the root); a parent always comes before its children.
        /// </summary>
        public List<int> SkeletonHierarchy { get; private set; }

        /// <summary>
        /// Bone name to bone index.
        /// </summary>
        public Dictionary<string, int> BoneIndices { get; private set; }
    }
}
