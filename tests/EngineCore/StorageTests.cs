using System;
using System.IO;
using System.Threading;
using Geometry;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Tests.EngineCore
{
    // E17: save and load through storage.
    public class StorageTests
    {
        public class SaveGame { public string Mode; public int Level; }

        static readonly string Root = TestStorage.Root;

        public StorageTests()
        {
            TestStorage.Use();
        }

        static void WaitIdle(StorageRequest<SaveGame> request)
        {
            Assert.True(SpinWait.SpinUntil(() => !request.IsBusy, 10000));
        }

        [Fact]
        public void SavedGameLoadsBackThroughAnotherRequest()
        {
            var helper = new StorageHelper();
            var jobs = new JobScheduler();
            var save = new StorageRequest<SaveGame>(helper, "E17");
            save.BeginSave(jobs, new SaveGame { Mode = "Hard", Level = 7 }, "save.xml");
            WaitIdle(save);
            Assert.True(File.Exists(System.IO.Path.Combine(Root, "E17", "save.xml")));
            var load = new StorageRequest<SaveGame>(helper, "E17");
            load.BeginLoad(jobs, "save.xml");
            WaitIdle(load);
            Assert.True(load.IsLoaded);
            Assert.Equal("Hard", load.Data.Mode);
            Assert.Equal(7, load.Data.Level);
        }

        [Fact]
        public void MissingFileLoadsAsNoDataAndABusyRequestRefusesAnother()
        {
            var jobs = new JobScheduler();
            var hold = new ManualResetEventSlim();
            jobs.Enqueue(JobScheduler.EmptyHandle, (n, args) => hold.Wait(), 0, null);
            var load = new StorageRequest<SaveGame>(new StorageHelper(), "E17-missing");
            load.Data = new SaveGame();
            load.BeginLoad(jobs, "none.xml");
            Assert.Throws<InvalidOperationException>(() => load.BeginLoad(jobs, "none.xml"));
            hold.Set();
            WaitIdle(load);
            Assert.True(load.IsLoaded);
            Assert.Null(load.Data);
        }
    }
}
