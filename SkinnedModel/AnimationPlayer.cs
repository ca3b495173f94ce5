using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays one clip of a skinned model and computes its bone, world and skin transforms.
    /// </summary>
    public class AnimationPlayer
    {
        /// <summary>
        /// Local transform of each bone; callers may blend into their own array and pass it to
        /// UpdateWorldTransforms.
        /// </summary>
        public Matrix[] boneTransforms;

        private Matrix[] worldTransforms;
        private Matrix[] skinTransforms;
        private SkinningData skinningData;
        private AnimationClip currentClip;

        public AnimationPlayer(SkinningData skinningData)
        {
            this.skinningData = skinningData;
            boneTransforms = skinningData.BindPose.ToArray();
            worldTransforms = new Matrix[boneTransforms.Length];
            skinTransforms = new Matrix[boneTransforms.Length];
        }

        /// <summary>
        /// Starts the clip; the bone transforms hold its first frame at once.
        /// </summary>
        public void StartClip(AnimationClip clip)
        {
            currentClip = clip;
            SetPose(TimeSpan.Zero);
        }

        /// <summary>
        /// Restarts the current clip, or the model's first clip when none was started.
        /// </summary>
        public void StartClip()
        {
            StartClip(currentClip ?? skinningData.AnimationClips.Values.FirstOrDefault());
        }

        /// <summary>
        /// Bone, world and skin transforms in one call; time as in UpdateBoneTransforms.
        /// </summary>
        public void Update(float time, Matrix rootTransform)
        {
            UpdateBoneTransforms(time);
            UpdateWorldTransforms(rootTransform, boneTransforms);
            UpdateSkinTransforms();
        }

        /// <summary>
        /// Looping: time is the position as a fraction of the clip, wrapped into [0, 1), so clips of
        /// other lengths played with one phase stay in step.
        /// </summary>
        public void UpdateBoneTransforms(float time)
        {
            if (currentClip == null)
                return;
            time -= (float)Math.Floor(time);
            SetPose(TimeSpan.FromTicks((long)(currentClip.Duration.Ticks * (double)time)));
        }

        /// <summary>
        /// Not looping: seconds from the start, held at the last frame.
        /// </summary>
        public void UpdateBoneTransformsOnce(float seconds)
        {
            if (currentClip == null)
                return;
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(seconds, 0f));
            SetPose(time < currentClip.Duration ? time : currentClip.Duration);
        }

        public void UpdateWorldTransforms(Matrix rootTransform, Matrix[] boneTransforms)
        {
            for (int bone = 0; bone < worldTransforms.Length; bone++)
            {
                int parent = skinningData.SkeletonHierarchy[bone];
                worldTransforms[bone] = boneTransforms[bone] * (parent < 0 ? rootTransform : worldTransforms[parent]);
            }
        }

        public void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < skinTransforms.Length; bone++)
                skinTransforms[bone] = skinningData.InverseBindPose[bone] * worldTransforms[bone];
        }

        public Matrix[] GetBoneTransforms()
        {
            return boneTransforms;
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }

        private void SetPose(TimeSpan time)
        {
            skinningData.BindPose.CopyTo(boneTransforms);
            if (currentClip != null)
                currentClip.GetPose(time, boneTransforms);
        }
    }
}
