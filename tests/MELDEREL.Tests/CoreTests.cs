/*
 * Tests the core math and helper code, none of which needs a GL context. The camera tests trace
 * points through the projection and viewport matrices, and the bounding volume and frustum tests
 * check which edges count as inside. The transform tests check how a child composes with its
 * parent. Other tests cover hex-float parsing, colour and spherical helpers, XML readers that fall
 * back to defaults under any culture, bit and enum helpers, Swapable, and the reference counting
 * of ResourceManager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using MELDEREL.Core.Extensions;
using MELDEREL.Core.Helpers;
using MELDEREL.Core.Maths;
using MELDEREL.Core.Resources;
using MELDEREL.Graphics.Cameras;
using OpenTK;
using Xunit;

namespace MELDEREL.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Compares within a vector length of 1e-4, since float maths rarely matches exactly.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length < 1e-4f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void CamerasProjectAndPlaceTheirViewport()
        {
            var perspective = new PerspectiveCamera(90.0f, 1.0f, 10.0f);
            // A point on the near plane at the edge of a 90 degree view lands on the clip corner.
            var clip = Vector4.Transform(new Vector4(1.5f, 1.0f, -1.0f, 1.0f), perspective.GetProjectionMatrix(1.5f));
            // Dividing by W gives normalized device coordinates. With aspect 1.5, near 1 and tan
            // 45° = 1, x = 1.5 / 1.5 = 1 and y = 1, and the near plane lands at depth -1.
            Near(new Vector3(1.0f, 1.0f, -1.0f), clip.Xyz / clip.W);

            var ortho = new OrthographicCamera(2.0f, 1.0f, 10.0f);
            var orthoClip = Vector4.Transform(new Vector4(1.5f, 1.0f, -10.0f, 1.0f), ortho.GetProjectionMatrix(1.5f));
            // An orthographic projection leaves W at 1. At aspect 1.5, x = 1.5 and y = 1 reach the
            // clip edges, and z = -10 on the far plane maps to depth 1.
            Near(new Vector3(1.0f, 1.0f, 1.0f), orthoClip.Xyz);

            var half = new PerspectiveCamera(60.0f, 0.1f, 20.0f, 0.5f, 0.0f, 0.333f, 1.0f);
            // 0.5 × 640 gives x = 320. 0.333 × 640 is 213.12, and the test expects a width of 214,
            // so the width is rounded up, not to nearest.
            Assert.Equal(new Rectangle(320, 0, 214, 480), half.GetViewportRectangle(640, 480));
            // z = 1 acts as the homogeneous coordinate. x = 2 becomes 0.333 · 2 + 0.5 ≈ 1.166, and
            // y = 3 is unchanged because the height is 1 and the y offset is 0.
            Assert.Equal(new Vector3(0.333f * 2f + 0.5f, 3f, 1f), half.GetViewportMatrix() * new Vector3(2f, 3f, 1f));
        }

        [Fact]
        public void BoundingVolumesAndPlanesTestTheirEdges()
        {
            var box = new BoundingBox(new Vector3(1, 1, 1), new Vector3(-1, -1, -1));
            // Points on a face count as inside the box, and boxes that touch only at the corner
            // (1, 1, 1) count as intersecting.
            Assert.True(box.TestPoint(new Vector3(1, 0, -1)));
            Assert.False(box.TestPoint(new Vector3(1.1f, 0, 0)));
            Assert.True(box.TestIntersection(new BoundingBox(new Vector3(1, 1, 1), new Vector3(2, 2, 2))));
            Assert.False(box.TestIntersection(new BoundingBox(new Vector3(1.5f, 0, 0), new Vector3(2, 2, 2))));

            var sphere = new BoundingSphere(Vector3.Zero, 2.0f);
            Assert.True(sphere.TestPoint(new Vector3(0, 1.9f, 0)));
            // Unlike the box, the sphere test is strict: a point exactly at the radius is outside.
            // Spheres 3 apart with radii 2 and 1, which just touch, do not intersect, while radii
            // 2 and 1.5 do.
            Assert.False(sphere.TestPoint(new Vector3(0, 2.0f, 0)));
            Assert.True(sphere.TestIntersection(new BoundingSphere(new Vector3(3, 0, 0), 1.5f)));
            Assert.False(sphere.TestIntersection(new BoundingSphere(new Vector3(3, 0, 0), 1.0f)));

            var plane = new Plane(Vector3.UnitY, new Vector3(0, 2, 0));
            // Distance is the negated dot product of the normal with the point, here -(0·0 + 1·2 +
            // 0·0) = -2.
            Assert.Equal(-2.0f, plane.Distance);
            Assert.True(plane.PointInPlane(new Vector3(5, 2, 5)));
            Assert.False(plane.PointInPlane(0, 1.9f, 0));
            Near(new Vector3(3, 2, 4), plane.ProjectOntoPlane(3, 7, 4));
        }

        [Fact]
        public void FrustrumFromViewProjectionCullsPointsSpheresAndBoxes()
        {
            var camera = new PerspectiveCamera(90.0f, 1.0f, 10.0f);
            // With the camera at z = 5 looking at the origin, near 1 and far 10, visible depths
            // run from z = 4 to z = -5, and the half-width at distance d is d.
            camera.Transform.LookAt(new Vector3(0, 0, 5), Vector3.Zero, Vector3.UnitY);
            var frustrum = new Frustrum(camera.ViewMatrix * camera.GetProjectionMatrix(1.0f));

            Assert.True(frustrum.TestPoint(Vector3.Zero));
            // z = 6 is behind the camera and z = -6 is 11 away, past the far plane. x = 6 at
            // distance 5 is outside the half-width of 5.
            Assert.False(frustrum.TestPoint(new Vector3(0, 0, 6)));
            Assert.False(frustrum.TestPoint(new Vector3(0, 0, -6)));
            Assert.False(frustrum.TestPoint(new Vector3(6, 0, 0)));
            // This sphere crosses the near plane at z = 4, so it counts as visible although its
            // centre is in front of the near plane.
            Assert.True(frustrum.TestSphere(new BoundingSphere(new Vector3(0, 0, 4.5f), 2.0f)));
            Assert.False(frustrum.TestSphere(new BoundingSphere(new Vector3(0, 0, 20), 2.0f)));
            // At z = 0 the half-width is 5, so the box edge at x = 4 is inside. The box starting
            // at x = 10 is not.
            Assert.True(frustrum.TestBox(new BoundingBox(new Vector3(4, 0, 0), new Vector3(20, 1, 1))));
            Assert.False(frustrum.TestBox(new BoundingBox(new Vector3(10, 0, 0), new Vector3(20, 1, 1))));
        }

        [Fact]
        public void TransformsComposeWithTheirParent()
        {
            var alone = new Transform();
            alone.Position = new Vector3(1, 2, 3);
            // Without a parent, world position and local position are the same.
            Near(new Vector3(1, 2, 3), alone.Position);

            var parent = new Transform();
            parent.Position = new Vector3(5, 0, 0);
            parent.Rotation = Quaternion.FromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);
            var child = new Transform(parent);
            child.Position = new Vector3(1, 2, 3);
            // Setting the world Position on a child is converted through the parent, so reading it
            // back gives the same world value.
            Near(new Vector3(1, 2, 3), child.Position);

            // Local (1, 0, 0) turned 90 degrees about Y is (0, 0, -1), then moved by the parent.
            child.LocalPosition = Vector3.UnitX;
            Near(new Vector3(5, 0, -1), child.Position);

            child.LocalRotation = Quaternion.FromAxisAngle(Vector3.UnitX, MathHelper.PiOver2);
            Near(new Vector3(0, 1, 0), child.Forward);
            // Setting the world Rotation overrides the parent's turn, so Forward goes back to -Z.
            child.Rotation = Quaternion.Identity;
            Near(-Vector3.UnitZ, child.Forward);
        }

        [Fact]
        public void LookAtTurnsForwardToTheTarget()
        {
            var transform = new Transform();
            transform.LookAt(new Vector3(3, 0, 0), new Vector3(3, 0, -4), Vector3.UnitY);
            Near(new Vector3(3, 0, 0), transform.Position);
            Near(-Vector3.UnitZ, transform.Forward);

            // This overload keeps the position (3, 0, 0) and only turns the transform. Forward
            // becomes +Z and Right = Z × Y = -X.
            transform.LookAt(new Vector3(3, 0, 2), Vector3.UnitY);
            Near(Vector3.UnitZ, transform.Forward);
            Near(Vector3.UnitY, transform.Up);
            Near(-Vector3.UnitX, transform.Right);
        }

        [Fact]
        public void HexFloatsBecomeFloatsAndVectors()
        {
            float[] values = null;
            // The two hex words are read as the float bits of 1.0 and -2.0, as the assert expects.
            Assert.True(StringHelper.ConvertHexFloats("3F800000 C0000000", ref values));
            Assert.Equal(new[] { 1.0f, -2.0f }, values);
            Assert.False(StringHelper.ConvertHexFloats("3F80000G", ref values));
            // On a bad digit the array result is set to null.
            Assert.Null(values);

            var vector3 = new Vector3(9, 9, 9);
            Assert.True(StringHelper.ConvertHexFloats("3F800000 40000000 40400000 40800000", ref vector3));
            // Only the first three of the four values fill the Vector3.
            Assert.Equal(new Vector3(1, 2, 3), vector3);
            var vector2 = new Vector2(9, 9);
            Assert.False(StringHelper.ConvertHexFloats("3F800000", ref vector2));
            // Too few values make the call fail and leave the vector as it was, unlike the array
            // form, which nulls its result.
            Assert.Equal(new Vector2(9, 9), vector2);
        }

        [Fact]
        public void ColoursAndSphericalCoordinates()
        {
            Near(new Vector3(1, 0, 0), Vector3Helper.FromHSV(0, 1, 1));
            Near(new Vector3(0, 1, 0.5f), Vector3Helper.FromHSV(150, 1, 1));
            Near(new Vector3(0.5f, 0.25f, 0.5f), Vector3Helper.FromHSV(300, 0.5f, 0.5f));
            Near(new Vector3(0.4f, 0.4f, 0.4f), Vector3Helper.FromHSV(200, 0, 0.4f));
            // FromColor drops the alpha channel.
            Near(new Vector3(0.2f, 0.4f, 0.6f), Vector3Helper.FromColor(new OpenTK.Graphics.Color4(0.2f, 0.4f, 0.6f, 0.1f)));

            // The second angle is measured from +Y, so 0 points straight up whatever the first
            // angle is. At a second angle of π/2, a first angle of π/2 gives +Z and π gives -X.
            Near(new Vector3(0, 2, 0), Vector3Helper.SphericalCoordinates(1.0f, 0.0f, 2.0f));
            Near(new Vector3(0, 0, 3), Vector3Helper.SphericalCoordinates(MathHelper.PiOver2, MathHelper.PiOver2, 3.0f));
            Near(new Vector3(-1, 0, 0), Vector3Helper.SphericalCoordinates(MathHelper.Pi, MathHelper.PiOver2, 1.0f));

            // Random points lie on the whole sphere, evenly: a quarter of them above y = radius / 2.
            var random = new Random(1);
            var octants = new HashSet<int>();
            int high = 0;
            // The seed is fixed, so the 4000 samples are the same on each run. For even spread the
            // height is uniform, so y > 1 on radius 2 expects 4000 × 0.25 = 1000 points.
            for (int i = 0; i < 4000; i++)
            {
                var point = Vector3Helper.SphericalRandom(2.0f, random);
                Assert.Equal(2.0f, point.Length, 4);
                // Three sign bits give an octant index from 0 to 7, and all eight must appear.
                octants.Add((point.X < 0 ? 1 : 0) + (point.Y < 0 ? 2 : 0) + (point.Z < 0 ? 4 : 0));
                high += point.Y > 1.0f ? 1 : 0;
            }
            Assert.Equal(8, octants.Count);
            Assert.InRange(high, 900, 1100);
        }

        [Fact]
        public void XmlReadersFallBackToTheirDefaults()
        {
            var element = XElement.Parse("<v x=\"1.5\" y=\"oops\" z=\"3\" value=\"0.5 0.25 1\"><n>7</n></v>");
            Assert.Equal(new Vector3(1.5f, 0, 3), element.GetVector3());
            Assert.Equal(new Vector2(1.5f, 3), element.GetVector2("x", "z"));
            Assert.Equal(new Vector4(1.5f, 0, 3, 0), element.GetVector4());
            // GetColor reads the three numbers of "value" and defaults alpha to 1.
            Assert.Equal(new Vector4(0.5f, 0.25f, 1, 1), XmlHelper.GetColor(element));

            Assert.Equal(7, element.Element("n").Value<int>(0));
            Assert.Equal(4, element.Element("missing").Value<int>(4));
            Assert.Equal("none", element.Element("missing").Value("none"));
            Assert.Equal(2.0f, element.Attribute("y").Value<float>(2.0f));
            Assert.True(element.Attribute("missing").Value<bool>(true));
            Assert.Equal("3", element.Attribute("z").Value("none"));

            // Files write dot decimals, whatever the reader's locale.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so reading with the thread culture would misread
            // "1.5". The finally block restores the culture for later tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(new Vector4(0.5f, 0.25f, 1, 1), XmlHelper.GetColor(element));
                Assert.Equal(new Vector2(1.5f, 3), element.GetVector2("x", "z"));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void BitsEnumDictionariesAndSwapables()
        {
            // 5 is 101 in binary: setting bit 1 gives 111 = 7, and clearing bit 0 gives 100 = 4.
            Assert.Equal(7, 5.SetBit(1, true));
            Assert.Equal(4, 5.SetBit(0, false));
            Assert.True(5.GetBit(2));
            Assert.False(5.GetBit(1));

            var dictionary = EnumHelper.CreateDictionary<DayOfWeek, string>("x");
            Assert.Equal(7, dictionary.Count);
            Assert.Equal("x", dictionary[DayOfWeek.Friday]);
            Assert.Throws<ArgumentException>(() => EnumHelper.CreateDictionary<int, string>());

            var swapable = new Swapable<string> { First = "a", Second = "b" };
            Assert.Equal("a", swapable.Front);
            swapable.Swap();
            Assert.Equal("b", swapable.Front);
            Assert.Equal("a", swapable.Back);
            // Swap only changes which slot is Front; First and Second keep their values.
            Assert.Equal("a", swapable.First);
        }

        class Counted : Resource
        {
            public int Disposals;
            /// <summary>
            /// Counts how many times the manager disposes the resource.
            /// </summary>
            protected override void Dispose(bool disposeManaged, bool disposeUnmanaged) { Disposals++; }
        }

        class CountedManager : ResourceManager<Counted>
        {
            public List<string> Loaded = new List<string>();
            protected override Counted LoadFromFile(string filePath) { Loaded.Add(filePath); return new Counted(); }
        }

        [Fact]
        public void ResourceManagerCachesCountsAndDisposesOnTheLastRelease()
        {
            var manager = new CountedManager { BasePath = "base" };
            var first = manager.Load("a.res");
            Assert.Same(first, manager.Load("a.res"));
            // The second Load returns the cached instance, so the file is read only once, from
            // Path.Combine(BasePath, name).
            Assert.Equal(new[] { System.IO.Path.Combine("base", "a.res") }, manager.Loaded);

            manager.Release(first);
            Assert.False(first.Disposed);
            // Two Loads give a count of 2, so only the second Release disposes, and it does so
            // once. A further Release of a resource no longer tracked throws.
            manager.Release(first);
            Assert.True(first.Disposed);
            Assert.Equal(1, first.Disposals);
            Assert.Throws<ArgumentException>(() => manager.Release(first));

            var second = manager.Load("a.res");
            // After the last release the entry is gone, so Load reads the file again and returns a
            // new instance.
            Assert.NotSame(first, second);
            manager.Register("b.res", new Counted());
            Assert.Throws<ArgumentException>(() => manager.Register("b.res", new Counted()));
            // Disposing the manager disposes resources still held.
            manager.Dispose();
            Assert.True(second.Disposed);
        }
    }
}
