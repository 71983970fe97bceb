/* Stand-in for the three registry calls of Windows' Advapi32.dll that Qregistry makes,
   built as libAdvapi32.so for Mono on Linux. It is not the Windows registry: the registry it
   reads is a folder tree below $TORBEREL_REGISTRY, a folder for each root key (HKLM, HKCU,
   HKCR, HKU, HKCC), subfolders for the key path and a file for each value, whose text is the
   value's string. The WOW64 flags are ignored. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_FILE_NOT_FOUND 2

static const char *hive(size_t hKey)
{
    switch (hKey) {
    case 0x80000000u: return "HKCR";
    case 0x80000001u: return "HKCU";
    case 0x80000002u: return "HKLM";
    case 0x80000003u: return "HKU";
    case 0x80000005u: return "HKCC";
    }
    return NULL;
}

/* Opens the key's folder: as handle, pointer-sized as Windows' HKEY, the folder's path; and 0 when it exists */
unsigned int RegOpenKeyEx(size_t hKey, const char *lpSubKey, unsigned int ulOptions, int samDesired, size_t *phkResult)
{
    const char *root = getenv("TORBEREL_REGISTRY");
    struct stat st;
    char *path, *c;
    *phkResult = 0;
    if (root == NULL || hive(hKey) == NULL)
        return ERROR_FILE_NOT_FOUND;
    path = malloc(strlen(root) + strlen(lpSubKey) + 7);
    sprintf(path, "%s/%s/%s", root, hive(hKey), lpSubKey);
    for (c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    *phkResult = (size_t)path;
    return 0;
}

/* Copies the text of the value's file, less its closing line break, into lpData */
int RegQueryValueEx(size_t hKey, const char *lpValueName, int lpReserved, unsigned int *lpType, char *lpData, unsigned int *lpcbData)
{
    char *path;
    FILE *f;
    size_t n;
    if (hKey == 0 || *lpcbData == 0)
        return ERROR_FILE_NOT_FOUND;
    path = malloc(strlen((char *)hKey) + strlen(lpValueName) + 2);
    sprintf(path, "%s/%s", (char *)hKey, lpValueName);
    f = fopen(path, "r");
    free(path);
    if (f == NULL)
        return ERROR_FILE_NOT_FOUND;
    n = fread(lpData, 1, *lpcbData - 1, f);
    fclose(f);
    while (n > 0 && (lpData[n - 1] == '\n' || lpData[n - 1] == '\r'))
        n--;
    lpData[n] = '\0';
    *lpType = 1; /* REG_SZ */
    *lpcbData = n + 1;
    return 0;
}

unsigned int RegCloseKey(size_t hKey)
{
    if (hKey == 0)
        return ERROR_FILE_NOT_FOUND;
    free((char *)hKey);
    return 0;
}
