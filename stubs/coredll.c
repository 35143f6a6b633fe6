/*
 * Stand-in for CreateProcess and CloseHandle in the phone's coredll.Dll, loaded by Mono as
 * libcoredll.Dll.so. It starts no browser: it prints the image and command line on stdout and
 * reports success, leaving the process info empty, so there is no handle to close.
 */
#include <stdio.h>

int CreateProcess(const char *image, const char *cmdline, void *process_attributes, void *thread_attributes,
                  int inherit_handles, int creation_flags, void *environment, void *current_dir,
                  unsigned char *startup_info, void *process_info)
{
    printf("CreateProcess %s %s\n", image, cmdline);
    fflush(stdout);
    return 1;
}

int CloseHandle(void *handle)
{
    return handle != NULL;
}
