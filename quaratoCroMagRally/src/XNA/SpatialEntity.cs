using Microsoft.Xna.Framework;

namespace quarato.XNA
{
    /// <summary>
    /// Something placed in the 3D world that can collide with other such things.
    /// </summary>
    public abstract class SpatialEntity
    {
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 Up { get; set; }
        public bool Visible { get; set; }

        public abstract BoundingSphere GetBoundingSphere();

        public abstract bool IsColliding(SpatialEntity other);
    }
}
