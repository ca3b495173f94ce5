/*
 * Builds a two-bone rig in code and drives its single clip through animation players. It samples
 * keyframes at the start, at a looping phase and at a held end time. It blends two players' bone
 * transforms into world and skin matrices, and cuts time off both ends of a clip while keeping the
 * pose at each cut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SkinnedModel;
using Xunit;

namespace NorroFen.Tests
{
    public class AnimationTests
    {
        static readonly Matrix A = Matrix.CreateRotationZ(0.5f), B = Matrix.CreateRotationZ(1f),
            C = Matrix.CreateRotationX(1f), D = Matrix.CreateRotationY(1f), E = Matrix.CreateTranslation(0, 2, 0);

        static Keyframe Key(int bone, double seconds, Matrix transform)
        {
            return new Keyframe(bone, TimeSpan.FromSeconds(seconds), transform);
        }

        // Bone 0 is the root, bone 1 its child one unit up.
        static SkinningData Rig(double seconds, params Keyframe[] keys)
        {
            AnimationClip clip = new AnimationClip(TimeSpan.FromSeconds(seconds), keys.ToList());
            return new SkinningData(new Dictionary<string, AnimationClip> { { "Take 001", clip } },
                new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, 1, 0) },
                new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, -1, 0) },
                new List<int> { -1, 0 }, new Dictionary<string, int> { { "Root", 0 }, { "Child", 1 } });
        }

        [Fact]
        public void PlayerGivesKeyframesAtTheirTimesAndSkinsTheBlendedBones()
        {
            SkinningData data = Rig(2, Key(0, 0, A), Key(0, 1, B), Key(1, 1, E));
            AnimationPlayer idle = new AnimationPlayer(data), walk = new AnimationPlayer(data);
            idle.StartClip(data.AnimationClips["Take 001"]);
            // Bone 1 has no key at time 0, so it shows its bind pose until its key at 1 s.
            Assert.Equal(new[] { A, data.BindPose[1] }, idle.GetBoneTransforms());

            walk.StartClip();
            walk.UpdateBoneTransforms(1.4f); // looping phase as a fraction of the 2 s clip: 0.8 s
            Assert.Equal(new[] { A, data.BindPose[1] }, walk.GetBoneTransforms());
            // Read as a fraction of the 2 s clip, 0.6 stands at 1.2 s, past both bones' keys at 1
            // s.
            walk.UpdateBoneTransforms(0.6f);
            Assert.Equal(new[] { B, E }, walk.GetBoneTransforms());
            idle.UpdateBoneTransformsOnce(7f); // seconds, held at the end
            Assert.Equal(new[] { B, E }, idle.GetBoneTransforms());

            // Restarting puts idle back at A and the bind pose, so the half-way blend mixes that
            // pose with walk's B and E.
            idle.StartClip();
            Matrix[] blended = new Matrix[2];
            for (int i = 0; i < blended.Length; i++)
                blended[i] = Matrix.Lerp(idle.GetBoneTransforms()[i], walk.GetBoneTransforms()[i], 0.5f);
            Matrix root = Matrix.CreateTranslation(3, 0, 0);
            walk.UpdateWorldTransforms(root, blended);
            walk.UpdateSkinTransforms();
            // The child's world matrix is its blended local times the root bone's local times the
            // root transform, and the skin matrix puts the inverse bind pose first.
            Assert.Equal(data.InverseBindPose[1] * blended[1] * blended[0] * root, walk.GetSkinTransforms()[1]);
        }

        [Fact]
        public void HeaderAndEndCutsShortenTheClipAndKeepThePoseAtTheCut()
        {
            SkinningData data = Rig(3, Key(0, 0, A), Key(0, 0.25, B), Key(1, 0.5, E), Key(0, 1, C), Key(0, 2.5, D));
            AnimationClip clip = data.AnimationClips["Take 001"];
            // Dropping the first 0.5 s moves B (bone 0's last key before the cut) and bone 1's E
            // to time 0, moves C from 1 s to 0.5 s, and drops A.
            clip.RemoveHeaderClip(TimeSpan.FromMilliseconds(500), data.BindPose);
            // The 3 s clip lasts 2.5 s after the header cut; taking 1 s off the end leaves 1.5 s
            // and drops D, which now sat at 2 s.
            clip.RemoveEndClip(TimeSpan.FromMilliseconds(1000));

            Assert.Equal(TimeSpan.FromSeconds(1.5), clip.Duration);
            Assert.Equal(new[] { "0@0", "1@0", "0@0.5" },
                clip.Keyframes.Select(k => k.Bone + "@" + k.Time.TotalSeconds));
            AnimationPlayer player = new AnimationPlayer(data);
            player.StartClip(clip);
            Assert.Equal(new[] { B, E }, player.GetBoneTransforms());
        }
    }
}
