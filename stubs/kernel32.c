/*
 * Stand-in for Windows' kernel32.dll, so that the library runs on Linux under Mono: LoadLibrary,
 * GetProcAddress and FreeLibrary over dlopen, dlsym and dlclose. "X.dll" is loaded as "libx.so", so
 * "Wintrust.dll" is the wintrust stand-in beside this one.
 */
#include <ctype.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const uint16_t *fileName)
{
	char name[4096] = "lib";
	size_t length = 3;

	while (*fileName && length < sizeof name - 8)
		name[length++] = tolower(*fileName++ & 0x7F);
	if (length > 7 && strcmp(name + length - 4, ".dll") == 0)
		length -= 4;
	strcpy(name + length, ".so");
	return dlopen(name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
	return module ? dlsym(module, procName) : NULL;
}

int FreeLibrary(void *module)
{
	return dlclose(module) == 0;
}
