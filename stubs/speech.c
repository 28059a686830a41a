/*
 * Stand-in for the screen readers that src/Voice.cs speaks through: PC-Talker's pctkusr.dll,
 * a Reader's soundp.dll, and user32.dll's FindWindow, which tells whether a Reader or WINVoice
 * window is open. Built into libpctkusr.so, libsoundp.so and libuser32.so.
 *
 * READER names the reader that is running: unset or empty, none; "pctalker", PC-Talker; any
 * other value, the title of an open reader window (READER=95Reader). What would be spoken is
 * written to standard output, one line each: "<engine> say: MESSAGE" or "<engine> char: C".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const char *reader(void)
{
    const char *r = getenv("READER");
    return r ? r : "";
}

static void speak(const char *engine, const char *kind, const char *text)
{
    printf("%s %s: %s\n", engine, kind, text ? text : "");
    fflush(stdout);
}

/* pctkusr.dll */
int PCTKStatus(void) { return strcmp(reader(), "pctalker") == 0; }
int PCTKGetVStatus(void) { return 0; }
void PCTKPRead(const char *msg, int priority, int analyze) { speak("pctalker", "say", msg); }
void PCTKCGuide(const char *text, int mode) { speak("pctalker", "char", text); }

/* soundp.dll: r95_speakCh passes PF_CURSOR_MOVE (0x08) for a single character */
int SoundMessage(const char *msg, int flag)
{
    speak("reader", (flag & 0x08) ? "char" : "say", msg);
    return 1;
}
int SoundStatus(void) { return 0; }

/* user32.dll */
int FindWindow(const char *className, const char *windowName)
{
    const char *r = reader();
    return *r && strcmp(r, "pctalker") != 0 && windowName && strcmp(r, windowName) == 0;
}
