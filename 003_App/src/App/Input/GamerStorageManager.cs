/*
 * Tracks one signed-in gamer, with their profile and picture, and runs save-file reads and writes
 * against a storage device one at a time. Signing in stores the gamer and, for Live accounts,
 * starts an async profile fetch. ReadFile and WriteFile wrap file work as a device filter and
 * enqueue it through EngineContext.Content. ExecuteStorageRequest either runs that filter on the
 * device already chosen or opens the device selector, and OnCompleteStorageDeviceSelect finishes
 * the selector path. A static event and counter make a second storage action wait until the first
 * one has ended. ShowDeviceSelectError records a failure for ShowStorageFailureMessage, and while
 * it is set no selector is opened.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Geometry;

namespace App.Input
{
    /// <summary>
    /// Gamer, profile and device fields belong to each instance, but the storage-action counter,
    /// event, scheduler handle and job id are static, so every instance shares them.
    /// </summary>
    public sealed class GamerStorageManager
    {
        public SignedInGamer Gamer;
        public GamerProfile Profile;
        public Texture2D GamerPicture;
        public UniqueId2<GamerStorageManager> Dispatcher;
        public bool IsLive;
        public bool IsEnabled;
        internal CursorMode LogLevel = CursorMode.Locked;

        public GamerStorageManager() : base()
        {
            this.Dispatcher = UniqueId2<GamerStorageManager>.Next();
        }


        public event System.Action<GamerStorageManager> ProfileLoaded;
        bool mModalState = false;
        /// <summary>
        /// IsLive is a public field that nothing here assigns, so it is separate from the gamer's
        /// own Live sign-in state.
        /// </summary>
        public bool ShouldSkipSync => mModalState || IsLive;

        public bool HasSignedInGamer => Gamer != null;

        internal void TogglePause()
        {
            // Each call flips the flag, so calls must come in pairs to put ShouldSkipSync back
            // where it was.
            mModalState = !mModalState;
        }

        /// <summary>
        /// One shared single-button array for message boxes; the 0 passed alongside it picks this
        /// button as the default.
        /// </summary>
        private static string[] ButtonsArray = new string[] { "Ok" };

        internal void ClearProfile()
        {
            Gamer = null;
            Profile = null;
            GamerPicture = null;
        }

        internal void SetSignedInGamer(SignedInGamer gamer)
        {
            this.Gamer = gamer;

            // Only Live accounts fetch a profile. For a local gamer, Profile and GamerPicture are
            // left as they were, so call ClearProfile first if stale values matter.
            if (gamer.IsSignedInToLive)
            {
                // The gamer goes in as async state so the callback ends the call on the same
                // object. ProfileLoaded is raised straight after this, before the fetch finishes,
                // and the callback does not raise it again. Listeners can therefore see Profile
                // and GamerPicture still null.
                var result = gamer.BeginGetProfile(OnProfileLoadComplete, gamer);
            }
            /////  lets be optimistic and do this anyways.

            RaiseProfileLoaded();
        }

        internal void ResetAndNotify()
        {
            ClearProfile();

            RaiseProfileLoaded();
        }

        private void RaiseProfileLoaded()
        {
            if(ProfileLoaded != null)
            {
                this.ProfileLoaded(this);
            }
  
        }

        /// <summary>
        /// Any exception from EndGetProfile or from decoding the picture is swallowed. If only the
        /// picture fails, Profile stays set and GamerPicture keeps its old value.
        /// </summary>
        void OnProfileLoadComplete(IAsyncResult asyncResult)
        {

            var gamer = asyncResult.AsyncState as SignedInGamer;

            var cachedPlayerIndex = gamer.PlayerIndex;
            try
            {
                var myProfile = gamer.EndGetProfile(asyncResult);

                this.Profile = myProfile;

                var myPicture = myProfile.GetGamerPicture();
                this.GamerPicture = Texture2D.FromStream(EngineContext.GraphicsDevice, myPicture);
            }
            catch (Exception)
            {
            }

        }

        private void TryToExecute(Action action)
        {
            if (action != null)
            {
                action();
            }

        }

        /// <summary>
        /// Gets whether a device is currently selected.
        /// </summary>
        public bool HasStorageDevice
        {
            get { return this.CurrentStorageDevice != null; }
        }

        private StorageDevice CurrentStorageDevice;

        private bool IsAccessingStorage;

        /// <summary>
        /// The current device is cleared first, so HasStorageDevice is false until the selector
        /// returns. The callback receives the chosen device, or null if selection throws or is
        /// cancelled.
        /// </summary>
        public void ShowStorageSelector(PlayerIndex playerIndex, Action<StorageDevice> UponCompletionOfDeviceSelect)
        {
            CurrentStorageDevice = null;
            IAsyncResult selecting = null;

            try
            {
                if (!Guide.IsVisible)
                    selecting = StorageDevice.BeginShowSelector(
                        playerIndex,
                        result =>
                        {
                            try
                            {
                                this.CurrentStorageDevice = StorageDevice.EndShowSelector(result);
                            }
                            catch (Exception)
                            {
                                CurrentStorageDevice = null;
                            }

                            // The caller's callback travels as the async state, so the lambda does
                            // not capture the parameter.
                            var actionable = result.AsyncState as Action<StorageDevice>;

                            if (actionable != null)
                            {
                                actionable(CurrentStorageDevice);
                            }
                        },
                        UponCompletionOfDeviceSelect);
            }
            catch (Exception)
            {
            }

            // selecting stays null when the Guide is already visible or BeginShowSelector throws.
            // In that case the callback runs at once, on this thread, with null.
            if (selecting == null && UponCompletionOfDeviceSelect != null)
            {
                UponCompletionOfDeviceSelect(null);
            }
        }

        private bool ShowDeviceSelectError = false;

        internal void ShowStorageFailureMessage()
        {
            try
            {
                // The message is shown once per failure, because the flag is cleared after the box
                // opens. If BeginShowMessageBox throws, the flag stays set and a later call tries
                // again.
                if (ShowDeviceSelectError == true)
                {
                    Guide.BeginShowMessageBox("Storage Device Failure", "An unexpected error occurred while accessing the storage device.", ButtonsArray, 0,
                        Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error,
                        DeviceFailedAccessCallBack, null
                    );


                    ShowDeviceSelectError = false;
                }
            }
            catch (Exception)
            {
                // this just means BeginShowMessageboxed failed and we are screwed anyway.
            }

        }


        private void DeviceFailedAccessCallBack(IAsyncResult result)
        {
            // don't care. 
        }

        static int StorageActionCount = 0;
        /// <summary>
        /// Busy while a storage action holds the event, or while the Guide overlay is open.
        /// </summary>
        public static bool IsStorageBusy { get => StorageActionCount > 0 || Guide.IsVisible; }

        private static void BeginStorageAction()
        {
            // Blocks while another action has reset the event, and EndStorageAction releases it.
            // The assert below expects exactly one action at a time.
            gEventStorageAccess.WaitOne();
            lock (gEventStorageAccess)
            {
                Guard.Assert(StorageActionCount == 0);

                TraceLog.Log("Begin Storage Action");
                Interlocked.Increment(ref StorageActionCount);
                gEventStorageAccess.Reset();
            }

        }

        private static void EndStorageAction()
        {
            lock (gEventStorageAccess)
            {
                TraceLog.Log("End Storage Action");
                Guard.Assert(StorageActionCount == 1);

                Interlocked.Decrement(ref StorageActionCount);
                gEventStorageAccess.Set();
            }
        }

        /// <summary>
        /// Created signaled, so the first BeginStorageAction passes through without waiting.
        /// </summary>
        private static ManualResetEvent gEventStorageAccess = new ManualResetEvent(true);

        private static System.Threading.Tasks.Task gStorageScheduler = JobScheduler.EmptyHandle;

        /// <summary>
        /// Post-incremented per request, so the first job gets id 0.
        /// </summary>
        private static uint gStorageJobId;

        /// <summary>
        /// Returns at once. The filter runs later, when the queued job calls ExecuteStorageRequest
        /// with this state.
        /// </summary>
        internal void RequestStorageDevice(PlayerIndex playerIndex, DeviceFilter function, Action uponFinishOrError)
        {
            DeviceSelectionState state = new DeviceSelectionState();
            state.Filter = function;
            state.Player = playerIndex;
            state.OnComplete = uponFinishOrError;

            EngineContext.Content.Enqueue(gStorageScheduler, new JobCompletedHandler(ExecuteStorageRequest), gStorageJobId++, state);
        }

        internal void ExecuteStorageRequest(uint job, CallbackArgs operationState)
        {
            DeviceSelectionState state = (DeviceSelectionState)operationState;
            PlayerIndex playerIndex = state.Player;
            DeviceFilter function = state.Filter;
            Action uponFinishOrError = state.OnComplete;

            // With no gamer, completion is reported without taking the storage lock or touching
            // any device.
            if (!IsSignedIn)
            {
                if (state.OnComplete != null)
                {
                    state.OnComplete();
                }
                return;
            }

            BeginStorageAction();

            // A device is already chosen, so the filter runs directly. A false result or an
            // exception sets the error flag but keeps the device. The action ends here.
            if (this.CurrentStorageDevice != null)
            {
                try
                {
                    ShowDeviceSelectError = !function(CurrentStorageDevice);
                }
                catch (Exception)
                {
                    ShowDeviceSelectError = true;
                }

                if (uponFinishOrError != null)
                {
                    uponFinishOrError();
                }

                state.IsCompleted = true;

                IsAccessingStorage = false;

                EndStorageAction();

                return;
            }

            // A failure not yet shown by ShowStorageFailureMessage skips the selector, and the
            // request fails straight away through the block below.
            if (!ShowDeviceSelectError)
            {
                CurrentStorageDevice = null;

                try
                {
                    // On success this method returns still holding the storage action;
                    // OnCompleteStorageDeviceSelect ends it. An open Guide counts as a failure,
                    // because the selector cannot be shown over it.
                    if (!Guide.IsVisible)
                        StorageDevice.BeginShowSelector(playerIndex, OnCompleteStorageDeviceSelect, state);
                    else
                        ShowDeviceSelectError = true;
                }
                catch (Exception) 
                {
                    ShowDeviceSelectError = true;
                }
            }

            // Failure path: drop the device, report completion and release the storage lock so
            // queued requests can go on.
            if (ShowDeviceSelectError)
            {
                CurrentStorageDevice = null;
                if (uponFinishOrError != null)
                {
                    uponFinishOrError();
                }

                IsAccessingStorage = false;

                state.IsCompleted = true;


                EndStorageAction();


            }
        }

        private void IgnoredCallBack(IAsyncResult result)
        {
        }

        /// <summary>
        /// A null or disconnected device reports completion without running the filter or setting
        /// the error flag. A connected device runs the filter, and a false result sets the flag but
        /// keeps the device.
        /// </summary>
        private void OnCompleteStorageDeviceSelect(IAsyncResult result)
        {
            try
            {
                this.CurrentStorageDevice = StorageDevice.EndShowSelector(result);
            }
            catch (Exception)
            {
                CurrentStorageDevice = null;
            }

            DeviceSelectionState state = (DeviceSelectionState)result.AsyncState;

            if (CurrentStorageDevice != null)
            {
                if (CurrentStorageDevice.IsConnected)
                {
                    if (state.Filter != null)
                    {
                        try
                        {
                            ShowDeviceSelectError = !state.Filter(CurrentStorageDevice);
                            if (state.OnComplete != null)
                            {
                                state.OnComplete();
                            }
                        }
                        catch (Exception)
                        {
                            ShowDeviceSelectError = true;
                            // After an exception the device is dropped too, so once the failure
                            // message clears the flag, the next request opens the selector again.
                            CurrentStorageDevice = null;
                            if (state.OnComplete != null)
                            {
                                state.OnComplete();
                            }
                        }
                    }
                }
                else
                {
                    if (state.OnComplete != null)
                    {
                        state.OnComplete();
                    }
                }

            }
            else
            {
                if (state.OnComplete != null)
                {
                    state.OnComplete();
                }
            }

            // The selector path ends the storage action here that ExecuteStorageRequest began.
            IsAccessingStorage = false;

            state.IsCompleted = true;

            EndStorageAction();

        }

        public bool CanPurchaseContent
        {
            get
            {
                // With no gamer there are no privileges to check, so purchases are reported as not
                // allowed.
                if (Gamer == null)
                {
                    return false;
                }

                return Gamer.Privileges.AllowPurchaseContent;
            }
        }

        internal bool IsSignedIn { get => Gamer != null; }

        internal void QueueFileRead(PlayerIndex playerIndex, string container, string filename, StreamValidator openAndDo, Action uponFinishOrError)
        {
            RequestStorageDevice(playerIndex, (StorageDevice device) => { return ReadFileOnDevice(device, container, filename, openAndDo); }, uponFinishOrError);
        }

        /// <summary>
        /// A missing file is not an error: the validator is called with null and the method returns
        /// true. So any StreamValidator must handle a null stream.
        /// </summary>
        private bool ReadFileOnDevice(StorageDevice device, string container, string filename, StreamValidator openAndDo)
        {
            using (StorageContainer directory = WaitForContainer(device, container))
            {
                {

                    if (directory.FileExists(filename))
                    {
                        using (FileStream fileStreamer = (FileStream)directory.OpenFile(filename, FileMode.Open))
                        {
                            bool result = openAndDo(fileStreamer);

                            fileStreamer.Close();

                            return result;
                        }
                    }

                    openAndDo(null);

                    return true;

                }
            }
        }

        /// <summary>
        /// Returns the pending result at once. Load runs only if a device was reached; it receives
        /// null when the file is missing. The completion delegate sets LoadedEvent on every
        /// reported outcome, so waiters wake up on failure or sign-out as well as on success.
        /// </summary>
        internal AsyncResult<Thing> ReadFile<Thing>(PlayerIndex playerIndex,
            string container, string filename)
            where Thing : class
        {
            AsyncResult<Thing> pending = new AsyncResult<Thing>();
            pending.IsCompleted = false;

            QueueFileRead(playerIndex, container, filename,
                (Stream streamin) => { bool result = pending.Load(streamin); pending.IsCompleted = true; return result; }, delegate
                {
                    EventWaitHandle manualReset = pending.LoadedEvent;
                    manualReset.Set(); pending.IsCompleted = true;
                });


            return pending;
        }

        internal void QueueFileWrite(PlayerIndex playerIndex, string container, string filename, StreamValidator openAndDo, Action uponFinishOrError)
        {
            RequestStorageDevice(playerIndex, (StorageDevice device) => { return WriteFileOnDevice(device, container, filename, openAndDo); }, uponFinishOrError);
        }

        private bool WriteFileOnDevice(StorageDevice device, string container, string filename, StreamValidator openAndDo)
        {
            using (StorageContainer directory = WaitForContainer(device, container))
            {
                // FileMode.Create replaces any existing file, so a Save that fails partway leaves
                // a partial file rather than the old one.
                using (FileStream fileStreamer = (FileStream)directory.OpenFile(filename, FileMode.Create))
                {
                    bool result = openAndDo(fileStreamer);

                    fileStreamer.Close();

                    return result;
                }
            }
        }

        /// <summary>
        /// Serializes the loaded result through its Save method. The returned object only reports
        /// completion through IsCompleted and LoadedEvent; the written data comes from loaded.
        /// </summary>
        internal AsyncResult<Thing> WriteFile<Thing>(PlayerIndex playerIndex,
    AsyncResult<Thing> loaded, string container, string filename)
    where Thing : class
        {

            AsyncResult<Thing> pending = new AsyncResult<Thing>();
            pending.IsCompleted = false;

            QueueFileWrite(playerIndex, container, filename, (Stream streamin) => { bool result = loaded.Save(streamin); pending.IsCompleted = true; return result; },
                delegate
                {
                    pending.LoadedEvent.Set();
                    pending.IsCompleted = true;
                }
                );


            return pending;
        }

        /// <summary>
        /// Blocks the calling thread until the container opens, and the storage action stays held
        /// the whole time. EndOpenContainer rethrows open failures, and the filter's caller catches
        /// them and reports them as errors.
        /// </summary>
        private static StorageContainer WaitForContainer(StorageDevice device, String containerName)
        {
            IAsyncResult requestResult = device.BeginOpenContainer(containerName, null, null);

            // wait it out.
            requestResult.AsyncWaitHandle.WaitOne();

            StorageContainer container = device.EndOpenContainer(requestResult);

            // close the wait handle to relase the memory.
            requestResult.AsyncWaitHandle.Close();

            return container;
        }

        /// <summary>
        /// Carries one request's player, filter and completion through the job queue and the
        /// selector callback. IsCompleted is set when a storage action finishes, so Dispose calls
        /// OnComplete only if the request never reached that point.
        /// </summary>
        private sealed class DeviceSelectionState : CallbackArgs, IDisposable
        {
            public PlayerIndex Player;
            public DeviceFilter Filter;
            public Action OnComplete;
            public bool IsCompleted;

            public void Dispose()
            {
                if (!IsCompleted)
                {
                    if (OnComplete != null)
                    {
                        OnComplete();
                    }
                }
            }
        }
    }
}
