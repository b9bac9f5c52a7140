using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;
using System;

namespace Daldevio.Engine.Visuals3D
{
    public sealed partial class InstancedModel
    {
        /// <summary>
        /// Finds the part of the name; its locator sits at the model's origin.
        /// </summary>
        public void TryGetLocator(string name, out Locator locator)
        {
            for (int i = 0; i < _modelParts.Count; i++)
            {
                if (_modelParts[i].Name.CompareTo(name) == 0)
                {
                    locator = new Locator();
                    locator.Id = i;
                    locator.Name = name;
                    locator.Path = AssetName;
                    locator.Transform = Matrix.Identity;
                    return;
                }
            }

            throw new ArgumentException("Locator '" + name + "' not found");
        }
    }
}
