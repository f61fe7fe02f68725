using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Brimeto.SCS900.Monogame3D.Classes
{
    /// <summary>
    /// The model of a map object, placed in the scene by its world matrix.
    /// </summary>
    public class MapObjectModel
    {
        //the model
        public Model Model;
        //its world matrix
        public Matrix World;

        /// <summary>
        /// The tests read both position and width from World.
        /// </summary>
        public MapObjectModel(Model model, Matrix world)
        {
            Model = model;
            World = world;
        }
    }
}
