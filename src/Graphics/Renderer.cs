/*
 * Abstract renderer base that holds the scene's cameras, lights and entities and fills the shader
 * uniforms that a concrete Render draws with. For each camera, CameraBind sets the view,
 * projection and viewport uniforms, builds a frustum from them, and culls entities and lights into
 * RenderEntities and RenderLights with view-space data precomputed. The subclass then walks those
 * lists and calls EntityBind or LightBind to copy one item into the uniforms, and each Bind has an
 * Unbind that resets its values. Add and Remove update the sets and fire the virtual hooks only
 * when a set actually changes.
 */
using System.Drawing;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using MELDEREL.Core.Maths;
using MELDEREL.Core.Helpers;
using MELDEREL.Graphics.Models;
using MELDEREL.Graphics.Cameras;
using MELDEREL.Graphics.Lights;
using MELDEREL.Graphics.Shaders;

namespace MELDEREL.Graphics
{
    public abstract class Renderer
    {
        /// <summary>
        /// Full target size in pixels, which CameraBind uses to size the camera viewport and
        /// CameraUnbind uses to restore the GL viewport.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }

        

        public HashSet<Camera> Cameras { get; private set; }
        public Vector3 SkyColor { get; set; }
        public Vector3 GroundColor { get; set; }
        public HashSet<Light> Lights { get; private set; }
        public HashSet<Entity> Entities { get; private set; }

        /// <summary>
        /// Read only by the constructor to size ULight and create its uniforms, so changing it
        /// after construction does not add or remove light slots.
        /// </summary>
        public int MaxLightsPerBatch = 8;


        /// <summary>
        /// Rebuilt on every CameraBind from the current view-projection matrix and used by both
        /// cull passes.
        /// </summary>
        protected Frustrum Frustrum;
        protected Rectangle Viewport;
        /// <summary>
        /// Per-camera snapshots that are cleared and refilled by each cull pass, so their indices
        /// are valid only until the next CameraBind.
        /// </summary>
        protected List<RenderEntity> RenderEntities;
        protected List<RenderLight> RenderLights;

        //Uniforms
        protected SceneInfo UScene;
        protected AmbientLightInfo UAmbientLight;
        protected UniformSet ULightUniformSet;
        protected Uniform<int> UNumLights;
        /// <summary>
        /// Array of structs: each element's uniform fields are assigned in place through the array
        /// index in the constructor loop.
        /// </summary>
        protected LightInfo[] ULight;

        public Renderer()
        {
            this.Cameras = new HashSet<Camera>();
            this.Lights = new HashSet<Light>();
            this.Entities = new HashSet<Entity>();
            this.RenderLights = new List<RenderLight>();
            this.RenderEntities = new List<RenderEntity>();

            //Scene
            UScene = new SceneInfo();
            // Each uniform is created and stored in its SceneInfo field inside the argument list,
            // so the set and the named fields hold the same objects.
            UScene.UniformSet = new UniformSet(
                UScene.Time = new Uniform<float>("uScene.Time"),
                UScene.Model = new Uniform<Matrix4>("uScene.Model"),
                UScene.View = new Uniform<Matrix4>("uScene.View"),
                UScene.Proj = new Uniform<Matrix4>("uScene.Proj"),
                UScene.ViewProj = new Uniform<Matrix4>("uScene.ViewProj"),
                UScene.ModelView = new Uniform<Matrix4>("uScene.ModelView"),
                UScene.ModelViewProj = new Uniform<Matrix4>("uScene.ModelViewProj"),
                UScene.Normal = new Uniform<Matrix3>("uScene.Normal"),
                UScene.ViewNormal = new Uniform<Matrix3>("uScene.ViewNormal"),
                UScene.NearClipPlane = new Uniform<float>("uScene.NearClipPlane"),
                UScene.FarClipPlane = new Uniform<float>("uScene.FarClipPlane"),
                UScene.PixelSize = new Uniform<Vector2>("uScene.PixelSize"),
                UScene.ClearColor = new Uniform<Vector3>("uScene.ClearColor")
                );
        
            //Ambient Light
            UAmbientLight = new AmbientLightInfo();
            UAmbientLight.UniformSet = new UniformSet(
                UAmbientLight.Sky = new Uniform<Vector3>("uAmbientLight.Sky"),
                UAmbientLight.Ground = new Uniform<Vector3>("uAmbientLight.Ground"),
                UAmbientLight.Up = new Uniform<Vector3>("uAmbientLight.Up")
                );

            //Light
            ULight = new LightInfo[MaxLightsPerBatch];
            ULightUniformSet = new UniformSet(
                UNumLights = new Uniform<int>("uNumLights", 0)
                );
            
            // Slot i gets uniforms named like uLight[i].Position, matching an indexed array of
            // structs in the shader.
            for (int i = 0; i < MaxLightsPerBatch; i++)
            {
                ULightUniformSet.Add(ULight[i].Position = new Uniform<Vector4>("uLight[" + i + "].Position"));
                ULightUniformSet.Add(ULight[i].Normal = new Uniform<Vector3>("uLight[" + i + "].Normal"));
                ULightUniformSet.Add(ULight[i].Tangent = new Uniform<Vector3>("uLight[" + i + "].Tangent"));
                ULightUniformSet.Add(ULight[i].Irradiance = new Uniform<Vector3>("uLight[" + i + "].Irradiance"));
                ULightUniformSet.Add(ULight[i].Parameters = new Uniform<Vector4>("uLight[" + i + "].Parameters"));
            }

        }

