using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersSkeletonObj
    {
        // the model of each loaded skeleton type
        public static Model[] gSkeletonModels = new Model[Enum.GetValues(typeof(SkeletonType)).Length];

        /// <summary>
        /// Loads a skeleton type's model: an empty placeholder model (there are no skeleton assets).
        /// </summary>
        public static void LoadASkeleton(ContentManager content, SkeletonType skeletonType)
        {
            if (gSkeletonModels[(int)skeletonType] != null)
            {
                return;
            }
            IGraphicsDeviceService service = (IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            gSkeletonModels[(int)skeletonType] = new Model(service.GraphicsDevice, new List<ModelBone>(), new List<ModelMesh>());
        }

        /// <summary>
        /// Makes a GENRE_SKELETON node of skeleton type newObjDef.type.
        /// </summary>
        public static ObjNode MakeNewSkeletonObject(ref NewObjectDefinition newObjDef)
        {
            ObjNode newNode = GlobalMembersObjects.MakeNewObject(ref newObjDef);
            newNode.Genre = Genre.GENRE_SKELETON;
            newNode.Skeleton = new SkeletonObjDataType();
            newNode.Skeleton.AnimNum = newObjDef.animNum;
            return newNode;
        }
    }
}
