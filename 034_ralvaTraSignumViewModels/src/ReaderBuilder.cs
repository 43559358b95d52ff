/*
 * Builds a ReaderStateManager on the WPF application dispatcher, wires it to a new
 * ReviewDisplayViewModel through SetInterfaces, and returns it. Build then drops the stored
 * patient data and proxy.
 */
using System;

using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Signum.ViewModels
{
  public class ReaderBuilder
  {
    #region Properties

    protected IPatientData _Data { get; private set; }
    protected PatientStateManagerProxy _Proxy { get; private set; }

    #endregion

    #region Constructor

    public ReaderBuilder(IPatientData data, PatientStateManagerProxy proxy)
    {
      _Data = data;
      _Proxy = proxy;
    }

    ~ReaderBuilder()
    {

    }//end destructor

    #endregion

    #region Methods

    /// <summary>
    /// Build calls this on the dispatcher thread with a fresh Guid, and subclasses may override it.
    /// </summary>
    protected virtual ReaderStateManager _CreateStateManager(Guid instanceId)
    {
      return new ReaderStateManager(_Data, _Proxy, instanceId);
    }

    public ReaderStateManager Build()
    {
      System.Threading.AutoResetEvent wait = new System.Threading.AutoResetEvent(false);

      ReaderStateManager readerState = null;

      System.Windows.Application.Current.Dispatcher.Invoke(

        () =>
        {
          readerState = _CreateStateManager(Guid.NewGuid());

          ReviewDisplayViewModel rdvm = new ReviewDisplayViewModel(readerState, _Data, _Proxy);

          readerState.SetInterfaces(rdvm);

          // After this, a second Build call passes null data and proxy to the new objects.
          _Data = null;

          _Proxy = null;

          wait.Set();

        }

      );//end "invoke"
        
      // Blocks until the dispatcher delegate has assigned readerState.
      wait.WaitOne();

      return readerState;

    }//end method Build

    #endregion

  }//end class ReaderBuilder

}//end namespace
