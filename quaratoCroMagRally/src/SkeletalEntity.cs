using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using quarato.XNA;
using quarato.Zenrerix;
using quarato.XNA.Camera;
using quarato.XNA.Debug;

namespace quarato.CroMagRally
{
    /// <summary>
    /// Places an optional Model in the world from Position, Direction and Up. Draw builds a world
    /// matrix and renders each mesh, plus a yellow debug wire sphere per mesh. Collision tests
    /// compare bounding spheres, and Move and Animate are empty hooks for subclasses to fill in.
    /// </summary>
    public class SkeletalEntity : SpatialEntity
    {
        /// <summary>
        /// A Model of this entity.  Could be null.
        /// </summary>
        public Model Model { get; set; }

        public StatusBits StatusBits { get; set; }

        public SkeletalEntity()
        {
            Visible = true;
        }

        public virtual void Move(GameTime gameTime)
        {
        }

        public virtual void Animate(GameTime gameTime)
        {
        }

        public virtual void Draw(GraphicsDevice device, Camera camera, DebugDraw debugDraw)
        {
            Matrix world = Matrix.CreateWorld(Position, Direction, Up);
            // An entity without a Model draws nothing.
            if (Model != null)
                DrawModel(camera, world, debugDraw);
        }

        /// <summary>
        /// Takes the first mesh's sphere radius but moves its center to Position; the radius is not
        /// scaled. Unlike Draw, this requires a non-null Model with at least one mesh.
        /// </summary>
        public override BoundingSphere GetBoundingSphere()
        {
            BoundingSphere sphere = Model.Meshes[0].BoundingSphere;
            sphere.Center = Position;
            return sphere;
        }

        public override Boolean IsColliding(SpatialEntity other)
        {
            BoundingSphere thisSphere = GetBoundingSphere();
            return thisSphere.Intersects(other.GetBoundingSphere());
        }

        void DrawModel(Camera camera, Matrix world, DebugDraw debugDraw)
        {
            Model.Root.Transform = world;

            foreach (var mesh in Model.Meshes)
            {
                debugDraw.DrawWireSphere(mesh.BoundingSphere.Transform(world), Color.Yellow);

                // The foreach casts each effect to BasicEffect, so every effect on a mesh must be
                // a BasicEffect.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = world;
                    effect.View = camera.View;
                    effect.Projection = camera.Projection;
                    effect.EnableDefaultLighting();
                }
                mesh.Draw();
            }
        }
    }
}
