/*
 * Holds one light's on/off flag, diffuse and specular colors, and direction as plain public
 * fields.
 */
using Microsoft.Xna.Framework;

namespace XFile
{
    public class LightParameter
    {
        public bool Enabled;
        public Vector3 DiffuseColor;
        public Vector3 SpecularColor;
        public Vector3 Direction;
    }
}
