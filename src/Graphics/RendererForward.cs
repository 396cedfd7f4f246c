/*
 * Renders every entity straight into each camera's screen region, drawing each mesh once per light
 * batch: the first draw is opaque and later ones are added with One, One blending. With no lights
 * each mesh is still drawn once with a light count of 0.
 */
using System;
using System.Linq;
using MELDEREL.Core;
using MELDEREL.Core.Extensions;
using MELDEREL.Core.Maths;
using MELDEREL.Graphics.Buffers;
using MELDEREL.Graphics.Cameras;
using MELDEREL.Graphics.Lights;
using MELDEREL.Graphics.Materials;
using MELDEREL.Graphics.Models;
using MELDEREL.Graphics.Shaders;
using MELDEREL.Graphics.Textures;
using MELDEREL.Graphics.Vertices;
using OpenTK;
using OpenTK.Graphics.OpenGL;


namespace MELDEREL.Graphics
{
	public sealed class RendererForward : Renderer
	{
		public RendererForward ()
		{}

		public override void Render ()
		{
			GL.Enable(EnableCap.CullFace);
			GL.CullFace(CullFaceMode.Back);
			// Lequal lets each later light pass of a mesh pass the depth test at the depth its
			// first pass wrote.
			GL.DepthFunc(DepthFunction.Lequal);

			foreach (var camera in Cameras)
			{
				// Setup camera context.
				CameraBind(camera);
				SetScreenViewport();
				GL.ClearColor(camera.ClearColor);
				GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

				GeometryPass();
			}
		}

		void SetScreenViewport ()
		{
			GL.Viewport(Viewport.X, Viewport.Y, Viewport.Width, Viewport.Height);
		}

		void GeometryPass ()
		{
			// Blend factors are set once here; blending itself is switched off and on per mesh
			// below.
			GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.One);

			for (int entityIndex = 0; entityIndex < RenderEntities.Count; entityIndex++)
			{
				EntityBind(entityIndex);

				for (int meshIndex = 0; meshIndex < RenderEntities[entityIndex].Model.Meshes.Count; meshIndex++)
				{
					var mesh = RenderEntities[entityIndex].Model.Meshes[meshIndex];
					var material = RenderEntities[entityIndex].Model.Materials[meshIndex];
					var indexBuffer = mesh.IndexBuffer;
					var vertexArray = mesh.VertexArray;

					// Bind meshs data.
					GraphicsState.BindVertexArray(vertexArray);
					GraphicsState.BindBuffer(indexBuffer);

					// Bind material data.
					var materialProgram = material.Program.Get();

					// Get with no options picks the variant with every option bit clear, unlike
					// the DEFERRED variant the deferred renderer uses.
					GraphicsState.BindProgram(materialProgram);
					materialProgram.SetUniform(UScene.UniformSet);
					materialProgram.SetUniform("uMaterial.", material.UniformSet);
					material.UniformSet.ForEachUniform<UniformSampler>((UniformSampler u) => {
						GraphicsState.BindTexture(u.TextureUnit, u.Texture);
					});

					// No blending for the first light batch.
					GL.Disable(EnableCap.Blend);

					// Execute one pass for each light batch, and one with no lights if there are none.
					for (int i = 0; i == 0 || i < RenderLights.Count; i += MaxLightsPerBatch)
					{
						// The i == 0 term forces one pass even with no lights: then UNumLights is
						// 0, the mesh is drawn unlit and i jumps past the count. If
						// MaxLightsPerBatch were 4, 6 lights would give passes of 4 and 2 lights.
						UNumLights.Value = Math.Min(RenderLights.Count - i, MaxLightsPerBatch);

						// Slot j of this batch holds light i + j of RenderLights.
						for (int j = 0; j < UNumLights.Value; j++)
						{
							// Bind light uniforms into buffer.
							LightBind(i + j, j);
						}

						// Retrieve associated lighting uniforms.
						materialProgram.SetUniform(ULightUniformSet);

						// Draw mesh.
						GL.DrawElements(indexBuffer.Primitive, indexBuffer.IndexCount, indexBuffer.IndexType, 0);

						// Need additive blending for Lighting Pass.
						GL.Enable(EnableCap.Blend);
					}
				}
			}
		}
	}
}