        /// <summary>
        /// HashSet.Add returns false for an object that is already present, so a duplicate add
        /// fires no OnCameraAdded hook; the other Add and Remove overloads follow the same rule for
        /// their own sets.
        /// </summary>
        public void Add(Camera camera)
        {
            if (this.Cameras.Add(camera))
            {
                this.OnCameraAdded(camera);
            }
        }
        public void Add(Light light)
        {
            if (this.Lights.Add(light))
            {
                this.OnLightAdded(light);
            }
        }
        public void Add(Entity entity)
        {
            if (this.Entities.Add(entity))
            {
                this.OnEntityAdded(entity);
            }
        }
        public void Remove(Camera camera)
        {
            if (this.Cameras.Remove(camera))
            {
                this.OnCameraRemoved(camera);
            }
        }
        public void Remove(Light light)
        {
            if (this.Lights.Remove(light))
            {
                this.OnLightRemoved(light);
            }
        }
        public void Remove(Entity entity)
        {
            if (this.Entities.Remove(entity))
            {
                this.OnEntityRemoved(entity);
            }
        }


        /// <summary>
        /// The hooks are empty by default, and a subclass overrides them to keep its own per-object
        /// resources in step with the sets.
        /// </summary>
        public virtual void OnCameraAdded(Camera camera)
        {

        }
        public virtual void OnCameraRemoved(Camera camera)
        {

        }
        public virtual void OnLightAdded(Light light)
        {

        }
        public virtual void OnLightRemoved(Light light)
        {

        }
        public virtual void OnEntityAdded(Entity entity)
        {

        }
        public virtual void OnEntityRemoved(Entity entity)
        {

        }
        abstract public void Render();

        /// <summary>
        /// Must run before EntityBind, LightBind or AmbientBind for a camera, because those read
        /// the view data and the culled lists that are set here.
        /// </summary>
        public void CameraBind(Camera camera)
        {

            Viewport = camera.GetViewportRectangle(Width, Height);
            // For example, an 800 by 600 viewport gives an aspect ratio of 1.333. A zero-height
            // viewport gives an infinite or NaN value, because the division is done in float.
            float aspectRatio = (float)Viewport.Width / Viewport.Height;

            UScene.Proj.Value = camera.GetProjectionMatrix(aspectRatio);
            // The view matrix is the inverse of the camera's world transform, which takes world
            // positions into camera space.
            UScene.View.Value = camera.Transform.InvMatrix;
            // OpenTK applies the left matrix first, so View times Proj transforms world space to
            // view space and then to clip space.
            UScene.ViewProj.Value = UScene.View.Value * UScene.Proj.Value;

            // The inverted camera rotation alone turns world directions into view space, which the
            // light and entity setup reuse for normals and tangents.
            UScene.ViewNormalQ = Quaternion.Invert(camera.Transform.Rotation);
            UScene.ViewNormal.Value = Matrix3.CreateFromQuaternion(UScene.ViewNormalQ);
            
            UScene.NearClipPlane.Value = camera.NearClipPlane;
            UScene.FarClipPlane.Value = camera.FarClipPlane;
            
            // For example, 800 by 600 gives 0.00125 by about 0.001667, the size of one pixel in
            // normalized viewport units.
            UScene.PixelSize.Value = new Vector2(1f / Viewport.Width,1f / Viewport.Height);
            UScene.ClearColor.Value = Vector3Helper.FromColor(camera.ClearColor);

            // The frustum has to be built before the culls, and both culls read the View and Proj
            // values assigned above.
            Frustrum = new Frustrum(UScene.ViewProj.Value);
            this.EntityCull();
            this.LightCull();
        }
        /// <summary>
        /// Resets the camera matrices to identity and restores the GL viewport to the full Width
        /// and Height. The near and far planes and the clear color keep their last values.
        /// </summary>
        public void CameraUnbind()
        {
            UScene.Proj.Value = Matrix4.Identity;
            UScene.View.Value = Matrix4.Identity;
            UScene.ViewProj.Value = Matrix4.Identity;
            UScene.ViewNormalQ = Quaternion.Identity;
            UScene.ViewNormal.Value = Matrix3.Identity;
            UScene.PixelSize.Value = Vector2.One;

            GL.Viewport(0,0, Width, Height);
        }

