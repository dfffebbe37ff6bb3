/*
 * Holds the rendering globals: the graphics device that CroMag_Initialize sets, the aspect ratio
 * and three transform matrices. It also holds the view-definition types, whose defaults
 * OGL_NewViewDef writes over. OGL_PushState and OGL_PopState save and restore four device states
 * on one shared last-in, first-out stack, so each push must be paired with a pop in nested order.
 * A pop with no matching push does nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public class OGLCameraDefType
    {
        public Vector3 from;
        public Vector3 to;
        public Vector3 up;
        public float fov;
        public float hither;
        public float yon;
    }

    public class OGLLightDefType
    {
        public Color ambientColor;
    }

    /// <summary>
    /// A view's set-up: its camera and its lights.
    /// </summary>
    public class OGLSetupInputType
    {
        public OGLCameraDefType camera = new OGLCameraDefType();
        public OGLLightDefType lights = new OGLLightDefType();
    }

    public static partial class GlobalMembersOGL_Support
    {
        public static GraphicsDevice graphicsDevice;
        public static float gCurrentAspectRatio = 16f / 9f;

        public static Matrix gLocalToViewMatrix = Matrix.Identity;
        public static Matrix gViewToFrustumMatrix = Matrix.Identity;
        /// <summary>
        /// CullTestAllObjects builds its BoundingFrustum from this matrix, so it must be current
        /// for the frame's camera before culling runs.
        /// </summary>
        public static Matrix gLocalToFrustumMatrix = Matrix.Identity;

        struct DeviceState
        {
            public BlendState blend;
            public DepthStencilState depthStencil;
            public RasterizerState rasterizer;
            public SamplerState sampler0;
        }

        static Stack<DeviceState> gStateStack = new Stack<DeviceState>();

        /// <summary>
        /// Resets a view definition to the defaults.
        /// </summary>
        public static void OGL_NewViewDef(OGLSetupInputType viewDef)
        {
            viewDef.camera.from = new Vector3(0f, 0f, 0f);
            viewDef.camera.to = new Vector3(0f, 0f, -1f);
            viewDef.camera.up = Vector3.Up;
            viewDef.camera.fov = 1.1f;
            viewDef.camera.hither = 10f;
            viewDef.camera.yon = 4000f;
            viewDef.lights.ambientColor = new Color(0.2f, 0.2f, 0.2f);
        }

        /// <summary>
        /// Saves the device's blend, depth-stencil, rasterizer and first sampler states.
        /// </summary>
        public static void OGL_PushState(GraphicsDevice device)
        {
            // Only these four states are saved; any other device setting changed between push and
            // pop stays changed.
            DeviceState state;
            state.blend = device.BlendState;
            state.depthStencil = device.DepthStencilState;
            state.rasterizer = device.RasterizerState;
            state.sampler0 = device.SamplerStates[0];
            gStateStack.Push(state);
        }

        /// <summary>
        /// Restores the states saved by the matching OGL_PushState.
        /// </summary>
        public static void OGL_PopState(GraphicsDevice device)
        {
            // An unmatched pop returns here, leaving the device as it is rather than letting
            // Stack.Pop throw on an empty stack.
            if (gStateStack.Count == 0)
            {
                return;
            }
            DeviceState state = gStateStack.Pop();
            device.BlendState = state.blend;
            device.DepthStencilState = state.depthStencil;
            device.RasterizerState = state.rasterizer;
            device.SamplerStates[0] = state.sampler0;
        }
    }
}
