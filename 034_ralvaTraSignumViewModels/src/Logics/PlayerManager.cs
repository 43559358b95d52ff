/*
 * Coordinates the players of an exam. It keeps the current page start and duration, lets only one
 * player be current at a time, and relays pager seeks and page renders to its own listeners.
 * Players join through Subscribe, which aligns them with the current page before their pager
 * events are hooked, and leave through Unsubscribe. A rendered page that is not a reload updates
 * the stored page and fills gaps in the event args from it. Closing the exam clears the players,
 * pagers and page, while Dispose detaches from the state manager and drops all listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Logics
{
    public class PlayerManager : IPagerManager, IDisposable
    {
        IPlayer _currentPlayer;
        TimeSpan _currentDuration;
        DateTime _currentPageStart;
        SignumStateManager _state;

        List<IPlayer> _players;
        List<IPager> _pagers;
        private DateTime _position;

        public event EventHandler<PagerEventArgs> SeekToPosition;
        public event EventHandler<PagerEventArgs> PageRendered;

        /// <summary>
        /// For non-reloads, _Initialize runs first and then _Prepare. Non-MinValue fields in the
        /// args become the current page, then MinValue fields are filled from it. For example, args
        /// with PageStart MinValue and PageDuration 10 s set the duration to 10 s and receive the
        /// stored start. Reload renders leave the stored page unchanged.
        /// </summary>
        private void _OnPageRendered(object sender, PagerEventArgs e)
        {
            if (!e.Reload)
            {
                _Initialize(e);
                _Prepare(e);
            }
            if(PageRendered != null)
                PageRendered(sender, e);
        }

        private void _OnPagerSeek(object sender, PagerEventArgs e)
        {
            if(SeekToPosition != null)
                SeekToPosition(sender, e);
        }

        public DateTime PageStart { get { return _currentPageStart; }}

        /// <summary>
        /// Raises SeekToPosition with the current page and Reload set, with no sender.
        /// </summary>
        public void Reload()
        {
            var args = new PagerEventArgs();
            args.PageDuration = _currentDuration;
            args.PageStart = _currentPageStart;
            args.Reload = true;
            _OnPagerSeek(null, args);
        }

        public TimeSpan PageDuration { get { return _currentDuration; }}
        
        /// <summary>
        /// Steps PageDuration forward from PageStart through the state manager's segments.
        /// </summary>
        public DateTime PageEnd{ get { return _state.Segments.Step(PageStart, PageDuration); }}

        public event EventHandler<PositionChangedEventArgs> PlayPositionChanged;
        public event EventHandler<PlayerSubscribedEventArgs> PlayerSubscribed;

        public event EventHandler<PagerEventArgs> PlayerStarted;
        public event EventHandler<PagerEventArgs> PlayerStopped;
        public event EventHandler<PagerEventArgs> PlayerStopping;
        
        /// <summary>
        /// Amount that Step moves each player, scaled by the direction.
        /// </summary>
        private TimeSpan _step = TimeSpan.FromSeconds(0);

        
        public PlayerManager(SignumStateManager state)
        {
            _state = state;
            _state.ExamClosed += _ExamClosed;
            _currentDuration = new TimeSpan(0);
            _currentPageStart = DateTime.MinValue;

            _players = new List<IPlayer>();
            _pagers = new List<IPager>();
            _currentPlayer = null;
        }

        public void Dispose()
        {
            _state.ExamClosed -= _ExamClosed;

            _currentPlayer = null;
            _state = null;

            PlayerStarted = null;
            PlayPositionChanged = null;
            PlayerSubscribed = null;
            PlayerStopped = null;
            PlayerStopping = null;
            PageRendered = null;
            SeekToPosition = null;
        }

        private void _ExamClosed()
        {
            _players.Clear();
            _pagers.Clear();
            _currentDuration = new TimeSpan(0);
            _currentPageStart = DateTime.MinValue;
        }

        public IPlayer CurrentPlayer
        {
            get
            {
                return _currentPlayer;
            }
        }

        /// <summary>
        /// True only while a current player exists and its status is not Undefined.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return _currentPlayer != null && _currentPlayer.PlayStatus != PlayStatus.Undefined;
            }
        }

        /// <summary>
        /// Ignores players that are not subscribed. Otherwise it removes the player from both lists
        /// and detaches its events.
        /// </summary>
        public void Unsubscribe(IPlayer player)
        {
            if (!_players.Contains(player))
                return;

            _players.Remove(player);
            if (player is IPager)
                _pagers.Remove(player as IPager);

            player.PlayerStarted -= this._OnPlayerStart;
            player.PlayerStopped -= this._OnPlayerStop;

            if (player is IPager)
            {
                (player as IPager).PagerSeek -= this._OnPagerSeek;
                (player as IPager).PageRendered -= this._OnPageRendered;
            }
        }

        /// <summary>
        /// Duplicates are ignored. A pager first seeks to the current page, then the player is set
        /// to the page start. Pager events are hooked only afterwards, so any events raised during
        /// this alignment are not relayed.
        /// </summary>
        public void Subscribe(IPlayer player)
        {
            if (_players.Contains(player))
                return;

            _players.Add(player);

            if (player is IPager)
                _pagers.Add(player as IPager);

            //Add event source
            player.PlayerStarted += this._OnPlayerStart;
            player.PlayerStopped += this._OnPlayerStop;

            var args = new PagerEventArgs();
            args.PageStart = _currentPageStart;
            args.PageDuration = _currentDuration;

            if (player is IPager)
                (player as IPager).PageSeek(args);

            player.SetPosition(_currentPageStart);

            if (player is IPager)
            {
                (player as IPager).PagerSeek += this._OnPagerSeek;
                (player as IPager).PageRendered += this._OnPageRendered;
            }

            if (PlayerSubscribed != null)
                PlayerSubscribed(this, new PlayerSubscribedEventArgs(player.PlayerId));
        }

        /// <summary>
        /// Pauses the current player and resumes it with its previous status on the next
        /// PageRendered. With no current player, the captured status is Undefined and nothing
        /// resumes.
        /// </summary>
        public void PauseCurrentPlayerAndResumeOnPageRendered()
        {
            var resume = new ResumePlayer(PauseCurrentPlayer(), this);
            PageRendered += resume.ResumeCurrentPlayerOnPageRendered;
        }
        
        public PlayStatus PauseCurrentPlayer()
        {
            if (_currentPlayer == null)
                return PlayStatus.Undefined;

            PlayStatus currentStatus = _currentPlayer.PlayStatus;
            _currentPlayer.Pause();
            return currentStatus;
        }

        public void ResumeCurrentPlayer(PlayStatus status)
        {
            if (_currentPlayer == null || status == PlayStatus.Undefined)
                return;

            // Plays in the captured status at the player's own current speed.
            _currentPlayer.Play(status, _currentPlayer.PlaySpeed);
        }

        /// <summary>
        /// One-shot handler that holds the status to restore and unhooks itself on the first
        /// render.
        /// </summary>
        private class ResumePlayer
        {
            PlayStatus _currentStatus;
            PlayerManager _manager;

            public ResumePlayer(PlayStatus currentStatus, PlayerManager manager)
            {
                _currentStatus = currentStatus;
                _manager = manager;
            }

            public void ResumeCurrentPlayerOnPageRendered(object sender, PagerEventArgs e)
            {
                _manager.PageRendered -= this.ResumeCurrentPlayerOnPageRendered;
                _manager.ResumeCurrentPlayer(_currentStatus);
                _manager = null;
            }
        }

        /// <summary>
        /// The current player's position, or else the last value passed to SetPosition.
        /// </summary>
        public DateTime Position
        {
            get
            {
                if (_currentPlayer != null)
                    return _currentPlayer.Position;
                return _position;
            }
        }

        /// <summary>
        /// Only the current player's stop counts. It is cleared before PlayerStopping and then
        /// PlayerStopped are raised, so handlers already see no current player.
        /// </summary>
        private void _OnPlayerStop(object sender, PagerEventArgs e)
        {
            if (sender == _currentPlayer)
            {
                _currentPlayer = null;

                if (PlayerStopping != null)
                    PlayerStopping(sender, e);
                if (PlayerStopped != null)
                    PlayerStopped(sender, e);
            }
        }

        /// <summary>
        /// Starting a different player stops the previous one, so at most one player is current.
        /// </summary>
        private void _OnPlayerStart(object sender, PagerEventArgs e)
        {
            if (_currentPlayer != null && _currentPlayer != sender)
                _currentPlayer.StopPlay();

            _currentPlayer = sender as IPlayer;

            if (PlayerStarted != null)
                PlayerStarted(sender, e);
        }

        private void _Prepare(PagerEventArgs args)
        {
            if (args.PageDuration == TimeSpan.MinValue)
                args.PageDuration = _currentDuration;
            if (args.PageStart == DateTime.MinValue)
                args.PageStart = _currentPageStart;
        }

        private void _Initialize(PagerEventArgs args)
        {
            if (args.PageStart != DateTime.MinValue)
                _currentPageStart = args.PageStart;
            if (args.PageDuration != TimeSpan.MinValue)
                _currentDuration = args.PageDuration;
        }

        /// <summary>
        /// First player with the id, or null.
        /// </summary>
        public IPlayer FindPlayer(Guid playerId)
        {
            return _players.FirstOrDefault(item => item.PlayerId == playerId);
        }

        /// <summary>
        /// Several players may share an id, since Subscribe deduplicates by list membership rather
        /// than by id.
        /// </summary>
        public List<IPlayer> FindPlayers(Guid playerId)
        {
            return _players.FindAll(item => item.PlayerId == playerId);
        }
        
        /// <summary>
        /// Moves every player by _step multiplied by the integer value of the direction.
        /// </summary>
        public void Step(StepDirection direction)
        {
            foreach (var pl in _players)
            {
                pl.SetPosition(pl.Position + _step.Mult((int)direction));
            }
        }

        /// <summary>
        /// Stores and announces the position. When updatePlayers is set, every player except the
        /// sender is moved, so the originating player is not set again.
        /// </summary>
        public void SetPosition(DateTime newPosition, IPlayer sender, bool updatePlayers)
        {
            _position = newPosition;
            if (PlayPositionChanged != null)
                PlayPositionChanged(this, new PositionChangedEventArgs(newPosition));
            if (updatePlayers)
                foreach (var player in _players.Where(p => p != sender))
                    player.SetPosition(newPosition);
        }
    }
}
