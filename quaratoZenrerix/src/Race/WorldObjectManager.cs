// Racing-engine stand-in: level models are empty placeholder models built in code, and world objects draw nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public static class WorldObjectManager
    {
        // the current track's scenery
        public static Model LevelModel;

        /// <summary>
        /// Stands in for loading a level's model group (name, number of sub-models): an empty model.
        /// </summary>
        public static Model LoadAndPrimeBG3DModelGroup(ContentManager content, string name, int numModels)
        {
            IGraphicsDeviceService service = (IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new Model(service.GraphicsDevice, new List<ModelBone>(), new List<ModelMesh>());
        }
    }

    public static class WorldObject
    {
        /// <summary>
        /// Draws a plain (non-skeleton, non-sprite) object: the stand-in has no geometry for it.
        /// </summary>
        public static void DoDraw(ObjNode node, Matrix view, Matrix projection, Vector3 cameraFrom, Vector3 cameraTo)
        {
        }
    }
}
