/*
 * Declares delegates that give a yes/no verdict on a Stream or a StorageDevice, and an ISaveSlot
 * that extends IHandleProvider with Data and a Load step.
 */
using Microsoft.Xna.Framework.Storage;

using System.IO;

namespace App.Input
{
    public delegate bool StreamValidator(Stream stream);

    public delegate bool DeviceFilter(StorageDevice storageDevice);

    public interface IHandleProvider
    {
        MarkerRegistry CurrentHandle { get; }
    }

    public interface ISaveSlot
        : IHandleProvider
    {
        ViewportKey Data { get; }

        void Load(ParticleEmitterNode node);
    }
}
