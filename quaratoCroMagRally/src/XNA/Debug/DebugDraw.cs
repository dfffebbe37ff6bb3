using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace quarato.XNA.Debug
{
    /// <summary>
    /// Collects debug shapes (wire spheres) queued while a frame is drawn.
    /// </summary>
    public class DebugDraw
    {
        List<KeyValuePair<BoundingSphere, Color>> spheres = new List<KeyValuePair<BoundingSphere, Color>>();

        public void DrawWireSphere(BoundingSphere sphere, Color color)
        {
            spheres.Add(new KeyValuePair<BoundingSphere, Color>(sphere, color));
        }
    }
}
