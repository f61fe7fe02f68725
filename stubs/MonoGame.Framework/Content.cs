// Stand-in for MonoGame (Microsoft.Xna.Framework.Content): only the members GeoQuick3D calls.
// Models are looked up in the content assembly's resources and given as placeholders.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }

    public class ContentManager
    {
        public string RootDirectory { get; set; }

        public Assembly ContentAssembly { get; set; }

        public T Load<T>(string assetName)
        {
            using (Stream stream = ContentAssembly.GetManifestResourceStream(assetName + ".xnb"))
            {
                if (stream == null)
                    throw new ContentLoadException("The content file was not found: " + assetName + ".xnb");
            }

            return (T)(object)new Model(null);
        }
    }
}
