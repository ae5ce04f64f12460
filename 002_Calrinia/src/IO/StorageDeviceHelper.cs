/*
 * Obtains a storage device for a given player, or for no particular player, and caches it in one
 * of five lazily created states. The system selector is shown only when the cached device is
 * missing or disconnected. GetStorageDevice blocks while pumping gamer services and frame
 * presentation until selection ends, while GetStorageDeviceAsync reports through a callback and a
 * returned result object. Every caller that asks while a selection is running joins it and is
 * called back when it ends. A forced request keeps showing a message and reopening the selector
 * until a device is chosen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Ixrero.GamerServices;
using Ixrero.Threading;

namespace Ixrero.IO
{
	public static class StorageDeviceHelper
	{
		#region StorageDeviceState

		private static StorageDeviceState[] StorageDevices
		{ 
			get
			{
				// Built on first access; each state's constructor subscribes to the sign-in and
				// sign-out events, so those subscriptions begin with the first request.
				if( __StorageDevices == null )
				{
					// Slots 0 to 3 follow PlayerIndex.One to Four, so (int)player indexes them
					// directly; slot 4 is the global state used by the overloads that take no
					// player.
					__StorageDevices = new StorageDeviceState[]
					{
						new StorageDeviceState(PlayerIndex.One),
						new StorageDeviceState(PlayerIndex.Two),
						new StorageDeviceState(PlayerIndex.Three),
						new StorageDeviceState(PlayerIndex.Four),
						new StorageDeviceState(),
					};
				}

				return __StorageDevices;
			}
		}

		private static StorageDeviceState[] __StorageDevices = null;

		#endregion

		#region Messages

		public static string StorageDeviceRequired_Title		= "Select a valid storage device";
		/// <summary>
		/// {0} receives the 1-based controller number, so PlayerIndex.Two shows as 2.
		/// </summary>
		public static string StorageDeviceRequired_Message		= "No storage device was selected. A storage device is required to continue.\n\nSelect Ok (use Controller {0}) to choose a storage device.";
		public static string StorageDeviceRequired_OkButton	= "OK";

		#endregion

		#region AsyncResult

		public class AsyncResult
		{
			public StorageDevice Device { get; internal set; }
			public IOResult Result { get; internal set; }
		}

		#endregion

		#region GetStorageDeviceAsync

		/// <summary>
		/// When the cached device is still valid, the result is complete and the callback has
		/// already run before this returns. Otherwise the selector's completion copies the state's
		/// device and result into the returned object, then calls back.
		/// </summary>
		private static IAsyncResult<AsyncResult> GetStorageDeviceAsync(StorageDeviceState state, bool force, Action<AsyncResult> callback )
		{
			DummyIAsyncResult<AsyncResult> retVal = new DummyIAsyncResult<AsyncResult>();
			retVal.Result = new AsyncResult();

			if( state.DeviceIsValid == false )
			{
				// null: the selector could not start (the player is not signed in, or is a guest), so answer at once
				if( state.ShowDeviceSelectionAsync
				(
					delegate( IAsyncResult<StorageDevice> result )
					{
						retVal.CompletedSynchronously = result.CompletedSynchronously;
						retVal.Result.Device = state.currentDevice;
						retVal.Result.Result = state.deviceSelectResult;
						retVal.IsCompleted = true;
						if( callback != null )
							callback( retVal.Result );
					},
					force
				) == null )
				{
					// Reached when a per-player state's player is not signed in or is a guest.
					// Device stays null, Result carries that failure from CanGetStorageDevice, and
					// the callback runs before this method returns.
					retVal.CompletedSynchronously = true;
					retVal.Result.Result = state.deviceSelectResult;
					retVal.IsCompleted = true;
					if( callback != null )
						callback( retVal.Result );
				}
			}
			else
			{
				retVal.IsCompleted = true;
				retVal.CompletedSynchronously = true;
				retVal.Result.Device = state.currentDevice;
				retVal.Result.Result = state.deviceSelectResult;
				if( callback != null )
					callback( retVal.Result );
			}

			return retVal;
		}

		public static IAsyncResult<AsyncResult> GetStorageDeviceAsync(PlayerIndex player, bool force, Action<AsyncResult> callback)
		{
			return GetStorageDeviceAsync( StorageDevices[(int)player], force, callback );
		}

		public static IAsyncResult<AsyncResult> GetStorageDeviceAsync(bool force, Action<AsyncResult> callback)
		{
			return GetStorageDeviceAsync( StorageDevices[4], force, callback );
		}

		#endregion

		#region GetStorageDevice

		/// <summary>
		/// A valid cached device is returned without any UI; otherwise ShowDeviceSelection blocks
		/// through any forced retries. Both outputs are then read from the state, so on failure
		/// device is null and the result names the reason.
		/// </summary>
		private static IOResult GetStorageDevice(StorageDeviceState state, bool force, out StorageDevice device)
		{
			if( state.DeviceIsValid == false )
			{
				state.ShowDeviceSelection(force);
			}

			device = state.currentDevice;
			return state.deviceSelectResult;
		}

		public static IOResult GetStorageDevice(PlayerIndex player,bool force, out StorageDevice device)
		{
			return GetStorageDevice( StorageDevices[(int)player], force, out device );
		}

		public static IOResult GetStorageDevice(bool force, out StorageDevice device)
		{
			return GetStorageDevice( StorageDevices[4], force, out device );
		}

		#endregion

		#region CanGetStorageDevice

		public static IOResult CanGetStorageDevice(PlayerIndex player)
		{
			// Signed-in is checked before guest because IsGuest is read from the same entry, which
			// is null when nobody is signed in at that index.
			if( Gamer.SignedInGamers[player] == null )
				return IOResult.Failed_NotSignedIn;
			
			if( Gamer.SignedInGamers[player].IsGuest == true )
				return IOResult.Failed_IsGuestAccount;

			return IOResult.Succeeded;
		} 

		#endregion

		#region StorageDeviceState Class
		private class StorageDeviceState
		{
			/// <summary>
			/// Tracks the one running selection of a state; Result reads through to the selector's
			/// handle and is null while no selector has been started.
			/// </summary>
			private class AsyncData : IAsyncResult<StorageDevice>
			{
				public bool IsCompleted
				{
					get { return completed; }
					// Setting true signals the manual-reset event, which stays set, releasing the
					// wait in ShowDeviceSelection.
					internal set
					{
						completed = value;
						if( value == true )
							eventHandle.Set();
					}
				}
				public System.Object AsyncState{ get{ return null; } }
				public System.Threading.WaitHandle AsyncWaitHandle{ get; private set; }
				public bool CompletedSynchronously{ get{ return false; } }
				public StorageDevice Result
				{
					get
					{
						if( handle != null )
							return handle.Result;
						return null;
					}
				}

				#region Fields

				private bool completed = false;
				private System.Threading.ManualResetEvent eventHandle;
				/// <summary>
				/// Non-null while a selector is open; ShowDeviceSelectionAsync uses it to join a
				/// running selection instead of opening a second one.
				/// </summary>
				public IAsyncResult<StorageDevice> handle;
				public readonly List<Action<IAsyncResult<StorageDevice>>> callbacks = new List<Action<IAsyncResult<StorageDevice>>>();

				#endregion

				public AsyncData()
				{
					AsyncWaitHandle = eventHandle = new System.Threading.ManualResetEvent(false);
				}
			}

			private bool isGlobal;
			private PlayerIndex playerIdx;
			private AsyncData asyncData = new AsyncData();

			public IOResult deviceSelectResult;
			public StorageDevice currentDevice;

			public StorageDeviceState( PlayerIndex playerIndex )
			{
				this.isGlobal = false;
				this.playerIdx = playerIndex;

				SignedInGamer.SignedIn += SignedInGamer_SignedIn;
				SignedInGamer.SignedOut += SignedInGamer_SignedOut;
			}

			public StorageDeviceState()
			{
				// playerIdx keeps the enum default PlayerIndex.One here, which the
				// forced-selection message falls back to when no gamepad is connected.
				this.isGlobal = true;

				SignedInGamer.SignedIn += SignedInGamer_SignedIn;
				SignedInGamer.SignedOut += SignedInGamer_SignedOut;
			}

			void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
			{
		        // Only a per-player state reacts: signing out clears its device so the next
		        // request reopens the selector, while the global state keeps its device.
		        if( isGlobal == false && e.Gamer.PlayerIndex == playerIdx )
		        {
		            deviceSelectResult = IOResult.Failed_NotSignedIn;
			        currentDevice = null;
		        }
			}

			void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
			{
			}


			public bool DeviceIsValid
			{
				get
				{
					// A device chosen earlier and then disconnected counts as invalid, so the next
					// request shows the selector again.
					return ( currentDevice != null && currentDevice.IsConnected );
				}
			}

		    internal void ShowDeviceSelection(bool forceAccept)
		    {
		        // Null means the selector could not start, so there is nothing to wait for.
		        // Otherwise the loop polls every 15 ms, updating gamer services and the guide and
		        // presenting a frame, so the system UI keeps running while this call blocks.
		        var waitHandle = ShowDeviceSelectionAsync(null, forceAccept);
		        if( waitHandle == null )
		            return;

		        while( waitHandle.AsyncWaitHandle.WaitOne( 15, false ) == false )
		        {
					IxreroGame.Instance.GamerServices.Update( new GameTime() );
					GuideHelper.Update( new GameTime() );
					if( Guide.IsVisible )
						IxreroGame.Instance.GraphicsDevice.Clear( Color.Black );
					IxreroGame.Instance.GraphicsDevice.Present();
		        }
		    }

			public IAsyncResult<StorageDevice> ShowDeviceSelectionAsync(Action<IAsyncResult<StorageDevice>> callback, bool forceAccept )
			{
				// Assigned after declaration so the delegate can pass itself to the retry below.
				Action<IAsyncResult<StorageDevice>> EndDeviceSelectionAsync = null;
				EndDeviceSelectionAsync = delegate( IAsyncResult<StorageDevice> returnVal )
				{
		            currentDevice = returnVal.Result;
		            deviceSelectResult = (currentDevice == null ? IOResult.Failed_NoStorageDeviceSelected : IOResult.Succeeded);

		            // A forced request shows a message box and reopens the selector instead of
		            // finishing. Clearing handle lets the recursive call open a new selector while
		            // asyncData, with its registered callbacks, stays in place.
		            if( deviceSelectResult == IOResult.Failed_NoStorageDeviceSelected && forceAccept == true )
		            {
		                if( isGlobal == false )
		                {
		                    GuideHelper.BeginShowMessageBox( playerIdx, StorageDeviceRequired_Title, string.Format(StorageDeviceRequired_Message, (int)playerIdx + 1), new []{ StorageDeviceRequired_OkButton }, 0, MessageBoxIcon.None, null, null );
		                }
		                else
		                {
							// The global state has no player, so the message goes to the first
							// connected gamepad in index order, with its 1-based number in the
							// text, or to playerIdx when none is connected.
							bool isAnyonePresent = false;
							for( int i=0; i<4; i++ )
							{
						        if( GamePad.GetState(((PlayerIndex)i)).IsConnected )
						        {
									isAnyonePresent = true;
				                    GuideHelper.BeginShowMessageBox( (PlayerIndex)i, StorageDeviceRequired_Title, string.Format(StorageDeviceRequired_Message,i+1), new []{ StorageDeviceRequired_OkButton }, 0, MessageBoxIcon.None, null, null );
									break;
						        }
							}

							if( isAnyonePresent == false )
							{
				                GuideHelper.BeginShowMessageBox( playerIdx, StorageDeviceRequired_Title, string.Format(StorageDeviceRequired_Message, (int)playerIdx + 1), new []{ StorageDeviceRequired_OkButton }, 0, MessageBoxIcon.None, null, null );
							}
		                }

		                asyncData.handle = null;

		                ShowDeviceSelectionAsync(EndDeviceSelectionAsync, true);
						return;
		            }

					// call back any interested 
					var completedAsyncData = System.Threading.Interlocked.Exchange(ref asyncData, new AsyncData() );
					foreach(var callback_ in completedAsyncData.callbacks)
						callback_(returnVal);

					// Signalled after the callbacks, so a thread blocked in ShowDeviceSelection
					// resumes only once they have run.
					completedAsyncData.IsCompleted = true;
				};

				// Registered before the start check, so a caller joining a selection already in
				// progress is notified too.
				if( callback != null )
					asyncData.callbacks.Add( callback );

				if( asyncData.handle == null )
				{
		            currentDevice = null;
		            if (isGlobal)
		            {
		                asyncData.handle = Ixrero.GamerServices.GuideHelper.BeginShowStorageDeviceSelector(EndDeviceSelectionAsync, null);
					}
		            else
		            {
		                // A per-player selection needs a signed-in, non-guest player. Otherwise
		                // the callback just added is withdrawn and null is returned, leaving the
		                // failure in deviceSelectResult.
		                deviceSelectResult = StorageDeviceHelper.CanGetStorageDevice(playerIdx);
		                if( deviceSelectResult == IOResult.Succeeded )
		                    asyncData.handle = Ixrero.GamerServices.GuideHelper.BeginShowStorageDeviceSelector(playerIdx, EndDeviceSelectionAsync, null);
						else
						{
							asyncData.callbacks.Remove( callback );
		                    return asyncData.handle = null;
						}
					}
					return asyncData;
				}
				else
				{
					// the operation is currently in progress, so just return the existing handle
					return asyncData;
				}
			}
		}
		#endregion
	}
}
