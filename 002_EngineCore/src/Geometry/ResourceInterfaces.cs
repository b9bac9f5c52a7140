/*
 * Contracts for resources identified by a Guid, loaded from a Stream, and providers that open
 * streams into resources.
 */
using System;
using System.IO;

namespace Geometry
{
    public interface IResource
    {
        Guid Id { get; }

        void Load(Stream stream);

        void Unload();
    }

    public interface IResourceProvider
    {
        Guid Id { get; }

        IResource Open(Stream stream);
    }
}
