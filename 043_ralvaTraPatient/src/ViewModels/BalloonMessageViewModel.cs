/*
 * Shows queued balloon messages one after another on the UI thread. ShowBalloonMessage only
 * enqueues. A 100 ms DispatcherTimer polls the queue, stops itself, then shows each dequeued
 * message for four seconds before clearing BalloonMessage. It restarts in a finally block, even
 * after an error. The close command clears the current message at once but does not shorten the
 * four-second wait before the next one appears.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using System.Threading.Tasks;

namespace ralvaTra.Patient.ViewModels
{
    public class BalloonMessageViewModel : ViewModelBase
    {
        /// <summary>
        /// Очередь из BalloonMessage для того, чтобы сообщения показывались последовательно, а не накладываясь друг на друга
        /// </summary>
        private readonly Queue<BalloonMessage> _messageQueue = new Queue<BalloonMessage>();

        private BalloonMessage _balloonMessage;
        public BalloonMessage BalloonMessage
        {
            get { return _balloonMessage; }
            set
            {
                _balloonMessage = value; 
                // Raises PropertyChanged so the bound balloon view shows or hides when the value
                // changes between a message and null.
                _SendPropertyChanged("BalloonMessage");
            }
        }

        /// <summary>
        /// функция вызывающая закрытие окна
        /// </summary>
        public Command CloseBalloonMessage { get; set; }
        private void _ExecuteClose()
        {
            // Hides the current balloon immediately. The running tick loop still finishes its
            // Task.Delay before it dequeues the next message.
            BalloonMessage = null;
        }


        private bool _CanClose()
        {
            return true;
        }
        

        /// <summary>
        /// Ставит сообщение в очередь на показ
        /// </summary>
        /// <param name="message"></param>
        public void ShowBalloonMessage(BalloonMessage message)
        {
            // Only queues the message; nothing appears until the next timer tick, so there is up
            // to 100 ms before display.
            _messageQueue.Enqueue(message);
        }

        public BalloonMessageViewModel()
        {
            // The timer is tied to the application's dispatcher, so ticks and the whole drain loop
            // run on the UI thread.
            new DispatcherTimer(TimeSpan.FromMilliseconds(100),
                DispatcherPriority.Normal, this._OnTimerTick, Application.Current.Dispatcher).Start();
            
            CloseBalloonMessage = new Command(_CanClose, _ExecuteClose);
        }

        /// <summary>
        /// Поочередно опредеяет видимость сообщений 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void _OnTimerTick(object sender, EventArgs e)
        {
            DispatcherTimer t = (DispatcherTimer)sender;           

            // Stopping first keeps further ticks from starting a second drain loop while this one
            // is suspended in await.
            t.Stop();

            try
            {
                while (_messageQueue.Count > 0)
                {
                    BalloonMessage = _messageQueue.Dequeue();
                    // The await resumes on the dispatcher thread. With three queued messages, the
                    // loop therefore shows each for about 4 s, about 12 s in total.
                    await Task.Delay(4000);
                    BalloonMessage = null;
                }
            }
            catch (Exception ex)
            {

                _Logger.Error(ex);
            }
            finally
            {
                // Restarting in finally keeps polling alive even when an exception ended the loop
                // early.
                t.Start();
            }
        }


    }
}
