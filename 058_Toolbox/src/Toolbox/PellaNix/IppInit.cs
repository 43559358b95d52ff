/*
 * Initialize calls the native ippInit and throws an Exception with the numeric status if the
 * result is anything but NoErr.
 */
namespace Toolbox.PellaNix
{
	using System;

	public class IppInit
	{
		public IppInit()
		{
		}


		public void Initialize()
		{
			IppStatus ippStatus = NativeMethods.ippInit();
			if (ippStatus != IppStatus.NoErr)
			{
				throw new Exception("Ipp error: " + (int)ippStatus);
			}
		}
	}
}
