/*
 * Checks the Renderer base class through ProbeRenderer, a subclass that logs every add and remove
 * hook and exposes RenderEntities, RenderLights and the ULight slots. One test adds objects twice
 * to show that each hook fires once. It then binds a camera to see which entities and lights
 * survive culling, and how light positions reach view space and uniform slots. The other test
 * shows GraphicsManager.Dispose disposing textures, colorbuffers and loaded models along with
 * their parts, and then dropping its cached model.
 */
using System.Collections.Generic;
using System.Linq;
using MELDEREL.Graphics;
using MELDEREL.Graphics.Cameras;
using MELDEREL.Graphics.Lights;
using MELDEREL.Graphics.Textures;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace MELDEREL.Tests
{
    public class SceneTests : GLTest
    {
        class ProbeRenderer : Renderer
        {
            public List<string> Hooks = new List<string>();
            public override void Render() { }
            public override void OnCameraAdded(Camera camera) { Hooks.Add("camera+"); }
            public override void OnCameraRemoved(Camera camera) { Hooks.Add("camera-"); }
            public override void OnLightAdded(Light light) { Hooks.Add("light+"); }
            public override void OnLightRemoved(Light light) { Hooks.Add("light-"); }
            public override void OnEntityAdded(Entity entity) { Hooks.Add("entity+"); }
            public override void OnEntityRemoved(Entity entity) { Hooks.Add("entity-"); }
            public List<RenderEntity> Entities_ { get { return RenderEntities; } }
            public List<RenderLight> Lights_ { get { return RenderLights; } }
            public Vector4 SlotPosition(int slot) { return ULight[slot].Position.Value; }
        }

        /// <summary>
        /// Builds a light of the given type with radius 1; after culling, the type 1 light has w =
        /// 1 and the type 0 light has w = 0.
        /// </summary>
        static Light NewLight(int type, Vector3 position)
        {
            var light = new Light { LightType = type, Radius = 1.0f };
            light.Transform.Position = position;
            return light;
        }

        [Fact]
        public void RenderersCallTheirHooksOnceAndCullAgainstTheCamera()
        {
            var renderer = new ProbeRenderer { Width = 64, Height = 64 };
            var camera = new PerspectiveCamera(90.0f, 1.0f, 10.0f);
            camera.Transform.LookAt(new Vector3(0, 0, 5), Vector3.Zero, Vector3.UnitY);
            var model = GraphicsManager.Models.Load("moped.mesh");
            var inside = new Entity("inside", model);
            var outside = new Entity("outside", model);
            // The camera sits at z = 5 looking toward the origin, so outside at z = 20 lies 15
            // units behind it.
            outside.Transform.Position = new Vector3(0, 0, 20);
            var near = NewLight(1, new Vector3(0, 0, 1));
            var far = NewLight(1, new Vector3(50, 0, 0));
            var global = NewLight(0, new Vector3(50, 0, 0));

            // Each add runs twice, yet the expected log holds one hook per object, so a repeated
            // add is ignored.
            foreach (var step in new System.Action[] { () => renderer.Add(camera), () => renderer.Add(inside), () => renderer.Add(near) })
            {
                step();
                step();
            }
            renderer.Add(outside);
            // An entity without a model still fires its hook but is not among the render entities
            // after CameraBind.
            renderer.Add(new Entity("empty"));
            renderer.Add(far);
            renderer.Add(global);
            Assert.Equal(new[] { "camera+", "entity+", "light+", "entity+", "entity+", "light+", "light+" }, renderer.Hooks);

            renderer.CameraBind(camera);
            // Only inside survives: outside is behind the camera and the empty entity has no
            // model; the far light at x = 50 with radius 1 is dropped, while the type 0 light at
            // the same spot is kept.
            Assert.Same(model, Assert.Single(renderer.Entities_).Model);
            Assert.Equal(new[] { 1f, 0f }, renderer.Lights_.Select(l => l.Position.W));
            // The view matrix puts the near light 4 units in front of the camera.
            Assert.Equal(new Vector4(0, 0, -4, 1), renderer.Lights_[0].Position);
            // LightBind(1, 0) writes the second render light, the type 0 one, into uniform slot 0.
            renderer.LightBind(1, 0);
            Assert.Equal(renderer.Lights_[1].Position, renderer.SlotPosition(0));
            renderer.CameraUnbind();

            renderer.Remove(near);
            // Removing twice logs one light- hook; Skip(7) passes over the seven add hooks.
            renderer.Remove(near);
            renderer.Remove(inside);
            renderer.Remove(camera);
            Assert.Equal(new[] { "light-", "entity-", "camera-" }, renderer.Hooks.Skip(7));
        }

        [Fact]
        public void GraphicsManagerDisposesWhatItTracks()
        {
            var texture = new Texture2D(2, 2, InternalFormat.Rgba8, 0);
            var colorbuffer = new Colorbuffer(2, 2, InternalFormat.Rgba8);
            var model = GraphicsManager.Models.Load("moped.mesh");
            // Dispose also reaches owned objects, such as the colorbuffer's framebuffer and the
            // first mesh with its vertex buffer; afterwards Load builds a fresh model.
            GraphicsManager.Dispose();
            Assert.True(texture.Disposed);
            Assert.True(colorbuffer.Disposed && colorbuffer.Framebuffer.Disposed);
            Assert.True(model.Disposed && model.Meshes[0].Disposed && model.Meshes[0].VertexBuffer.Disposed);
            Assert.NotSame(model, GraphicsManager.Models.Load("moped.mesh"));
        }
    }
}
