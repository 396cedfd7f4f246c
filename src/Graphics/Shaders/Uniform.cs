/*
 * A shader uniform holding a value of struct type T, applied to a program either by location or by
 * name.
 */
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Shaders
{
    public class Uniform<T> : Uniform where T : struct
    {
        public T Value { get; set; }

        public Uniform( string name, T value = default( T ) )
            : base( name, typeof( T ) )
        {
            Value = value;
        }

        public Uniform( int location, T value = default( T ) )
            : base( location, typeof( T ) )
        {
            Value = value;
        }

        public override void SetUniform( Program program, string baseName = "" )
        {
            // Dynamic dispatch picks the program's SetUniform overload for T at run time. With no
            // location, a baseName of "light." and a Name of "color" give "light.color".
            dynamic value = Value;

            if ( HasLocation ) {
                program.SetUniform( Location, value );
            } else {
                program.SetUniform( baseName + Name, value );
            }
        }
    }
}