        public void AmbientBind()
        {
            //ambient
            UAmbientLight.Ground.Value = this.GroundColor;
            UAmbientLight.Sky.Value = this.SkyColor;
            // World up in view space, so AmbientBind must follow CameraBind; after CameraUnbind
            // the identity rotation leaves Up as world +Y.
            UAmbientLight.Up.Value = Vector3.Transform(Vector3.UnitY, UScene.ViewNormalQ);
        }
        public void AmbientUnbind()
        {
            //ambient
            UAmbientLight.Ground.Value = Vector3.Zero;
            UAmbientLight.Sky.Value = Vector3.Zero;
            UAmbientLight.Up.Value = Vector3.Zero;
        }

        public void LightCull()
        {
            RenderLights.Clear();
            foreach (Light light in Lights)
            {
                // Lights with LightType 0 skip the frustum test and are always kept; all other
                // lights are kept only when their bounding sphere touches the frustum.
                if (light.LightType == 0 || Frustrum.TestSphere(light.BoundingSphere))
                    RenderLights.Add(LightSetup(light));
            }
        }
        /// <summary>
        /// Converts a light into view space using the currently bound camera, so it is only
        /// meaningful after CameraBind has set View and ViewNormalQ.
        /// </summary>
        public RenderLight LightSetup(Light light)
        {
            Vector4 position = new Vector4(light.Transform.Position, 1.0f);
            // With w set to 1 the translation is applied, giving the light position in view space.
            position = Vector4.Transform(position, UScene.View.Value);
            // After the transform, w is overwritten with the light type, so the shader receives
            // the type in Position.w rather than a homogeneous coordinate.
            position.W = light.LightType;

            Vector3 normal = light.Transform.Forward;
            // Directions are rotated by the view quaternion only, with no translation, so they
            // stay unit length when the input is unit length.
            normal = Vector3.Transform(normal, UScene.ViewNormalQ);

            Vector3 tangent = light.Transform.Right;
            tangent = Vector3.Transform(tangent, UScene.ViewNormalQ);

            // Parameters packs Radius into x and the light's own three parameters into y, z and w;
            // the Light back-reference is left at its default.
            return new RenderLight()
            {
                Position = position,
                Normal = normal,
                Tangent = tangent,
                Irradiance = light.Irradiance,
                Parameters = new Vector4(light.Radius, light.Parameters.X, light.Parameters.Y, light.Parameters.Z),
                BoundingSphere = light.BoundingSphere
            };
        }
        /// <summary>
        /// lightIndex indexes RenderLights and slot is the shader slot, from 0 to
        /// MaxLightsPerBatch - 1. The caller maps the culled lights onto slots in batches.
        /// </summary>
        public void LightBind(int lightIndex, int slot)
        {
            ULight[slot].Position.Value = RenderLights[lightIndex].Position;
            ULight[slot].Normal.Value = RenderLights[lightIndex].Normal;
            ULight[slot].Tangent.Value = RenderLights[lightIndex].Tangent;
            ULight[slot].Irradiance.Value = RenderLights[lightIndex].Irradiance;
            ULight[slot].Parameters.Value = RenderLights[lightIndex].Parameters;
        }
        /// <summary>
        /// Zeroes the slot, including Position.w, so a cleared slot reads as light type 0.
        /// </summary>
        public void LightUnbind(int slot)
        {
            ULight[slot].Position.Value = Vector4.Zero;
            ULight[slot].Normal.Value = Vector3.Zero;
            ULight[slot].Tangent.Value = Vector3.Zero;
            ULight[slot].Irradiance.Value = Vector3.Zero;
            ULight[slot].Parameters.Value = Vector4.Zero;
        }

