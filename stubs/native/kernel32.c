/*
 * Stand-in for Windows' kernel32.dll under Mono on Linux: only LoadLibrary, GetProcAddress and
 * FreeLibrary, which libOBDERAApi.OBDERAApi calls to load its native library, over dlopen, dlsym and
 * dlclose. Mono finds this file by the name it probes for "kernel32.dll" (libkernel32.so) in the
 * program's folder. As on Windows, a bare file name is looked for first in the program's folder
 * (the folder this library sits in).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    Dl_info self;
    char path[4096];
    const char *slash;
    void *handle;

    if (name == NULL)
        return NULL;
    if (strchr(name, '/') == NULL && dladdr((void *)LoadLibrary, &self) && self.dli_fname != NULL
        && (slash = strrchr(self.dli_fname, '/')) != NULL)
    {
        snprintf(path, sizeof path, "%.*s/%s", (int)(slash - self.dli_fname), self.dli_fname, name);
        if ((handle = dlopen(path, RTLD_NOW)) != NULL)
            return handle;
    }
    return dlopen(name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
    return module == NULL ? NULL : dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}
