/*
 * Plays a video stream through one or more remote video engines, one for each server endpoint
 * listed for the stream number. A background thread started by the constructor waits until the
 * reader state lists endpoints for that stream. It then builds an engine and a WCF channel per
 * endpoint and starts a one-minute ping timer. PrepareOpen picks which engine shows a file and,
 * when there are several engines, loads the next file of the stream on another engine ahead of
 * time. A stream error, a failed ping or a failed single-engine open disposes and recreates every
 * engine on the same endpoints, with _endpointSources serving as both the shared list and the
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Selectors;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Logics;
using Toolbox.FFWrapperCLI;
using Toolbox.VideoControl;
using Toolbox.VideoService;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Video;
using log4net;

namespace ralvaTra.Signum.ViewModels
{
	public class FenmerioVideoPlayViewModel : VideoPlayViewModel
	{
		private List<VideoEngineWrapper> _endpointSources;
		/// <summary>
		/// Files of this stream sorted by start time, filled by the setup thread; PrepareOpen uses
		/// this order to find the file after the one being opened.
		/// </summary>
		private IList<VideoFile> _videoFilesInStream;
		private Random _random;
		private Timer _pingTimer;
		/// <summary>
		/// Loop guard for the setup thread: raised to 1 when the thread starts; the loop ends once
		/// it drops to 0, either after a successful pass or because Dispose decremented it first.
		/// </summary>
		private int _running;

		protected override ILog _Logger
		{
			get { return _logger; }
		}
		public event EventHandler MediaEnded;
		private string _dns = string.Empty;

		public FenmerioVideoPlayViewModel(ReaderStateManager state, PatientStateManager proxy, ushort streamNo) : base(state, proxy, streamNo)
		{
			_random = new Random((int)DateTime.Now.Ticks);
			_endpointSources = new List<VideoEngineWrapper>();

			// Setup runs on its own thread because it may wait in one-second steps until the
			// endpoints for this stream appear.
			new Thread(() => _StartVideoEngineThread(streamNo)).Start();
		}

		private void _StartVideoEngineThread(ushort streamNo)
		{
			Interlocked.Increment(ref _running);

			// Exchanging the field with its own value serves as an atomic read; a pass that throws
			// leaves the guard above 0, so the loop retries a second later.
			while ((Interlocked.Exchange(ref _running, _running)) > 0)
			{
				try
				{
					var readerStateManager = State as ReaderStateManager;

					if (readerStateManager.VideoEndpointsHelper == null)
					{
						_Logger.Debug("No video found... yet.");
						Thread.Sleep(1000);
						continue;
					}

					if (readerStateManager.VideoEndpointsHelper.Endpoints.Count == 0)
					{
						_Logger.Debug("No video endpoints found... yet.");
						Thread.Sleep(1000);
						continue;
					}

					if (readerStateManager.VideoEndpointsHelper.Endpoints.ContainsKey(streamNo) == false)
					{
						_Logger.Debug("This video endpoint not found... yet.");
						Thread.Sleep(1000);
						continue;
					}

					var endpoints = readerStateManager.VideoEndpointsHelper.Endpoints[streamNo];
					_videoFilesInStream = readerStateManager.VideoSyncInfo.VideoFiles.Where(v => v.StreamNo == streamNo).OrderBy(d => d.FENVEZAStart).ToArray();
					// Forces absolute video paths process-wide before any engine is created. Where the
					// settings cannot be made writable the failure is only logged, so the engines are
					// still created.
					try
					{
						typeof(System.Collections.Specialized.NameObjectCollectionBase)
							.GetField("_readOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
							.SetValue(ConfigurationManager.AppSettings, false);
						ConfigurationManager.AppSettings["UseAbsoluteVideoPath"] = "true";
					}
					catch (Exception ex)
					{
						_logger.Warn("Could not force absolute video paths.", ex);
					}
					// _SetChannel reads this DNS identity for every endpoint address, so it must
					// be set before the engines below are created.
					_dns = readerStateManager.VideoEndpointsHelper.DnsIdentity;

					// An endpoint that fails to bind is logged and skipped while the others are
					// still tried, so the list may end up with fewer engines than endpoints.
					foreach (var endpoint in endpoints)
					{
						try
						{
							_CreateEngine(endpoint);
						}
						catch (Exception ex)
						{
							_Logger.Error("Failed to bind to video source: " + endpoint, ex);
						}
					}

					_logger.InfoFormat("{0} video engines available", _endpointSources.Count);

					// No ping timer starts if no engine was created; otherwise the first ping
					// comes after one second and then one every minute.
					if (_endpointSources != null && _endpointSources.Count > 0)
					{
						_pingTimer = new Timer(_Ping, null, 1000, 60000);
					}

					// Reached only when the pass finishes without throwing, which ends the loop
					// even if no engine could be created.
					Interlocked.Decrement(ref _running);
				}
				catch (Exception e)
				{
					_logger.Error(e);
					Thread.Sleep(1000);
				}
			}
		}

		/// <summary>
		/// Wires a new FF wrapper to a RemotePlay and a VideoEngine; _DisposeEngine removes the
		/// callback and the error handler registered here.
		/// </summary>
		private VideoEngineWrapper _PrepareEngine()
		{
			var wrapper = new FFRemoteWrapper("Review.FF");
			wrapper.RegisterFFEventCallback(_FFEngineCallbackHandler);
			
			var remote = new RemotePlay(wrapper);
			remote.VideoStreamError += _RemoteClientVideoStreamError;
			var engine = new VideoEngine(wrapper, remote);

			return new VideoEngineWrapper
			{
				Wrapper = wrapper,
				Engine = engine,
				Remote = remote,
			};
		}

		/// <summary>
		/// A stream error on any one engine rebuilds all of the engines, not just the one that
		/// raised it.
		/// </summary>
		private void _RemoteClientVideoStreamError(object sender, VideoStreamErrorEventArgs e)
		{
			_logger.Error("_RemoteClientVideoStreamError", e.Exception);
			_RebuildEngine();
		}

		private void _SetChannel(VideoEngineWrapper video)
		{
			var endpoint = video.EndPoint;
			const string AddressHeaderName = "UniqueEndpointId";
			const string AddressHeaderNamespace = "http://ieeg.fenmerio.com";
			// Attaches the endpoint's UniqueId as an address header on every message sent through
			// this channel.
			var header = AddressHeader.CreateAddressHeader(AddressHeaderName, AddressHeaderNamespace, endpoint.UniqueId);
			video.ServerVideoPath = State.VideoSyncInfo.ServerVideoPath;
			
			var bindingsFactory = new BindingsFactory(endpoint.Uri.Scheme, true, false);
			var binding = bindingsFactory.CreateVideoSourceBinding();

			var epa = new EndpointAddress(
				bindingsFactory.CreateVideoSourceEndpointUri(
					endpoint.Uri.Port,
					endpoint.Uri.Host, IsPreview, IsRecorder),
				new DnsEndpointIdentity(_dns), header);

			var factory = new ChannelFactory<IVideoPlayService>(binding, epa);

			// For every scheme other than named pipes, a new random user name with an empty
			// password is set, and the service certificate is checked by
			// FenmerioClientCertificateValidator.
			if (endpoint.Uri.Scheme != "net.pipe")
			{
				factory.Credentials.UserName.UserName = Guid.NewGuid().ToString();
				factory.Credentials.UserName.Password = string.Empty;
				factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
				factory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new FenmerioClientCertificateValidator();
				// Removing the handler before adding it keeps a single copy on the process-wide
				// callback, however many channels are built.
				ServicePointManager.ServerCertificateValidationCallback -= _ValidateServerCertificate;
				ServicePointManager.ServerCertificateValidationCallback += _ValidateServerCertificate;
			}

			video.Engine.SetChannel(factory.CreateChannel());
		}

		/// <summary>
		/// Accepts a certificate with no policy errors. Otherwise a null certificate is refused,
		/// and any other certificate is accepted only if
		/// FenmerioClientCertificateValidator.Validate does not throw.
		/// </summary>
		private static bool _ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslerror)
		{
			if (sslerror == SslPolicyErrors.None)
			{
				return true;
			}
			if (cert == null)
			{
				return false;
			}
			try
			{
				new FenmerioClientCertificateValidator().Validate(new X509Certificate2(cert));
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		

		public override void Dispose()
		{
			// If the setup thread is still waiting, this stops it at its next loop check. The
			// timer is then disposed before the engines, so no further ping is scheduled.
			Interlocked.Decrement(ref _running);

			if (_pingTimer != null)
			{
				_pingTimer.Dispose();
				_pingTimer = null;
			}

			Stop();
			_DisposeEngine();
			
			base.Dispose();
		}

		/// <summary>
		/// Each teardown step has its own empty catch, so one failing step does not stop the rest
		/// for that engine or for the others. Afterwards the list is empty and CurrentEngine is
		/// null.
		/// </summary>
		protected void _DisposeEngine()
		{
			lock (_endpointSources)
			{
				_logger.Info("_DisposeEngine");
				foreach (var engine in _endpointSources)
				{
					try
					{
						if (engine.Engine != null)
						{
							engine.Engine.Stop();
						}
					}
					catch
					{ }
					try
					{
						if (engine.Engine != null)
						{
							engine.Engine.Dispose();
						}
					}
					catch
					{ }
					try
					{
						if (engine.Remote != null)
						{
							engine.Remote.VideoStreamError -= _RemoteClientVideoStreamError;
						}
					}
					catch
					{ }
					try
					{
						if (engine.Wrapper != null)
						{
							engine.Wrapper.UnRegisterFFEventCallback(_FFEngineCallbackHandler);
							engine.Wrapper.Dispose();
						}
					}
					catch
					{ }

					engine.Engine = null;
					engine.Remote = null;
					engine.Wrapper = null;
				}
				_endpointSources.Clear();
				CurrentEngine = null;
			}
		}
		private void _CreateEngine(ExtendedUri endpoint)
		{
			lock (_endpointSources)
			{
				var engine = _PrepareEngine();
				engine.EndPoint = endpoint;
				_SetChannel(engine);
				// An engine that is not ready once its channel is set is logged and dropped, never
				// added to the list.
				if (engine.Engine.IsReady() == false)
				{
					_Logger.Error("S-g failed during initialization of VideoEngine");
					return;
				}
				engine.Engine.SetOptimizeSeek(true);
				_endpointSources.Add(engine);
			}
		}

		/// <summary>
		/// Recreates every engine on the same endpoints. Monitor locks are reentrant, so the nested
		/// locks in _DisposeEngine and _CreateEngine do not block here.
		/// </summary>
		private void _RebuildEngine()
		{
			lock (_endpointSources)
			{
				_pingTimer.Change(Timeout.Infinite, Timeout.Infinite);
				// The endpoints are copied first because _DisposeEngine clears the list they come
				// from.
				var endpoints = _endpointSources.Select(e => e.EndPoint).ToList();
				_DisposeEngine();

				if (_player != null)
				{
					_player.CurrentUrl = string.Empty;
				}

				for (var i = 0; i < endpoints.Count; ++i)
				{
					_CreateEngine(endpoints[i]);
				}

				// With exactly one engine it becomes current again; with several, CurrentEngine
				// stays null until the next PrepareOpen.
				if (_endpointSources.Count == 1)
				{
					var currentSource = _endpointSources.First();
					CurrentEngine = currentSource;
				}
				_pingTimer.Change(60000, 60000);
			}
		}

	
		/// <summary>
		/// Open a given url, logic determines which source should open this url
		/// when more than one source are available.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public bool PrepareOpen(string url)
		{
			// Only the file-name part of url is compared with the wrappers' FileName and with the
			// stream's file list.
			var file = Path.GetFileName(url);
			List<VideoEngineWrapper> sources;
			lock (_endpointSources)
			{
				// Works on a copy, so a rebuild can replace the list while this method runs.
				sources = _endpointSources.ToList();
			}

			if (sources.Count == 0)
			{
				return false;
			}

			if (sources.Count == 1)
			{
				var source = sources.First();

				var opened = false;
				try
				{
					// The first attempt passes throwExp true so that a failure reaches the catch.
					// The catch rebuilds the engines and retries once on the new first engine
					// without throwing.
					opened = _AssignUrlToSource(source, url, true);
				}
				catch(Exception ex)
				{
					_logger.Error(ex);
					_RebuildEngine();

					lock (_endpointSources)
					{
						sources = _endpointSources.ToList();
					}

					if (sources.Count > 0)
					{
						source = sources.First();
						opened = _AssignUrlToSource(source, url);
					}
				}

				// Clearing first means listeners see two property changes, even when the same
				// wrapper is assigned again.
				CurrentEngine = null;
				CurrentEngine = source;

				return opened;
			}
			else
			{
				// With several engines, one shows the current file and another preloads the next
				// one. Example: files A, B, C, two engines, open B: reuse the engine holding B,
				// else pick at random one not holding C; if none holds C, it goes on an engine
				// other than B's.
				var currentSource = sources.SingleOrDefault(s => s.FileName == file);
				VideoEngineWrapper nextSource = null;

				var currentFile = _videoFilesInStream.SingleOrDefault(s => s.VideoFileName.Equals(file, System.StringComparison.InvariantCultureIgnoreCase));
				var currentIndex = _videoFilesInStream.IndexOf(currentFile);

				VideoFile nextFile = null;
				// If the file is not in the stream, IndexOf gives -1, so the first file of the
				// stream is taken as the next one; the last file has no next file.
				if (currentIndex < _videoFilesInStream.Count - 1)
				{
					nextFile = _videoFilesInStream[currentIndex + 1];
					nextSource = sources != null ? sources.SingleOrDefault(s => s.FileName == nextFile.VideoFileName) : null;
				}

				if (currentSource == null)
				{
					var availableSources = sources.Where(f => f != nextSource);
					currentSource = _GetRandomElement(availableSources);

					// Unlike the single-engine path, only the file name is passed here, not the
					// whole url.
					_AssignUrlToSource(currentSource, file);
				}

				if (nextSource == null && nextFile != null)
				{
					var availableSources = sources.Where(f => f != currentSource);
					nextSource = _GetRandomElement(availableSources);

					_AssignUrlToSource(nextSource, nextFile.VideoFileName);
				}

				CurrentEngine = currentSource;
			}

			return true;
		}

		/// <summary>
		/// Starts to play a content given by 'videoFileUrl' from time 'position' (or
		/// current position if 'position' == null).
		/// </summary>
		/// <param name="videoFileUrl"></param>
		/// <param name="position"></param>
		public override void Play(string videoFileUrl, TimeSpan? position = null)
		{
			// Without a player nothing happens; otherwise the current engine's image-feed position
			// is cleared before playback starts at position.
			if (_player == null)
			{
				return;
			}

			if (_currentEngine != null && _currentEngine.Engine != null && _currentEngine.Engine.VideoImageFeed != null)
			{
				_currentEngine.Engine.VideoImageFeed.ClearPosition();
			}

			_player.Play(videoFileUrl, position);
		}

		/// <summary>
		/// Returns null for an empty sequence, which _AssignUrlToSource treats as no source.
		/// Otherwise it picks a random element; for three wrappers, Next(3) gives index 0, 1 or 2.
		/// </summary>
		private VideoEngineWrapper _GetRandomElement(IEnumerable<VideoEngineWrapper> availableWrappers)
		{
			if (availableWrappers.Count() == 0)
			{
				return null;
			}
			return availableWrappers.ElementAt(_random.Next(availableWrappers.Count() ));
		}

		/// <summary>
		/// Stops the engine, points it at fileName on the server and starts its feed. Returns false
		/// for a null source or when PrepareVideoDisplay fails; with throwExp false, exceptions are
		/// only logged and true is returned.
		/// </summary>
		private bool _AssignUrlToSource(VideoEngineWrapper source, string fileName, bool throwExp = false)
		{
			if (source == null)
			{
				return false;
			}

			try
			{
				source.Engine.Stop();
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				if (throwExp)
				{
					throw;
				}
			}

			
			try
			{
				// FileName is set before preparing, so GetVideoFilePathOnServer and later
				// PrepareOpen lookups see the new file even if preparing fails.
				source.FileName = fileName; 

				var result = source.Engine.PrepareVideoDisplay(source.GetVideoFilePathOnServer());
				if (result == false)
				{
					Thread.Sleep(500);
					return false;
				}

				source.Engine.StartVideoFeed();

				Thread.Sleep(100);
			}
			catch (Exception ex)
			{
				_Logger.Debug("_AssignUrlToSource error", ex);
				if (throwExp)
				{
					throw;
				}
				_logger.Error(ex);
			}
			
			return true;
		}

		private static ILog _logger = LogManager.GetLogger(typeof(FenmerioVideoPlayViewModel));

		/// <summary>
		/// Every assignment raises a property change, even when the value does not change.
		/// </summary>
		public VideoEngineWrapper CurrentEngine
		{
			get { return _currentEngine; }
			private set
			{
				_currentEngine = value;
				_SendPropertyChanged("CurrentEngine");
			}
		}

		
		/// <summary>
		/// Only VideoEnded messages, from any engine, are forwarded as MediaEnded; other argument
		/// types and message types are ignored.
		/// </summary>
		private void _FFEngineCallbackHandler(EventArgs args)
		{
			if (args is FFMessageEventArgs == false)
			{
				return;
			}

			if (((FFMessageEventArgs)args).message == FFMessageType.VideoEnded)
			{
				_SendMediaEnded();
			}
		}

		private void _SendMediaEnded()
		{
			if (MediaEnded != null)
			{
				MediaEnded(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Pings every engine that still has a Remote. The first ping that throws ends the loop and
		/// rebuilds all engines.
		/// </summary>
		private void _Ping(object state)
		{
			// Locking this keeps two overlapping timer callbacks from pinging or rebuilding at the
			// same time.
			lock (this)
			{
				try
				{
					lock (_endpointSources)
					{
						foreach (var source in _endpointSources)
						{
							if (source.Remote == null)
							{
								continue;
							}
							source.Remote.Ping();
						}
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
					_RebuildEngine();
				}
			}
		}

		private VideoEngineWrapper _currentEngine;
	}
}
