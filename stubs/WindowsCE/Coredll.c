/*
 * Stand-in for Coredll, the Windows CE system library that PlatformInfo calls through
 * DllImport("Coredll.dll"). Only SystemParametersInfoW is here. The build compiles it with gcc
 * into the output folder as libCoredll.so, where Mono finds it.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/utsname.h>

#define SPI_GETPLATFORMTYPE 257
#define SPI_GETOEMINFO 258

/* Writes the text as UTF-16 into the caller's buffer of theSize characters. Returns 0 (not
   supported) for any other action or when the text and its closing zero do not fit. */
int SystemParametersInfoW(uint32_t theAction, uint32_t theSize, uint16_t *theBuffer, uint32_t theWinIni)
{
    char text[256];
    struct utsname name;
    size_t i, length;

    if (theAction == SPI_GETPLATFORMTYPE) {
        strcpy(text, "PocketPC");
    }
    else if (theAction == SPI_GETOEMINFO && uname(&name) == 0) {
        snprintf(text, sizeof text, "%s %s", name.sysname, name.machine);
    }
    else {
        return 0;
    }

    length = strlen(text);
    if (theBuffer == NULL || length + 1 > theSize) {
        return 0;
    }
    for (i = 0; i <= length; i++) {
        theBuffer[i] = (uint16_t)(unsigned char)text[i];
    }
    return 1;
}