        /// <summary>
        /// Entities without a model are skipped before the sphere test; each survivor gets its
        /// matrices precomputed once per camera rather than once per draw.
        /// </summary>
        public void EntityCull()
        {
            RenderEntities.Clear();
            foreach (Entity entity in Entities)
            {
                if (entity.Model != null && this.Frustrum.TestSphere(entity.BoundingSphere))
                {
                    RenderEntity renderEntity;
                    renderEntity.Model = entity.Model;
                    renderEntity.ModelMatrix = entity.Transform.Matrix;
                    // Following OpenTK's left-to-right order, this gives Model then View, and the
                    // next line adds Proj.
                    renderEntity.ModelViewMatrix = renderEntity.ModelMatrix * UScene.View.Value;
                    renderEntity.ModelViewProjMatrix = renderEntity.ModelViewMatrix * UScene.Proj.Value;
                    // Built from rotations only, so scale in the entity transform does not affect
                    // the normal matrix.
                    renderEntity.NormalMatrix = Matrix3.CreateFromQuaternion(UScene.ViewNormalQ * entity.Transform.Rotation);
                    renderEntity.BoundingSphere = entity.BoundingSphere;
                    RenderEntities.Add(renderEntity);
                }
            }
        }
        /// <summary>
        /// Copies one culled entity's precomputed matrices into the scene uniforms; the index
        /// refers to RenderEntities from the last CameraBind.
        /// </summary>
        public void EntityBind(int entityIndex)
        {
            UScene.Model.Value = RenderEntities[entityIndex].ModelMatrix;
            UScene.ModelView.Value = RenderEntities[entityIndex].ModelViewMatrix;
            UScene.ModelViewProj.Value = RenderEntities[entityIndex].ModelViewProjMatrix;
            UScene.Normal.Value = RenderEntities[entityIndex].NormalMatrix;
        }
        /// <summary>
        /// Falls back to an identity model, so the combined matrices reduce to the camera-only
        /// View, ViewProj and ViewNormal values that are still bound.
        /// </summary>
        public void EntityUnbind()
        {
            UScene.Model.Value = Matrix4.Identity;
            UScene.ModelView.Value = UScene.View.Value;
            UScene.ModelViewProj.Value = UScene.ViewProj.Value;
            UScene.Normal.Value = UScene.ViewNormal.Value;
        }

        /// <summary>
        /// Per-camera snapshot of an entity, holding matrices that already include the view and
        /// projection active at cull time.
        /// </summary>
        public struct RenderEntity
        {
            public Model Model;
            public Matrix4 ModelMatrix;
            public Matrix4 ModelViewMatrix;
            public Matrix4 ModelViewProjMatrix;
            public Matrix3 NormalMatrix;
            public BoundingSphere BoundingSphere;
        }
        /// <summary>
        /// Light data already in view space, in the layout that LightBind copies into one shader
        /// slot.
        /// </summary>
        public struct RenderLight
        {
            public Light Light;
            public Vector4 Position;
            public Vector3 Normal;
            public Vector3 Tangent;
            public Vector3 Irradiance;
            public Vector4 Parameters;
            public BoundingSphere BoundingSphere;
        }

        /// <summary>
        /// Handles to the uniforms of one shader light slot.
        /// </summary>
        protected struct LightInfo
        {
            public Uniform<Vector4> Position;
            public Uniform<Vector3> Normal;
            public Uniform<Vector3> Tangent;
            public Uniform<Vector3> Irradiance;
            public Uniform<Vector4> Parameters;
        }
        protected struct AmbientLightInfo
        {
            public UniformSet UniformSet;
            public Uniform<Vector3> Sky;
            public Uniform<Vector3> Ground;
            public Uniform<Vector3> Up;
        }
        /// <summary>
        /// Groups every per-scene uniform together with the set that contains them.
        /// </summary>
        protected struct SceneInfo
        {
            public UniformSet UniformSet;
            public Uniform<float> Time;
            public Uniform<Matrix4> Model;
            public Uniform<Matrix4> View;
            public Uniform<Matrix4> Proj;
            public Uniform<Matrix4> ViewProj;
            public Uniform<Matrix4> ModelView;
            public Uniform<Matrix4> ModelViewProj;
            public Uniform<Matrix3> Normal;
            public Uniform<Matrix3> ViewNormal;
            public Uniform<float> NearClipPlane;
            public Uniform<float> FarClipPlane;
            public Uniform<Vector2> PixelSize;
            public Uniform<Vector3> ClearColor;

            /// <summary>
            /// Kept on the CPU only, not sent to the shader, and used to rotate light directions,
            /// ambient up and entity normal matrices into view space.
            /// </summary>
            public Quaternion ViewNormalQ;
        }
    }
}
