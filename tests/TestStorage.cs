using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace Tests
{
    // One storage root for the whole test process: the project's StorageHelper keeps its container in a static field.
    public static class TestStorage
    {
        public static readonly string Root = Directory.CreateTempSubdirectory("moonlander-storage").FullName;

        static TestStorage()
        {
            StorageDevice.RootFolder = Root;
        }

        public static void Use() { }
    }
}
