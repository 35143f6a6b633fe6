/*
 * Stand-in for the phone's sound library fmodce.dll, loaded by Mono as libfmodce.so.
 * It plays nothing: a stream's handle is a copy of its file name, and a played stream
 * is printed on stdout and counts as playing for one second.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

static char *playing = NULL;
static struct timespec started;

int FSOUND_Init(int mixrate, int maxsoftwarechannels, unsigned int flags)
{
    return 1;
}

void FSOUND_Close(void)
{
    playing = NULL;
}

char *FSOUND_Stream_Open(const char *name_or_data, unsigned int mode, int offset, int length)
{
    return strdup(name_or_data);
}

int FSOUND_Stream_Play(int channel, char *stream)
{
    printf("FSOUND_Stream_Play %s\n", stream);
    fflush(stdout);
    playing = stream;
    clock_gettime(CLOCK_MONOTONIC, &started);
    return 0;
}

int FSOUND_GetChannelsPlaying(void)
{
    struct timespec now;

    if (playing == NULL)
    {
        return 0;
    }
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - started.tv_sec) + (now.tv_nsec - started.tv_nsec) / 1e9 < 1.0;
}

char FSOUND_Stream_Close(char *stream)
{
    if (stream == NULL)
    {
        return 0;
    }
    if (stream == playing)
    {
        playing = NULL;
    }
    free(stream);
    return 1;
}
