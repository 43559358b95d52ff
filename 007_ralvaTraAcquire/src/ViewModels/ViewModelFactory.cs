/*
 * Hands out one shared factory whose concrete type is resolved lazily from the Unity container,
 * and whose virtual method builds the right toolbar view model.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Acquire.ViewModels
{
    using Unity;
    using Toolbox.Utils;

    public class ViewModelFactory
    {

        private static readonly object _locker = new object();//for multithreading

        private static volatile ViewModelFactory _instance;

        public static ViewModelFactory Current
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // the inner test stops two threads that both saw null from resolving twice, and
                // volatile makes the published reference visible to other threads.
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                        {
                            _instance = UnityResolver.UnityContainer.Resolve<ViewModelFactory>();
                        }
                    }
                }

                return _instance;
            }
        }

        public virtual RightToolbarViewModel CreateRightToolbarViewModel(MainViewModel main, RecorderProxy recorder, ILiveDisplay liveDisplay, VideoViewModel videoViewModel)
        {
            return new RightToolbarViewModel(main, recorder, liveDisplay, false, false);
        }
    }
}
