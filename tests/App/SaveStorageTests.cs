using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using App.Input;
using Xunit;

namespace AppTests
{
    [Collection("EngineContext")]
    public class SaveStorageTests
    {
        public class SaveGame
        {
            public int Level;
            public string Mode;
        }

        int devicesChanged;
        readonly ControllerManager controllers;

        public SaveStorageTests()
        {
            Tests.TestStorage.Use();
            controllers = new ControllerManager(4, () => devicesChanged++);
            EngineContext.Initialize(null, new Geometry.JobScheduler(), controllers);
        }

        [Fact]
        public void SaveIsWrittenAndReadBackForASignedInPlayer()
        {
            controllers.OnSignedIn(null, new SignedInEventArgs(new SignedInGamer(PlayerIndex.One, "Pilot")));
            var save = new AsyncResult<SaveGame> { Data = new SaveGame { Level = 7, Mode = "Hard" } };

            AsyncResult<SaveGame> written = controllers.SaveContainer(PlayerIndex.One, save, "AppTests", "save.xml");
            Assert.True(SpinWait.SpinUntil(() => written.IsCompleted, 5000));

            AsyncResult<SaveGame> read = controllers.LoadContainer<SaveGame>(PlayerIndex.One, "AppTests", "save.xml");
            Assert.True(SpinWait.SpinUntil(() => read.IsCompleted, 5000));
            Assert.Equal(7, read.Data.Level);
            Assert.Equal("Hard", read.Data.Mode);
        }

        [Fact]
        public void LoadCompletesWithNoDataWhenNobodyIsSignedInOrTheFileIsMissing()
        {
            controllers.OnSignedIn(null, new SignedInEventArgs(new SignedInGamer(PlayerIndex.Two, "Pilot")));
            foreach (PlayerIndex player in new[] { PlayerIndex.One, PlayerIndex.Two })
            {
                AsyncResult<SaveGame> read = controllers.LoadContainer<SaveGame>(player, "AppTests", "missing.xml");
                Assert.True(SpinWait.SpinUntil(() => read.IsCompleted, 5000));
                Assert.Null(read.Data);
            }
        }

        [Fact]
        public void StorageRequestReportsItsFinishOnceEachTime()
        {
            controllers.OnSignedIn(null, new SignedInEventArgs(new SignedInGamer(PlayerIndex.Four, "Pilot")));
            int filtered = 0, finished = 0;
            controllers.RequestStorage(PlayerIndex.Four, device => ++filtered > 0, () => finished++);
            Assert.True(SpinWait.SpinUntil(() => finished == 1, 5000));
            controllers.RequestStorage(PlayerIndex.Four, device => ++filtered > 0, () => finished++);
            Assert.True(SpinWait.SpinUntil(() => finished == 2, 5000));
            Thread.Sleep(100);
            Assert.Equal((2, 2), (filtered, finished));
        }

        [Fact]
        public void SignInSignOutAndALostControllerEachReportOneDeviceChange()
        {
            var players = new PlayerInputManager(new GamePadAdapter());
            var gamer = new SignedInGamer(PlayerIndex.Three, "Pilot");
            controllers.OnSignedIn(null, new SignedInEventArgs(gamer));
            Assert.True(controllers.GetSlot(PlayerIndex.Three).HasSignedInGamer);
            controllers.OnSignedOut(null, new SignedOutEventArgs(gamer));
            Assert.False(controllers.GetSlot(PlayerIndex.Three).HasSignedInGamer);
            Assert.Equal(2, devicesChanged);

            controllers.MarkDisconnected(PlayerIndex.One);
            Assert.True(controllers.AllDisconnected);
            controllers.PollGamePads(players);
            controllers.PollGamePads(players);
            Assert.Equal(3, devicesChanged);
        }
    }
}
