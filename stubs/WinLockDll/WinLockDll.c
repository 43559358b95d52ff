/* Stand-in for WinLockDll.dll (native Windows shell lock, not served), called by 007's WinLock
   through DllImport when the patient-room kiosk locks or frees the desktop. There is no Windows
   shell here: each call changes nothing and returns 0. Built for Mono as libWinLockDll.so. */

int Desktop_Show_Hide(int showHide) { return 0; }
int StartButton_Show_Hide(int showHide) { return 0; }
int Keys_Enable_Disable(int enable) { return 0; }
int AltTab1_Enable_Disable(int enable) { return 0; }
int TaskSwitching_Enable_Disable(int enable) { return 0; }
int TaskManager_Enable_Disable(int enable) { return 0; }
