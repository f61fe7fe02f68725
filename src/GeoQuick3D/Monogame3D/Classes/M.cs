using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Brimeto.SCS900.Monogame3D.Classes
{
    /// <summary>
    /// A model placed in the scene.
    /// </summary>
    public class M
    {
        //the model
        public Model jy;
        //its world matrix
        public Matrix jz;

        public M(Model model, Matrix world)
        {
            jy = model;
            jz = world;
        }
    }
}
