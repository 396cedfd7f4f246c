/*
 * Renders each camera in deferred stages: meshes write surface data into a per-camera GBuffer,
 * ambient light and batched lights are summed over a full-screen quad into a pooled half-float
 * colour buffer, SSAO and SSR ping-pong between two such buffers, and the result is blitted to the
 * screen. CameraSetupBuffers sets CurrentGBuffer, which every GBuffer bind method reads, so it
 * must run first for each camera. Unit 0 carries the colour buffer being read and units 1 to 5 the
 * GBuffer, so both stay bound together.
 */
using System;
using System.Collections.Generic;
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
	public sealed class RendererDeferred : Renderer
	{
		/// <summary>
		/// One GBuffer per camera, created in OnCameraAdded and disposed in OnCameraRemoved;
		/// looking up a camera that was never added throws KeyNotFoundException.
		/// </summary>
		Dictionary<Camera, GBuffer> CameraGBuffers;
		GBuffer CurrentGBuffer;
		Colorbuffer CurrentColorBuffer;
		Mesh MeshQuad;
		UberProgram UberClearGBuffer;
		Program ProgramClearGBuffer;
		UberProgram UberCompositeGBuffer;
		Program ProgramAmbientPass;
		Program ProgramLightPass;
		UberProgram UberBlit;
		Program ProgramBlit;
		UberProgram UberSSR;
		Program ProgramSSR;
		UberProgram UberSSAO;
		Program ProgramSSAO;


		public RendererDeferred()
		{
			CameraGBuffers = new Dictionary<Camera, GBuffer>();
			CreateScreenQuad();
			CreatePrograms();
		}

		public override void OnCameraAdded (Camera camera)
		{
			CameraGBuffers[camera] = new GBuffer();
		}

		public override void OnCameraRemoved (Camera camera)
		{
			// Disposed before removal, since afterwards this class keeps no reference to it.
			CameraGBuffers[camera].Dispose();
			CameraGBuffers.Remove(camera);
		}

		public override void Render ()
		{
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			GL.Enable(EnableCap.CullFace);
			GL.CullFace(CullFaceMode.Back);

			foreach (var camera in Cameras)
			{
				// Setup camera context
				CameraBind(camera);
				// Resizes this camera's GBuffer to the current Viewport, so it follows viewport
				// changes from frame to frame.
				CameraSetupBuffers(camera);
				// Offscreen targets are only Width by Height, so they are drawn at the origin; the
				// X, Y offset is applied only for the final blit.
				SetLocalViewport();

				// Geometry Pass
				BindGBufferForWrite();
				// Fills the GBuffer by drawing the clear program over the quad before any geometry
				// is written.
				ClearPass();
				GeometryPass();
				UnbindGBufferForWrite();

				// Two viewport-sized Rgba16f buffers from a pool; half floats keep lit values
				// above 1 that additive blending can produce.
				var intermediateBuffer = GraphicsManager.Colorbuffer.Acquire(
					Viewport.Width, Viewport.Height, (InternalFormat)PixelInternalFormat.Rgba16f);
				var secondaryBuffer = GraphicsManager.Colorbuffer.Acquire(
					Viewport.Width, Viewport.Height, (InternalFormat)PixelInternalFormat.Rgba16f);

				// Light Pass
				BindColorBufferForWrite(intermediateBuffer);
				// The GBuffer stays bound on units 1 to 5 from here until the final blit, so SSAO
				// and SSR can read it too.
				BindGBufferForRead();
				BindScreenQuad();
				// Ambient writes the base value first, then LightPass adds each light batch on top
				// with blending.
				AmbientLightPass();
				LightPass();
				UnbindColorBufferForWrite(intermediateBuffer);

				// Execute post processes
				BindColorBufferForRead(intermediateBuffer);
				// Ping-pong: SSAO reads intermediate and writes secondary, then SSR reads
				// secondary and writes intermediate, so no pass samples the texture it renders
				// into and the result ends in intermediate.
				BindColorBufferForWrite(secondaryBuffer);
				PostProcessSSAO();
				UnbindColorBufferForWrite(secondaryBuffer);

				BindColorBufferForRead(secondaryBuffer);
				BindColorBufferForWrite(intermediateBuffer);
				PostProcessSSR();
				UnbindColorBufferForWrite(intermediateBuffer);

				// Finally, blit to screen
				UnbindGBufferForRead();
				SetScreenViewport();
				BindColorBufferForRead(intermediateBuffer);
				CopyPass();
				UnbindScreenQuad();
				UnbindColorBufferForRead(intermediateBuffer);

				// Clean up
				CameraUnbind();
				// Both buffers go back to the pool, so the next frame reuses them.
				GraphicsManager.Colorbuffer.Release(intermediateBuffer);
				GraphicsManager.Colorbuffer.Release(secondaryBuffer);
			}

			GraphicsManager.Colorbuffer.Recollect();
		}

		void SetLocalViewport ()
		{
			GL.Viewport(0, 0, Viewport.Width, Viewport.Height);
		}

		void SetScreenViewport ()
		{
			GL.Viewport(Viewport.X, Viewport.Y, Viewport.Width, Viewport.Height);
		}

		void GeometryPass ()
		{
			// Materials are indexed in step with Meshes, so each model needs a material for every
			// mesh index.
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
					var materialProgram = material.Program.Get("DEFERRED");

					// This is the DEFERRED variant of the material program; Get throws
					// InvalidOperationException if its uber program changed since generation.
					GraphicsState.BindProgram(materialProgram);
					materialProgram.SetUniform(UScene.UniformSet);
					// Names in the material set get the uMaterial. prefix, so a sampler named X is
					// set as uMaterial.X.
					materialProgram.SetUniform("uMaterial.", material.UniformSet);
					// Binds each sampler's texture to the same unit whose index the sampler
					// uniform uploads.
					material.UniformSet.ForEachUniform<UniformSampler>((UniformSampler u) => {
						GraphicsState.BindTexture(u.TextureUnit, u.Texture);
					});

					// Draw mesh.
					GL.DrawElements(indexBuffer.Primitive, indexBuffer.IndexCount, indexBuffer.IndexType, 0);
				}
			}
		}

		void LightPass ()
		{
			GraphicsState.BindProgram(ProgramLightPass);
			ProgramLightPass.SetUniform(UScene.UniformSet);

			// Need additive blending for Lighting Pass.
			GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.One);
			GL.Enable(EnableCap.Blend);

			// Lights go in batches of at most MaxLightsPerBatch, one quad draw each; if it were 4,
			// 10 lights would give batches of 4, 4 and 2. With no lights only the ambient result
			// remains.
			for (int i = 0; i < RenderLights.Count; i += MaxLightsPerBatch)
			{
				UNumLights.Value = Math.Min(RenderLights.Count - i, MaxLightsPerBatch);

				// Slot j of the batch holds light i + j of RenderLights.
				for (int j = 0; j < UNumLights.Value; j++)
				{
					// Bind light uniforms into buffer.
					LightBind(i + j, j);
				}

				// Execute render pass for each light batch.
				ProgramLightPass.SetUniform(ULightUniformSet);
				RenderScreenQuad();
			}

			// Return to default blending.
			GL.Disable(EnableCap.Blend);
		}

		void AmbientLightPass()
		{
			AmbientBind();

			GraphicsState.BindProgram(ProgramAmbientPass);
			ProgramAmbientPass.SetUniform(UScene.UniformSet);
			ProgramAmbientPass.SetUniform(UAmbientLight.UniformSet);

			RenderScreenQuad();
		}

		void ClearPass()
		{
			// Always lets the clear quad overwrite every pixel whatever depth is there; Lequal is
			// restored for the geometry pass that follows.
			GL.DepthFunc(DepthFunction.Always);

			GraphicsState.BindProgram(ProgramClearGBuffer);
			ProgramClearGBuffer.SetUniform(UScene.UniformSet);

			// Binds and unbinds the quad itself, since in Render it runs before the light passes
			// bind it.
			BindScreenQuad();
			RenderScreenQuad();
			UnbindScreenQuad();

			GL.DepthFunc(DepthFunction.Lequal);
		}

		void PostProcessSSAO()
		{
			GraphicsState.BindProgram(ProgramSSAO);
			ProgramSSAO.SetUniform(UScene.UniformSet);

			RenderScreenQuad();
		}

		void PostProcessSSR()
		{
			GraphicsState.BindProgram(ProgramSSR);
			ProgramSSR.SetUniform(UScene.UniformSet);

			RenderScreenQuad();
		}

		void CopyPass()
		{
			GraphicsState.BindProgram(ProgramBlit);
			ProgramBlit.SetUniform(UScene.UniformSet);

			RenderScreenQuad();
		}

		void CameraSetupBuffers (Camera camera)
		{
			CurrentGBuffer = CameraGBuffers[camera];
			CurrentGBuffer.Resize(Viewport.Width, Viewport.Height);
		}

		void CreatePrograms ( )
		{
			UberClearGBuffer = GraphicsManager
				.Programs
				.Load("Render.Deferred.Clear.prog");

			UberCompositeGBuffer = GraphicsManager
				.Programs
				.Load("Render.Deferred.Composite.prog");

			UberBlit = GraphicsManager
				.Programs
				.Load("Render.Blit.prog");

			UberSSR = GraphicsManager
				.Programs
				.Load("Effect.SSR.prog");

			UberSSAO = GraphicsManager
				.Programs
				.Load("Effect.SSAO.prog");

			// Get with no options returns the variant with every option bit clear; the ambient
			// pass is the AMBIENT_PASS variant of the same composite program as the light pass.
			ProgramClearGBuffer = UberClearGBuffer.Get();
			ProgramAmbientPass = UberCompositeGBuffer.Get("AMBIENT_PASS");
			ProgramLightPass = UberCompositeGBuffer.Get();
			ProgramBlit = UberBlit.Get();
			ProgramSSR = UberSSR.Get();
			ProgramSSAO = UberSSAO.Get();
		}

		void CreateScreenQuad ()
		{
			// Four vertices and six indices form two triangles covering clip space from -1 to 1,
			// with UVs 0 to 1 on the matching corners.
			MeshQuad = new Mesh(VertexFormat.FromType<VertexPU>(), 4,
				PrimitiveType.Triangles, 6, DrawElementsType.UnsignedInt, false);

			MeshQuad.VertexBuffer.SetData(0, new VertexPU[]
				{
					new VertexPU(new Vector3(-1f, -1f, 0f), new Vector2(0f, 0f)), // Low Left
					new VertexPU(new Vector3( 1f, -1f, 0f), new Vector2(1f, 0f)), // Low Right
					new VertexPU(new Vector3( 1f,  1f, 0f), new Vector2(1f, 1f)), // Top Right
					new VertexPU(new Vector3(-1f,  1f, 0f), new Vector2(0f, 1f))  // Top Left
				});

			// Both triangles wind counter-clockwise, so they survive the back-face culling Render
			// enables.
			MeshQuad.IndexBuffer.SetData(0, new int[]
				{0, 1, 2, 0, 2, 3});
		}

		void BindScreenQuad ()
		{
			GraphicsState.BindVertexArray(MeshQuad.VertexArray);
			GraphicsState.BindBuffer(MeshQuad.IndexBuffer);
		}

		void RenderScreenQuad ()
		{
			GL.DrawElements(MeshQuad.IndexBuffer.Primitive,
				MeshQuad.IndexBuffer.IndexCount, MeshQuad.IndexBuffer.IndexType, 0);
		}

		void UnbindScreenQuad ()
		{
			GraphicsState.UnbindBuffer(MeshQuad.IndexBuffer.Target);
			GraphicsState.UnbindVertexArray();
		}

		public void BindGBufferForWrite ()
		{
			GraphicsState.BindFramebuffer(CurrentGBuffer.Framebuffer);
		}

		public void UnbindGBufferForWrite ()
		{
			GraphicsState.UnbindFramebuffer(CurrentGBuffer.Framebuffer.Target);
		}

		/// <summary>
		/// Units 1 to 4 take the GBuffer colour targets and unit 5 its depth, leaving unit 0 for
		/// the colour buffer being read.
		/// </summary>
		public void BindGBufferForRead ()
		{
			GraphicsState.BindTexture(TextureUnit.Texture1, CurrentGBuffer.Color1);
			GraphicsState.BindTexture(TextureUnit.Texture2, CurrentGBuffer.Color2);
			GraphicsState.BindTexture(TextureUnit.Texture3, CurrentGBuffer.Color3);
			GraphicsState.BindTexture(TextureUnit.Texture4, CurrentGBuffer.Color4);
			GraphicsState.BindTexture(TextureUnit.Texture5, CurrentGBuffer.Depth);
		}

		public void UnbindGBufferForRead ()
		{
			GraphicsState.UnbindTexture(TextureUnit.Texture1);
			GraphicsState.UnbindTexture(TextureUnit.Texture2);
			GraphicsState.UnbindTexture(TextureUnit.Texture3);
			GraphicsState.UnbindTexture(TextureUnit.Texture4);
			GraphicsState.UnbindTexture(TextureUnit.Texture5);
		}

		public void BindColorBufferForWrite (Colorbuffer colorbuffer)
		{
			GraphicsState.BindFramebuffer(colorbuffer.Framebuffer);
		}

		public void UnbindColorBufferForWrite (Colorbuffer colorbuffer)
		{
			GraphicsState.UnbindFramebuffer(colorbuffer.Framebuffer.Target);
		}

		public void BindColorBufferForRead (Colorbuffer colorbuffer)
		{
			GraphicsState.BindTexture(TextureUnit.Texture0, colorbuffer.Color);
		}

		public void UnbindColorBufferForRead (Colorbuffer colorbuffer)
		{
			GraphicsState.UnbindTexture(TextureUnit.Texture0);
		}
	}
}
