/*
 * Contract for an error source: a settable current Exception and an event carrying
 * ErrorHandlerEventArgs.
 */
using System;

namespace Toolbox.Utils.Interfaces
{
    public interface IErrorHandler
    {
        #region events  
        event EventHandler<ErrorHandlerEventArgs> ExceptionCaught;
        #endregion

        #region public property
        Exception Error { get; set; }
        #endregion
    }

}
