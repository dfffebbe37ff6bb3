// Racing-engine stand-in: skeleton animation; every bone keeps its bind pose (identity skin transforms).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public static class GlobalMembersSkeletonJoints
    {
        // the skinning matrices of the object last updated (shared by all skeletons)
        public static Matrix[] skinTransforms = NewBindPose();

        private static Matrix[] NewBindPose()
        {
            Matrix[] transforms = new Matrix[SkinnedEffect.MaxBones];
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i] = Matrix.Identity;
            }
            return transforms;
        }
    }

    public static class GlobalMembersBones
    {
        /// <summary>
        /// Fills skinTransforms for this skeleton object: the bind pose.
        /// </summary>
        public static void UpdateSkinnedGeometry(ref ObjNode theNode)
        {
            Matrix[] transforms = GlobalMembersSkeletonJoints.skinTransforms;
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i] = Matrix.Identity;
            }
        }
    }
}
