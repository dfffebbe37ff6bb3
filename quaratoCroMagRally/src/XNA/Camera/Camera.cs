using Microsoft.Xna.Framework;

namespace quarato.XNA.Camera
{
    /// <summary>
    /// The view and projection a 3D entity is drawn with.
    /// </summary>
    public class Camera
    {
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
    }
}
