/*
 * Backs the player page's asynchronous list loading and its video-view mouse handling through
 * small nested types that carry the page and the inputs each step needs. Series selection, channel
 * listing and live-list refresh each run as async state machines that park between awaits and
 * resume by their State value. The page's two cancellation fields are shared by these steps:
 * _magCancelToken covers list loads and _logoCancelToken covers logo downloads. A step cancels an
 * active token, waits 100 ms and then sets the field to null, while the live-refresh cancel
 * handler cancels both. The mouse handlers record the last move time and position, which a timer
 * reads to fade the bars and hide the cursor.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.Host.Types;
using belreren.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;

namespace belreren.Pages.VideoPlayer
{
	public partial class LocalPlayer : Page, INotifyPropertyChanged, IComponentConnector
	{
		private partial struct SeriesItemSelectedStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// Runs the series-selection steps in order, resuming by State. -1 starts fresh, 0
			/// resumes after the 100 ms pause that follows cancelling a running logo download, and
			/// 1 resumes after the series load task. Success and failure both end by dropping
			/// Scope, so it is not held once the task completes.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				LocalPlayer localPlayer = this.Player;
				try
				{
					if (num != 1)
					{
						if (num == 0)
						{
							TaskAwaiter awaiter = this.Awaiter;
							this.Awaiter = default(TaskAwaiter);
							num = (this.State = -1);
							awaiter.GetResult();
							localPlayer._logoCancelToken = null;
						}
						else
						{
							// Scope carries the selection arguments and the owning page into the
							// background loader and into the wait dialog's cancel handler.
							this.Scope = new SeriesLoadScope();
							this.Scope.owner = this.Player;
							this.Scope.mode = this.Mode;
							this.Scope.categoryId = this.CategoryId;
							this.Scope.seriesName = this.SeriesName;
							this.Scope.seriesId = this.SeriesId;
							// A logo download still running from an earlier list is cancelled
							// first. After a 100 ms pause the field is set to null, before the new
							// tokens are created further down.
							if (localPlayer._logoCancelToken != null && !localPlayer._logoCancelToken.IsCancellationRequested)
							{
								localPlayer._logoCancelToken.Cancel(false);
								TaskAwaiter awaiter = Task.Delay(100).GetAwaiter();
								if (!awaiter.IsCompleted)
								{
									this.State = (num = 0);
									this.Awaiter = awaiter;
									this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, LocalPlayer.SeriesItemSelectedStateMachine>(ref awaiter, ref this);
									return;
								}
								awaiter.GetResult();
								localPlayer._logoCancelToken = null;
							}
						}
						// Leftover search text is cleared before the series list is replaced.
						if (localPlayer.FilterText.Any())
						{
							localPlayer.SearchBoxClear();
						}
						// With no category id there is nothing to load: only _modeSeries is set to
						// 1, and the method completes without showing the wait page.
						if (this.Scope.categoryId.IsNullOrEmpty())
						{
							localPlayer._modeSeries = 1;
						}
						else
						{
							if (!this.Scope.seriesName.IsNullOrEmpty())
							{
								localPlayer.NotificationMessage = StringExtensions.StringConcat(new string[]
								{
									localPlayer._playerCategoryString,
									" ",
									this.Scope.seriesName
								});
							}
							// Fresh tokens are created: _magCancelToken is passed to the series
							// load started below, and _logoCancelToken is set up for logo work.
							// The wait dialog's cancel button is routed to Scope.OnCancelClick.
							localPlayer._magCancelToken = new CancellationTokenSource();
							localPlayer._logoCancelToken = new CancellationTokenSource();
							this.Scope.waitDialog = new PleaseWait();
							this.Scope.waitDialog.CancelClick += new RoutedEventHandler(this.Scope.OnCancelClick);
							localPlayer.AddPage(this.Scope.waitDialog);
							// Entries from the previous selection are removed before the
							// background load starts.
							localPlayer._seriesCollectionEntry.Clear();
							// The load runs on the thread pool under the load token. If that token
							// is already cancelled when Task.Run is called, the task ends
							// cancelled and GetResult rethrows, which reaches the catch and faults
							// this method's task.
							TaskAwaiter loadAwaiter = Task.Run(new Func<Task>(this.Scope.LoadSeriesAsync), localPlayer._magCancelToken.Token).GetAwaiter();
							if (!loadAwaiter.IsCompleted)
							{
								this.State = (num = 1);
								this.Awaiter = loadAwaiter;
								this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, LocalPlayer.SeriesItemSelectedStateMachine>(ref loadAwaiter, ref this);
								return;
							}
							loadAwaiter.GetResult();
						}
					}
					else
					{
						TaskAwaiter loadAwaiter = this.Awaiter;
						this.Awaiter = default(TaskAwaiter);
						num = (this.State = -1);
						loadAwaiter.GetResult();
					}
				}
				catch (Exception ex)
				{
					this.State = -2;
					this.Scope = null;
					this.Builder.SetException(ex);
					return;
				}
				this.State = -2;
				this.Scope = null;
				this.Builder.SetResult();
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
			{
				this.Builder.SetStateMachine(c);
			}

			/// <summary>
			/// -1 while running or before start, 0 and 1 while suspended at the two awaits above,
			/// -2 once finished.
			/// </summary>
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public LocalPlayer Player;

			/// <summary>
			/// Only copied into Scope.mode; nothing else in this struct reads it.
			/// </summary>
			public int Mode;

			public string CategoryId;

			public string SeriesName;

			public string SeriesId;

			private LocalPlayer.SeriesLoadScope Scope;

			/// <summary>
			/// One awaiter field serves both suspension points, since only one await is pending at
			/// a time.
			/// </summary>
			private TaskAwaiter Awaiter;
		}

		private sealed partial class ChannelLoadContext
		{
			public ChannelLoadContext()
			{
			}

			public LocalPlayer Player;

			/// <summary>
			/// Non-generic list whose items ForEachAsync treats as MagChannel in
			/// ChannelLoadStateMachine.
			/// </summary>
			public IList Channels;

			/// <summary>
			/// Runs on the UI thread through the dispatcher once channel adding has finished. It
			/// clears leftover search text, then returns keyboard focus to the player page.
			/// </summary>
			internal void ClearSearchAndFocus()
			{
				if (this.Player.FilterText.Any())
				{
					this.Player.SearchBoxClear();
				}
				this.Player.PlayerPage.Focus();
			}

			/// <summary>
			/// Starts FavoriteLogosStateMachine. The returned task completes at once when the
			/// favorites list is null or empty.
			/// </summary>
			[AsyncStateMachine(typeof(LocalPlayer.ChannelLoadContext.FavoriteLogosStateMachine))]
			internal Task DownloadFavoriteLogosAsync()
			{
				LocalPlayer.ChannelLoadContext.FavoriteLogosStateMachine machine = default(LocalPlayer.ChannelLoadContext.FavoriteLogosStateMachine);
				machine.Builder = AsyncTaskMethodBuilder.Create();
				machine.Context = this;
				machine.State = -1;
				machine.Builder.Start<LocalPlayer.ChannelLoadContext.FavoriteLogosStateMachine>(ref machine);
				return machine.Builder.Task;
			}

			/// <summary>
			/// Starts LogoDownloadStateMachine for one entry. Its shape matches the
			/// Func&lt;M3UEntry, CancellationToken, Task&gt; that ParallelForEachAsync takes in
			/// FavoriteLogosStateMachine.
			/// </summary>
			[AsyncStateMachine(typeof(LocalPlayer.ChannelLoadContext.LogoDownloadStateMachine))]
			internal Task DownloadLogoAsync(M3UEntry entry, CancellationToken token)
			{
				LocalPlayer.ChannelLoadContext.LogoDownloadStateMachine machine = default(LocalPlayer.ChannelLoadContext.LogoDownloadStateMachine);
				machine.Builder = AsyncTaskMethodBuilder.Create();
				machine.Context = this;
				machine.Entry = entry;
				machine.CancelToken = token;
				machine.State = -1;
				machine.Builder.Start<LocalPlayer.ChannelLoadContext.LogoDownloadStateMachine>(ref machine);
				return machine.Builder.Task;
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct ChannelLoadStateMachine : IAsyncStateMachine
			{
				/// <summary>
				/// Feeds Channels to ChannelHolder.AddChannelAsync through ForEachAsync, then
				/// clears search and focuses the page on the UI thread. After that, if logos are
				/// enabled, it downloads the favorites' logos. State 0 resumes after the channel
				/// loop, and state 1 resumes after the favorite-logo download.
				/// </summary>
				void IAsyncStateMachine.MoveNext()
				{
					int num = this.State;
					LocalPlayer.ChannelLoadContext context = this.Context;
					try
					{
						TaskAwaiter awaiter;
						// Starts true so that resuming at State 1, which skips the block below,
						// still enters the favorite-logo block. On a first pass it is overwritten
						// with IsLogoEnabled.
						bool updateLogos = true;
						if (num != 1)
						{
							if (num != 0)
							{
								// One holder serves every call from ForEachAsync, carrying the
								// configured logo size and the visibility rules. Example: with
								// logos enabled but a Playlist account, LogoVisibility is
								// Collapsed; it is Visible only when logos are enabled and the
								// account type is not Playlist.
								LocalPlayer.ChannelHolder holder = new LocalPlayer.ChannelHolder();
								holder.Context = context;
								holder.LogoSize = MainWindow.ConfigMng.Instance.LogoSize;
								holder.LogoVisibility = ((!context.Player.IsLogoEnabled || context.Player.AccountType == PortalType.Playlist) ? Visibility.Collapsed : Visibility.Visible);
								holder.HiddenState = Visibility.Visible;
								awaiter = context.Channels.ForEachAsync<MagChannel>(new Func<MagChannel, int, Task>(holder.AddChannelAsync), 1, default(CancellationToken)).GetAwaiter();
								if (!awaiter.IsCompleted)
								{
									this.State = (num = 0);
									this.Awaiter = awaiter;
									this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, LocalPlayer.ChannelLoadContext.ChannelLoadStateMachine>(ref awaiter, ref this);
									return;
								}
							}
							else
							{
								awaiter = this.Awaiter;
								this.Awaiter = default(TaskAwaiter);
								num = (this.State = -1);
							}
							awaiter.GetResult();
							DispatcherHelper.CheckBeginInvokeOnUI(new Action(context.ClearSearchAndFocus));
							updateLogos = context.Player.IsLogoEnabled;
						}
						if (updateLogos)
						{
							// Any exception from the favorite-logo download is swallowed here, so
							// it cannot fault the channel load.
							try
							{
								if (num != 1)
								{
									// The favorite-logo task is started through the dispatcher
									// helper at Background priority, and the task it returns is
									// awaited here.
									awaiter = DispatcherHelper.InvokeSynchronouslyOnUI<Task>(new Func<Task>(context.DownloadFavoriteLogosAsync), DispatcherPriority.Background).GetAwaiter();
									if (!awaiter.IsCompleted)
									{
										this.State = (num = 1);
										this.Awaiter = awaiter;
										this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, LocalPlayer.ChannelLoadContext.ChannelLoadStateMachine>(ref awaiter, ref this);
										return;
									}
								}
								else
								{
									awaiter = this.Awaiter;
									this.Awaiter = default(TaskAwaiter);
									num = (this.State = -1);
								}
								awaiter.GetResult();
							}
							catch
							{
							}
						}
					}
					catch (Exception exception)
					{
						this.State = -2;
						this.Builder.SetException(exception);
						return;
					}
					this.State = -2;
					this.Builder.SetResult();
				}

				[DebuggerHidden]
				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
				{
					this.Builder.SetStateMachine(c);
				}

				public int State;

				public AsyncTaskMethodBuilder Builder;

				public LocalPlayer.ChannelLoadContext Context;

				private TaskAwaiter Awaiter;
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct FavoriteLogosStateMachine : IAsyncStateMachine
			{
				/// <summary>
				/// Runs DownloadLogoAsync over the player's favorites through ParallelForEachAsync,
				/// with argument 2 and no cancellation token. ConfigureAwait(false) lets the
				/// continuation run off the UI context. A null or empty favorites list finishes at
				/// once.
				/// </summary>
				void IAsyncStateMachine.MoveNext()
				{
					int num = this.State;
					LocalPlayer.ChannelLoadContext context = this.Context;
					try
					{
						ConfiguredTaskAwaitable.ConfiguredTaskAwaiter configuredTaskAwaiter;
						if (num == 0)
						{
							configuredTaskAwaiter = this.Awaiter;
							this.Awaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
							num = (this.State = -1);
							configuredTaskAwaiter.GetResult();
						}
						else if (context.Player._favoriteCollectionEntry != null && context.Player._favoriteCollectionEntry.Count > 0)
						{
							configuredTaskAwaiter = context.Player._favoriteCollectionEntry.ParallelForEachAsync(new Func<M3UEntry, CancellationToken, Task>(context.DownloadLogoAsync), 2, default(CancellationToken)).ConfigureAwait(false).GetAwaiter();
							if (!configuredTaskAwaiter.IsCompleted)
							{
								this.State = (num = 0);
								this.Awaiter = configuredTaskAwaiter;
								this.Builder.AwaitUnsafeOnCompleted<ConfiguredTaskAwaitable.ConfiguredTaskAwaiter, LocalPlayer.ChannelLoadContext.FavoriteLogosStateMachine>(ref configuredTaskAwaiter, ref this);
								return;
							}
							configuredTaskAwaiter.GetResult();
						}
					}
					catch (Exception exception)
					{
						this.State = -2;
						this.Builder.SetException(exception);
						return;
					}
					this.State = -2;
					this.Builder.SetResult();
				}

				[DebuggerHidden]
				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
				{
					this.Builder.SetStateMachine(c);
				}

				public int State;

				public AsyncTaskMethodBuilder Builder;

				public LocalPlayer.ChannelLoadContext Context;

				private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter Awaiter;
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct LogoDownloadStateMachine : IAsyncStateMachine
			{
				/// <summary>
				/// Downloads one entry's logo using the player's user agent and the given token. A
				/// null image falls back to _notAvailableBitmapLogo, so a completed download always
				/// leaves a Logo set. An exception faults the task and leaves Logo unchanged.
				/// </summary>
				void IAsyncStateMachine.MoveNext()
				{
					int num = this.State;
					LocalPlayer.ChannelLoadContext context = this.Context;
					try
					{
						TaskAwaiter<ImageSource> awaiter;
						if (num != 0)
						{
							// DownloadingEntry holds the target entry across the await and is
							// cleared once its Logo is assigned.
							this.DownloadingEntry = this.Entry;
							awaiter = BitmapExtensions.DownloadRemoteImageAsync(this.Entry.LogoUrl, context.Player._stbUserAgent, this.CancelToken, 0).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								this.State = (num = 0);
								this.LogoAwaiter = awaiter;
								this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<ImageSource>, LocalPlayer.ChannelLoadContext.LogoDownloadStateMachine>(ref awaiter, ref this);
								return;
							}
						}
						else
						{
							awaiter = this.LogoAwaiter;
							this.LogoAwaiter = default(TaskAwaiter<ImageSource>);
							num = (this.State = -1);
						}
						ImageSource result = awaiter.GetResult();
						this.DownloadingEntry.Logo = result ?? context.Player._notAvailableBitmapLogo;
						this.DownloadingEntry = null;
					}
					catch (Exception exception)
					{
						this.State = -2;
						this.Builder.SetException(exception);
						return;
					}
					this.State = -2;
					this.Builder.SetResult();
				}

				[DebuggerHidden]
				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
				{
					this.Builder.SetStateMachine(c);
				}

				public int State;

				public AsyncTaskMethodBuilder Builder;

				public M3UEntry Entry;

				public LocalPlayer.ChannelLoadContext Context;

				public CancellationToken CancelToken;

				private M3UEntry DownloadingEntry;

				private TaskAwaiter<ImageSource> LogoAwaiter;
			}
		}

		private sealed partial class ChannelHolder
		{
			/// <summary>
			/// Packs the channel and its position into ChannelDispatchStateMachine and starts it.
			/// The signature matches the Func&lt;MagChannel, int, Task&gt; that ForEachAsync calls
			/// in ChannelLoadStateMachine.
			/// </summary>
			[AsyncStateMachine(typeof(LocalPlayer.ChannelHolder.ChannelDispatchStateMachine))]
			internal Task AddChannelAsync(MagChannel channel, int index)
			{
				LocalPlayer.ChannelHolder.ChannelDispatchStateMachine machine = default(LocalPlayer.ChannelHolder.ChannelDispatchStateMachine);
				machine.MethodBuilder = AsyncTaskMethodBuilder.Create();
				machine.Owner = this;
				machine.Channel = channel;
				machine.ChannelIndex = index;
				machine.State = -1;
				machine.MethodBuilder.Start<LocalPlayer.ChannelHolder.ChannelDispatchStateMachine>(ref machine);
				return machine.MethodBuilder.Task;
			}
		}

		private sealed class CategoryEntryContext
		{
			public CategoryEntryContext()
			{
			}

			/// <summary>
			/// Appends one category row to the VOD collection. Url, LogoUrl, Series, StreamType and
			/// Description stay null, and the shared folder bitmap stands in for a logo. The
			/// category id is stored as text in Id, while size and visibility come from the owning
			/// CategoryLoader.
			/// </summary>
			internal void AddCategoryEntry()
			{
				this.Owner.Player._vodCollectionEntry.Add(new M3UEntry
				{
					Index = this.Index,
					Title = this.Category.category_name,
					Url = null,
					LogoUrl = null,
					LogoSize = this.Owner.ItemSize,
					Logo = this.Owner.Player._fileFolderBitmapLogo,
					LogoVisible = this.Owner.PanelVisibility,
					Id = this.Category.category_id.ToString(),
					Series = null,
					StreamType = null,
					Description = null,
					UseHttpTmpLink = 0,
					UrlType = UrlTypeEnum.Vod
				});
			}

			public int Index;

			public XtreamCategory Category;

			public LocalPlayer.CategoryLoader Owner;
		}

		private sealed class VideoViewHandlers
		{
			public VideoViewHandlers()
			{
			}

			/// <summary>
			/// A left double click toggles fullscreen and returns, so it never starts a window
			/// drag. A single left click queues the playlist hide when the playlist is shown and
			/// autohide is configured. Outside fullscreen, it also records the screen position and
			/// drags the main window from it.
			/// </summary>
			internal void HandleMouseDown(object sender, MouseStateEventArgs e)
			{
				if (e.Button == MouseButton.Left)
				{
					if (e.ClickCount == 2)
					{
						this.Player.ToggleFullscreen();
						return;
					}
					if (this.Player.TogglePlaylist && MainWindow.ConfigMng.Instance.AutohidePlaylist)
					{
						DispatcherHelper.CheckBeginInvokeOnUI(new Action(this.HidePlaylistDeferred));
					}
					if (this.Player._screenState != (int)MainWindow.ContentStateKind.Fullscreen)
					{
						this.Player._lastMousePosition = this.Player.PointToScreen(e.Position);
						SysCommands.CaptionDragMove((Window)MainWindow.Instance, this.Player._lastMousePosition);
					}
				}
			}

			/// <summary>
			/// Uses the Sender stored on this object, because the queued dispatcher action takes no
			/// arguments.
			/// </summary>
			internal void HidePlaylistDeferred()
			{
				this.Player.HidePlaylist_Click(this.Sender, new RoutedEventArgs());
			}

			/// <summary>
			/// Only the right button opens the menu, and opening is queued on the UI dispatcher.
			/// </summary>
			internal void HandleRightClick(object sender, MouseStateEventArgs e)
			{
				if (e.Button == MouseButton.Right)
				{
					DispatcherHelper.CheckBeginInvokeOnUI(new Action(this.OpenLocalPlayerMenu));
				}
			}

			/// <summary>
			/// Mouse-point placement with zero offsets puts the menu at the pointer over the video
			/// view.
			/// </summary>
			internal void OpenLocalPlayerMenu()
			{
				this.Player.LocalPlayerMenu.PlacementTarget = this.Player.Videoview;
				this.Player.LocalPlayerMenu.Placement = PlacementMode.MousePoint;
				this.Player.LocalPlayerMenu.HorizontalOffset = 0.0;
				this.Player.LocalPlayerMenu.VerticalOffset = 0.0;
				this.Player.LocalPlayerMenu.IsOpen = true;
			}

			/// <summary>
			/// Counts as activity only when the screen position changed beyond AboutEquals
			/// tolerance, so repeated events at one point do not keep the controls awake. The
			/// position is stored either way, and the idle timer restarts if it had stopped.
			/// </summary>
			internal void HandleMouseMove(object sender, MouseStateEventArgs e)
			{
				Point point = this.Player.PointToScreen(e.Position);
				if (!point.X.AboutEquals(this.Player._lastMousePosition.X) || !point.Y.AboutEquals(this.Player._lastMousePosition.Y))
				{
					this.Player._lastMouseMoveTime = UnixtimeExtensions.UtcNow;
				}
				this.Player._lastMousePosition = point;
				if (!this.Player._mouseMoveTimer.IsEnabled)
				{
					this.Player._mouseMoveTimer.Start();
				}
			}

			/// <summary>
			/// Backdates the last move by 10 s, so the next tick of UpdateControlsVisibility sees
			/// 10000 ms of idle, past its 2000 ms limit. It then hides the controls unless the
			/// pointer is over a panel or the menu is open. Errors in the time arithmetic are
			/// ignored, and the timer starts either way.
			/// </summary>
			internal void ResetMouseIdleTimer(object sender, EventArgs e)
			{
				try
				{
					this.Player._lastMouseMoveTime = UnixtimeExtensions.UtcNow.Subtract(TimeSpan.FromSeconds(10.0));
				}
				catch
				{
				}
				this.Player._mouseMoveTimer.Start();
			}

			/// <summary>
			/// Timer tick. The controls hide only after 2000 ms without movement, while the pointer
			/// is over none of the panels and the menu is closed. Example: last move 2.5 s ago with
			/// the pointer over the video: the bars fade, the list button slides 40 units right and
			/// the timer stops. When the fade completes, the button collapses and the cursor hides.
			/// Exceptions are swallowed.
			/// </summary>
			internal void UpdateControlsVisibility(object sender, EventArgs e)
			{
				try
				{
					if (UnixtimeExtensions.UtcNow.Subtract(this.Player._lastMouseMoveTime).TotalMilliseconds >= 2000.0 && !this.Player.RightPanel.IsMouseOver && !this.Player.BottomBar.IsMouseOver && !this.Player.TopBar.IsMouseOver && !this.Player.LocalPlayerMenu.IsOpen && !this.Player.BorderShowList.IsMouseOver)
					{
						if (!this.Player.BottomBar.Opacity.AboutEquals(0.0))
						{
							// Each fade gets its own clone, so the Completed handler added here
							// never accumulates on the shared storyboard field.
							Storyboard storyboard = this.Player._sbOpacityDown.Clone();
							storyboard.Completed += new EventHandler(this.HideListButtonAndCursor);
							storyboard.Begin(this.Player.TopBar);
							storyboard.Begin(this.Player.BottomBar);
							storyboard.Begin(this.Player.BorderShowList);
							ThicknessAnimation thicknessAnimation = new ThicknessAnimation(new Thickness(0.0, 0.0, -40.0, 0.0), this.Player._thicknessDuration);
							this.Player.BorderShowList.BeginAnimation(FrameworkElement.MarginProperty, thicknessAnimation);
							this.Player._mouseMoveTimer.Stop();
						}
						else
						{
							this.Player.Videoview.HideCursor();
							this.Player._mouseMoveTimer.Stop();
						}
					}
					else if (!this.Player.BottomBar.Opacity.AboutEquals(1.0))
					{
						Storyboard storyboard2 = this.Player._sbOpacityUp.Clone();
						storyboard2.Begin(this.Player.TopBar);
						storyboard2.Begin(this.Player.BottomBar);
						if (this.Player.RightPanel.Visibility != Visibility.Visible)
						{
							Storyboard storyboard3 = this.Player._sbOpacityUpRightArrow.Clone();
							this.Player.BorderShowList.Visibility = Visibility.Visible;
							storyboard3.Begin(this.Player.BorderShowList);
							ThicknessAnimation thicknessAnimation2 = new ThicknessAnimation(new Thickness(0.0), this.Player._thicknessDuration);
							this.Player.BorderShowList.BeginAnimation(FrameworkElement.MarginProperty, thicknessAnimation2);
						}
					}
				}
				catch
				{
				}
			}

			internal void HideListButtonAndCursor(object sender, EventArgs e)
			{
				this.Player.BorderShowList.Visibility = Visibility.Collapsed;
				this.Player.Videoview.HideCursor();
			}

			/// <summary>
			/// Copies the local wall-clock hour, minute and second into the digital clock.
			/// </summary>
			internal void UpdateClock(object sender, EventArgs e)
			{
				DateTime now = DateTime.Now;
				this.Player.DigClock.Hours = now.Hour;
				this.Player.DigClock.Minutes = now.Minute;
				this.Player.DigClock.Seconds = now.Second;
			}

			internal void HandleFileDrop(object sender, MouseDragDropEventArgs e)
			{
				this.Player.DropFiles(e.Files);
			}

			public LocalPlayer Player;

			/// <summary>
			/// The sender handed to HidePlaylist_Click by HidePlaylistDeferred.
			/// </summary>
			public object Sender;
		}

		private sealed class LiveRefreshContext
		{
			public LiveRefreshContext()
			{
			}

			/// <summary>
			/// Cancels the load and logo tokens if they exist and are not already cancelled, then
			/// closes the wait page on the UI dispatcher.
			/// </summary>
			internal void OnCancelClick(object sender, RoutedEventArgs e)
			{
				if (this.Player._magCancelToken != null && !this.Player._magCancelToken.IsCancellationRequested)
				{
					this.Player._magCancelToken.Cancel(false);
				}
				if (this.Player._logoCancelToken != null && !this.Player._logoCancelToken.IsCancellationRequested)
				{
					this.Player._logoCancelToken.Cancel(false);
				}
				DispatcherHelper.CheckBeginInvokeOnUI(new Action(this.CloseWaitPage));
			}

			/// <summary>
			/// Stops the wait page's arc animation before removing the page.
			/// </summary>
			internal void CloseWaitPage()
			{
				this.PleaseWaitPage.IsArcsActive = false;
				this.Player.RemovePage();
			}

			[AsyncStateMachine(typeof(LocalPlayer.LiveRefreshContext.PlaylistLoadStateMachine))]
			internal Task LoadPlaylistAsync()
			{
				LocalPlayer.LiveRefreshContext.PlaylistLoadStateMachine machine = default(LocalPlayer.LiveRefreshContext.PlaylistLoadStateMachine);
				machine.Builder = AsyncTaskMethodBuilder.Create();
				machine.Context = this;
				machine.State = -1;
				machine.Builder.Start<LocalPlayer.LiveRefreshContext.PlaylistLoadStateMachine>(ref machine);
				return machine.Builder.Task;
			}

			/// <summary>
			/// IsFavorite is true only when FavoriteChecked is set and some favorite passes
			/// FavoriteContext.MatchesTitle. Because &amp;&amp; short-circuits, the favorites list
			/// is not scanned when FavoriteChecked is false.
			/// </summary>
			internal void UpdateFavoriteFlag(M3UEntry entry)
			{
				LocalPlayer.FavoriteContext favoriteContext = new LocalPlayer.FavoriteContext();
				favoriteContext.entry = entry;
				favoriteContext.entry.FavoriteVisibility = this.FavoriteVisibility;
				favoriteContext.entry.IsFavorite = (this.FavoriteChecked && AsyncEnumerableExtensions.AnyEnumerable<M3UEntry>(this.Player._favoriteCollectionEntry, new Func<M3UEntry, bool>(favoriteContext.MatchesTitle)));
			}

			public LocalPlayer Player;

			public PleaseWait PleaseWaitPage;

			/// <summary>
			/// Looked up in _liveDict for cached entries, and compared with
			/// Strings.AllCategoriesKey to choose between the all-channels request and the
			/// per-category request.
			/// </summary>
			public string ChannelKey;

			public Visibility FavoriteVisibility;

			public bool FavoriteChecked;

			[StructLayout(LayoutKind.Auto)]
			internal struct PlaylistLoadStateMachine : IAsyncStateMachine
			{
				/// <summary>
				/// States: -1 is the start, 0 resumes the 50 ms pause after reusing cached entries,
				/// and 1 to 4 resume one of the four playlist requests. 5 resumes
				/// RefreshLiveListAsync, 6 the 100 ms pause after cancelling the load token, 7
				/// UpdateLogo, and 8 the pause after cancelling the logo token. The order is fixed:
				/// playlist, refresh, retire the load token, then logos or retire the logo token.
				/// </summary>
				void IAsyncStateMachine.MoveNext()
				{
					int num = this.State;
					LocalPlayer.LiveRefreshContext context = this.Context;
					try
					{
						TaskAwaiter awaiter;
						// States -1 through 5 still need the playlist or the refresh; states 6 to
						// 8 skip to their own resume points below.
						if (num <= 5)
						{
							if (num == 5)
							{
								awaiter = this.TakeTaskAwaiter();
							}
							else
							{
								if (this.LoadPlaylistData(num, context))
								{
									return;
								}
								// The refresh is started through the dispatcher at Send priority
								// and its task awaited. num is then reset to -1 so the token
								// handling below runs as on a first pass.
								awaiter = DispatcherHelper.InvokeSynchronouslyOnUI<Task>(new Func<Task>(this.Refresher.RefreshLiveListAsync), DispatcherPriority.Send).GetAwaiter();
								if (!awaiter.IsCompleted)
								{
									this.AwaitTask(5, ref awaiter);
									return;
								}
							}
							awaiter.GetResult();
							num = -1;
						}
						if (num == 6)
						{
							awaiter = this.TakeTaskAwaiter();
							awaiter.GetResult();
							context.Player._magCancelToken = null;
							num = -1;
						}
						else if (num < 6 && context.Player._magCancelToken != null && !context.Player._magCancelToken.IsCancellationRequested)
						{
							context.Player._magCancelToken.Cancel(false);
							awaiter = Task.Delay(100).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								this.AwaitTask(6, ref awaiter);
								return;
							}
							awaiter.GetResult();
							context.Player._magCancelToken = null;
						}
						if (num == 7)
						{
							awaiter = this.TakeTaskAwaiter();
							awaiter.GetResult();
						}
						else if (num == 8)
						{
							awaiter = this.TakeTaskAwaiter();
							awaiter.GetResult();
							context.Player._logoCancelToken = null;
						}
						else if (context.Player.IsLogoEnabled && context.Player._logoCancelToken != null && !context.Player._logoCancelToken.IsCancellationRequested)
						{
							awaiter = context.Player.UpdateLogo(UrlTypeEnum.Live, context.Player._logoCancelToken.Token).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								this.AwaitTask(7, ref awaiter);
								return;
							}
							awaiter.GetResult();
						}
						else if (context.Player._logoCancelToken != null)
						{
							if (!context.Player._logoCancelToken.IsCancellationRequested)
							{
								context.Player._logoCancelToken.Cancel(false);
								awaiter = Task.Delay(100).GetAwaiter();
								if (!awaiter.IsCompleted)
								{
									this.AwaitTask(8, ref awaiter);
									return;
								}
								awaiter.GetResult();
							}
							context.Player._logoCancelToken = null;
						}
					}
					catch (Exception exception)
					{
						this.State = -2;
						this.Refresher = null;
						this.Builder.SetException(exception);
						return;
					}
					this.State = -2;
					this.Refresher = null;
					this.Builder.SetResult();
				}

				/// <summary>
				/// Returns true when the machine has suspended and MoveNext must return, and false
				/// once Refresher.Playlist is set. A non-empty cached list for the key is wrapped
				/// as PlaylistData without a request. Otherwise Mac accounts use PortalClient and
				/// others use XtreamPortalClient. Example: a Mac account with the all-categories
				/// key suspends in state 1 and stores the result on resume.
				/// </summary>
				private bool LoadPlaylistData(int num, LocalPlayer.LiveRefreshContext context)
				{
					TaskAwaiter<PlaylistData> playlistAwaiter;
					switch (num)
					{
					case 0:
					{
						TaskAwaiter awaiter = this.TakeTaskAwaiter();
						awaiter.GetResult();
						return false;
					}
					case 1:
					case 2:
					case 3:
					case 4:
						playlistAwaiter = this.PlaylistAwaiter;
						this.PlaylistAwaiter = default(TaskAwaiter<PlaylistData>);
						this.State = -1;
						break;
					default:
					{
						this.Refresher = new LocalPlayer.LiveListRefresher();
						this.Refresher.Owner = context;
						// A null or empty cached list counts as a miss and leads to a request.
						if (context.Player._liveDict.TryGetValue(context.ChannelKey, out this.Refresher.PreviousEntries) && this.Refresher.PreviousEntries != null && this.Refresher.PreviousEntries.Count > 0)
						{
							this.Refresher.Playlist = new PlaylistData(null, this.Refresher.PreviousEntries, null, null, null, context.Player.AccountType, null);
							TaskAwaiter delayAwaiter = Task.Delay(50).GetAwaiter();
							if (!delayAwaiter.IsCompleted)
							{
								this.AwaitTask(0, ref delayAwaiter);
								return true;
							}
							delayAwaiter.GetResult();
							return false;
						}
						int nextState;
						if (context.Player.AccountType == PortalType.Mac)
						{
							if (context.ChannelKey == Strings.AllCategoriesKey)
							{
								playlistAwaiter = PortalClient.GetInstance().LoadAllChannelsAsync(context.ChannelKey, context.Player._magCancelToken.Token).GetAwaiter();
								nextState = 1;
							}
							else
							{
								playlistAwaiter = PortalClient.GetInstance().LoadGenreChannelsAsync(context.ChannelKey, context.Player._magCancelToken.Token).GetAwaiter();
								nextState = 2;
							}
						}
						else if (context.ChannelKey == Strings.AllCategoriesKey)
						{
							playlistAwaiter = XtreamPortalClient.GetInstance().LoadLivePlaylistAsync(null, context.Player._magCancelToken.Token).GetAwaiter();
							nextState = 3;
						}
						else
						{
							playlistAwaiter = XtreamPortalClient.GetInstance().LoadLivePlaylistAsync(context.ChannelKey, context.Player._magCancelToken.Token).GetAwaiter();
							nextState = 4;
						}
						if (!playlistAwaiter.IsCompleted)
						{
							this.State = nextState;
							this.PlaylistAwaiter = playlistAwaiter;
							this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<PlaylistData>, LocalPlayer.LiveRefreshContext.PlaylistLoadStateMachine>(ref playlistAwaiter, ref this);
							return true;
						}
						break;
					}
					}
					this.Refresher.Playlist = playlistAwaiter.GetResult();
					return false;
				}

				/// <summary>
				/// Records the resume state and awaiter and registers this machine for resumption;
				/// callers return right after.
				/// </summary>
				private void AwaitTask(int state, ref TaskAwaiter awaiter)
				{
					this.State = state;
					this.TaskAwaiter = awaiter;
					this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter, LocalPlayer.LiveRefreshContext.PlaylistLoadStateMachine>(ref awaiter, ref this);
				}

				/// <summary>
				/// Takes the saved awaiter, clears the field so it holds no finished task, and
				/// marks the machine running again.
				/// </summary>
				private TaskAwaiter TakeTaskAwaiter()
				{
					TaskAwaiter awaiter = this.TaskAwaiter;
					this.TaskAwaiter = default(TaskAwaiter);
					this.State = -1;
					return awaiter;
				}

				[DebuggerHidden]
				void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
				{
					this.Builder.SetStateMachine(c);
				}

				public int State;

				public AsyncTaskMethodBuilder Builder;

				public LocalPlayer.LiveRefreshContext Context;

				/// <summary>
				/// Created on the first step and used by the refresh; cleared when the method ends
				/// either way.
				/// </summary>
				private LocalPlayer.LiveListRefresher Refresher;

				private TaskAwaiter TaskAwaiter;

				private TaskAwaiter<PlaylistData> PlaylistAwaiter;
			}
		}

		private sealed partial class LogoLoaders
		{
			public LogoLoaders()
			{
			}

			public LocalPlayer Player;

			public CancellationToken CancelToken;
		}
	}
}
