/*
 * Keeps released colorbuffers for reuse, keyed by width, height and internal format. Acquire hands
 * out a matching pooled buffer and removes it from the pool, or creates a new one when none
 * matches. Release puts a buffer back with a fresh lifetime. Recollect ages every pooled buffer
 * and disposes those left unclaimed for DefaultLifeTime calls.
 */
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;

using MELDEREL.Graphics.Textures;

namespace MELDEREL.Graphics.Managers
{
    public class ColorbufferPool
    {
        /// <summary>
        /// Number of Recollect calls a released buffer survives while it stays unclaimed.
        /// </summary>
        const int DefaultLifeTime = 5;

        class PooledInstance
        {
            public int Width;
            public int Height;
            public int LifeTime;
            public InternalFormat Format;
            public Colorbuffer Colorbuffer;
        }

        List<PooledInstance> Instances;

        public ColorbufferPool()
        {
            this.Instances = new List<PooledInstance>();
        }

        /// <summary>
        /// A reused buffer leaves the pool, so the caller owns it until it hands it back to
        /// Release.
        /// </summary>
        public Colorbuffer Acquire(int width, int height, InternalFormat format)
        {
            int i = this.Find(width, height, format);
            if (i != -1)
            {
                var colorbuffer = this.Instances[i].Colorbuffer;
                this.Instances.RemoveAt(i);
                return colorbuffer;
            }
            return new Colorbuffer(width, height, format);
        }

        public void Release(Colorbuffer colorbuffer)
        {
            // No check is made for a buffer that is already pooled, so releasing the same buffer
            // twice creates two entries.
            var p = new PooledInstance();
            p.Width = colorbuffer.Width;
            p.Height = colorbuffer.Height;
            p.Format = colorbuffer.Color.Format;
            p.Colorbuffer = colorbuffer;
            // The lifetime is set only here, so a buffer that is reacquired and released again
            // starts a new countdown.
            p.LifeTime = DefaultLifeTime;
            Instances.Add(p);
        }

        public void Recollect()
        {
            for (int i = 0;i < this.Instances.Count; i++)
            {
                var p = this.Instances[i];
                // With lifetime 5, the fifth Recollect after a release brings it to zero and
                // disposes the buffer; the RemoveAll below drops it afterwards, so no entry is
                // removed while this loop indexes the list.
                if ((--p.LifeTime) == 0)
                {
                    this.Instances[i].Colorbuffer.Dispose();
                }
            }
            Instances.RemoveAll((PooledInstance i) => { return i.LifeTime == 0; });
        }

        /// <summary>
        /// Linear search that returns the index of the first exact match on size and format, or -1
        /// when none matches.
        /// </summary>
        int Find(int width, int height, InternalFormat format)
        {
            for (int i = 0; i < this.Instances.Count; i++)
            {
                if (this.Instances[i].Width == width &&
                    this.Instances[i].Height == height &&
                    this.Instances[i].Format == format)
                {
                    return i;
                }
            }
            return -1;
        }

    }
}
