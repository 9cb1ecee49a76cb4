/*
 * Stand-in for the Windows shell's Recycle Bin (shell32.dll), for running Sweepwise's Native calls
 * under Mono on Linux. It answers SHQueryRecycleBinW and SHEmptyRecycleBinW over the freedesktop
 * trash: $XDG_DATA_HOME/Trash, else ~/.local/share/Trash. The root path and flags are ignored: the
 * trash holds every drive's items. Built into libshell32.so by the tests' build.
 */
#define _XOPEN_SOURCE 500
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <dirent.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)

typedef struct {
    uint32_t cbSize;
    int64_t i64Size;
    int64_t i64NumItems;
} SHQUERYRBINFO;

static int64_t total_size;
static int failed;

static void trash_path(char *out, size_t len, const char *sub)
{
    const char *data = getenv("XDG_DATA_HOME");
    if (data && *data)
        snprintf(out, len, "%s/Trash/%s", data, sub);
    else
        snprintf(out, len, "%s/.local/share/Trash/%s", getenv("HOME") ? getenv("HOME") : "", sub);
}

static int add_size(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)path; (void)ftw;
    if (type == FTW_F || type == FTW_SL) total_size += st->st_size;
    return 0;
}

static int remove_entry(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)st; (void)type;
    if (ftw->level > 0 && remove(path) != 0) failed = 1;
    return 0;
}

int32_t SHQueryRecycleBinW(const void *root, SHQUERYRBINFO *info)
{
    char files[4096];
    (void)root;
    if (!info || info->cbSize != sizeof(SHQUERYRBINFO)) return E_FAIL;
    info->i64Size = 0;
    info->i64NumItems = 0;
    trash_path(files, sizeof files, "files");
    DIR *dir = opendir(files);
    if (!dir) return S_OK; /* no trash folder yet: an empty bin */
    struct dirent *e;
    while ((e = readdir(dir)) != NULL)
        if (strcmp(e->d_name, ".") != 0 && strcmp(e->d_name, "..") != 0) info->i64NumItems++;
    closedir(dir);
    total_size = 0;
    if (nftw(files, add_size, 16, FTW_PHYS) != 0) return E_FAIL;
    info->i64Size = total_size;
    return S_OK;
}

int32_t SHEmptyRecycleBinW(void *hwnd, const void *root, uint32_t flags)
{
    char path[4096];
    struct stat st;
    (void)hwnd; (void)root; (void)flags;
    failed = 0;
    trash_path(path, sizeof path, "files");
    if (stat(path, &st) == 0 && nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS) != 0) failed = 1;
    trash_path(path, sizeof path, "info");
    if (stat(path, &st) == 0 && nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS) != 0) failed = 1;
    return failed ? E_FAIL : S_OK;
}
