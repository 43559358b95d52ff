/* Stand-in for the encevis AIT interface library (AITInterfaceDll.dll, native, not served), called
   by 013's EncevisWrapper through DllImport. No encevis distributor exists here: the interface
   object is created, every connection and plugin call fails (negative return), and the caller's
   spike & seizure processor logs that and stays off. Built for Mono as libAITInterfaceDll.so. */
#include <stdlib.h>

void *aitCreateAITInterfaceObj(void) { return malloc(1); }
void aitDestroyAITInterfaceObj(void *p) { free(p); }
int aitConnectToDistributor(void *p, const char *ip, unsigned port, void **plugins) { *plugins = 0; return -1; }
int aitDisconnectFromDistributor(void *p) { return 0; }
int aitStartUpPlugin(void *p, unsigned *s, unsigned *t, const char *product, int online) { *s = *t = 0; return -1; }
int aitStartUpPluginV2(void *p, unsigned *s, unsigned *t, const char *product, unsigned mode) { *s = *t = 0; return -1; }
int aitRequestPluginInfo(void *p, unsigned s, unsigned t) { return -1; }
int aitPausePlugin(void *p, unsigned s, unsigned t) { return -1; }
int aitContinuePlugin(void *p, unsigned s, unsigned t) { return -1; }
int aitResetPlugin(void *p, unsigned s, unsigned t) { return -1; }
int aitExitPlugin(void *p, unsigned s, unsigned t) { return -1; }
int aitSendData(void *p, unsigned s, unsigned t, const char *type, unsigned n, unsigned *dims, unsigned bytes, unsigned char *data) { return -1; }
int aitSendPluginSpecificMessage(void *p, unsigned s, unsigned t, const char *type, const char *xml) { return -1; }
int aitSendMarker(void *p, unsigned s, unsigned t, const char *type, const char *marker) { return -1; }
int aitPollResult(void *p, unsigned s, unsigned t, void **type) { *type = 0; return -1; }
int aitReadResultString(void *p, unsigned s, unsigned t, void **str) { *str = 0; return -1; }
int aitReadResultBinary(void *p, unsigned s, unsigned t, unsigned *bytes, void **data) { *bytes = 0; *data = 0; return -1; }
int aitIsConnected(void *p) { return -1; }
int aitFreeMemory(void *p, void *buffer) { return 0; }
int aitReadUDI(void *p, void **udi) { *udi = 0; return -1; }
