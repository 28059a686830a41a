/*
 * Stand-in for the Windows archiver DLLs that src/Cmd.cs calls: UNLHA32.DLL (UnlhaGetVersion,
 * Unlha), UNzip32.DLL (UnZip) and cab32.dll (Cab). Built into libUNLHA32.DLL.so, libUNzip32.DLL.so
 * and libcab32.so; the work is handed to libarchive, which reads lzh, zip and cab archives.
 *
 * The command line is a mode, options and the archive's name: "l NAME" or "-l NAME" lists each
 * entry, name and size, one a line; "x NAME" or "-x NAME" extracts the entries into the current
 * folder and lists their names; "-n" keeps a file that exists already. Returns 0 on success,
 * non-zero with a short message in the buffer when the archive can't be read.
 */
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <archive.h>
#include <archive_entry.h>

/* Appends one line when it fits in the caller's buffer, NUL included. */
static void put(char *out, int size, int *len, const char *line)
{
    int n = (int)strlen(line);
    if (*len + n + 1 > size) return;
    memcpy(out + *len, line, n + 1);
    *len += n;
}

static int run(const char *cmdline, char *out, int size, int extractByDefault)
{
    char args[1024], line[1200], *tok, *name = NULL;
    int extract = -1, keep = 0, len = 0, ret = 0;
    struct archive *a, *disk = NULL;
    struct archive_entry *entry;
    struct stat st;

    if (size > 0) out[0] = '\0';
    snprintf(args, sizeof args, "%s", cmdline ? cmdline : "");
    for (tok = strtok(args, " \t\r\n"); tok; tok = strtok(NULL, " \t\r\n")) {
        if (tok[0] == '-' || (extract < 0 && !name && strlen(tok) == 1)) {
            if (strpbrk(tok, "lv")) extract = 0;
            if (strpbrk(tok, "xe")) extract = 1;
            if (tok[0] == '-' && strchr(tok, 'n')) keep = 1;
        } else if (!name) {
            name = tok;
        }
    }
    if (extract < 0) extract = extractByDefault;

    a = archive_read_new();
    archive_read_support_filter_all(a);
    archive_read_support_format_all(a);
    if (!name || archive_read_open_filename(a, name, 10240) != ARCHIVE_OK) {
        snprintf(line, sizeof line, "%s: cannot open the archive\r\n", name ? name : "");
        put(out, size, &len, line);
        archive_read_free(a);
        return 1;
    }
    if (extract) {
        disk = archive_write_disk_new();
        archive_write_disk_set_options(disk, ARCHIVE_EXTRACT_TIME);
    }
    while ((ret = archive_read_next_header(a, &entry)) == ARCHIVE_OK || ret == ARCHIVE_WARN) {
        const char *path = archive_entry_pathname(entry);
        if (!extract)
            snprintf(line, sizeof line, "%s %lld\r\n", path, (long long)archive_entry_size(entry));
        else if (keep && lstat(path, &st) == 0)
            snprintf(line, sizeof line, "%s (kept)\r\n", path);
        else if ((ret = archive_read_extract2(a, entry, disk)) < ARCHIVE_WARN)
            break;
        else
            snprintf(line, sizeof line, "%s\r\n", path);
        put(out, size, &len, line);
    }
    if (ret != ARCHIVE_EOF) {
        const char *err = archive_error_string(a);
        snprintf(line, sizeof line, "%s: %s\r\n", name, err ? err : "error");
        put(out, size, &len, line);
    }
    if (disk) archive_write_free(disk);
    archive_read_free(a);
    return ret == ARCHIVE_EOF ? 0 : 1;
}

/* UNLHA32.DLL */
short UnlhaGetVersion(void) { return 100; }
int Unlha(int hwnd, const char *cmdline, char *out, int size) { return run(cmdline, out, size, 0); }

/* UNzip32.DLL: a line with no mode extracts, as unzip does */
int UnZip(int hwnd, const char *cmdline, char *out, int size) { return run(cmdline, out, size, 1); }

/* cab32.dll */
int Cab(int hwnd, const char *cmdline, char *out, int size) { return run(cmdline, out, size, 0); }
