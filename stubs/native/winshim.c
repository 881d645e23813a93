/* Stands in for the kernel32 and user32 functions that LanraDor (001) and the add-in (003)
 * import: LoadLibrary/GetProcAddress/FreeLibrary over dlopen/dlsym/dlclose, SetDllDirectory and
 * the window calls as no-ops (no Win32 windows under Mono). Mapped by LanraDor.dll.config. */
#include <dlfcn.h>

void *LoadLibrary(const char *path) { return dlopen(path, RTLD_NOW); }
void *GetProcAddress(void *module, const char *name) { return module ? dlsym(module, name) : 0; }
int FreeLibrary(void *module) { return module && dlclose(module) == 0; }
void *SetDllDirectory(const char *path) { return (void *)1; }

int SendMessage(void *hwnd, int msg, int wparam, int lparam) { return 0; }
int ReleaseCapture(void) { return 1; }
int SetForegroundWindow(void *hwnd) { return 1; }
int ShowWindow(void *hwnd, int cmd) { return 0; }
int GetWindowLong(void *hwnd, int index) { return 0; }
