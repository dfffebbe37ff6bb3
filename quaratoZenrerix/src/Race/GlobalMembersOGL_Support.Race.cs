// Racing-engine stand-in: the race camera's matrices (nothing 3D is drawn with them) and the fade-in.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersOGL_Support
    {
        // 1 = black, 0 = clear; the race fades in from black
        public static float gFadeAlpha;

        // a 1x1 white texture for the fade and the HUD's plain shapes
        public static Texture2D gWhiteTexture;

        /// <summary>
        /// Places the current local player's camera (normal or rear view) and updates the view matrices.
        /// </summary>
        public static void OGL_Camera_SetPlacementAndUpdateMatrices()
        {
            int slot = (GlobalMembersMain.gMultiplayerMode == MultiplayerMode.Split &&
                        GlobalMembersPlayer.gLocalPlayerNum == GlobalMembersPlayer.LOCAL_PLAYER2) ? 1 : 0;
            Vector3 from = new Vector3(0f, 150f, 300f);
            if (GlobalMembersCamera.gCameraMode[slot] == CameraMode.CAMERA_TYPE_REARVIEW)
            {
                from.Z = -from.Z;
            }
            gLocalToViewMatrix = Matrix.CreateLookAt(from, Vector3.Zero, Vector3.Up);
            gViewToFrustumMatrix = Matrix.CreatePerspectiveFieldOfView(1.1f, gCurrentAspectRatio, 10f, 4000f);
            gLocalToFrustumMatrix = gLocalToViewMatrix * gViewToFrustumMatrix;
        }

        /// <summary>
        /// Draws the fade over the view (inside an open sprite batch) and fades it out over half a second.
        /// </summary>
        public static void UpdateFade()
        {
            if (gFadeAlpha <= 0f || gWhiteTexture == null)
            {
                return;
            }
            Viewport viewport = graphicsDevice.Viewport;
            GlobalMembersSprites.gSpriteBatch.Draw(gWhiteTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * gFadeAlpha);
            gFadeAlpha = Math.Max(0f, gFadeAlpha - GlobalMembersMisc.gFramesPerSecondFrac * 2f);
        }
    }
}
