/* Stand-in for the native AudioVolume plugin (the sound output level meter): this machine has
   no sound device, so it plays a sound file instead. AUDIOVOLUME_PCM names a file of raw signed
   16-bit little-endian mono samples at 44.1 kHz; the level is the peak of the 20 ms at the play
   position, looping over the file. Built by PowerGif.csproj into libAudioVolume.so. */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#define RATE 44100
#define WINDOW 882 /* 20 ms */

static short *samples;
static long count;
static struct timespec start;

int initAudioLevelPlugin(void)
{
    free(samples);
    samples = NULL;
    count = 0;
    const char *path = getenv("AUDIOVOLUME_PCM");
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f) return 1;
    fseek(f, 0, SEEK_END);
    long n = ftell(f) / 2;
    rewind(f);
    unsigned char *bytes = malloc(n * 2 + 1);
    n = fread(bytes, 2, n, f);
    fclose(f);
    if (n > 0) {
        samples = malloc(n * sizeof(short));
        for (long i = 0; i < n; i++) samples[i] = (short)(bytes[2 * i] | bytes[2 * i + 1] << 8);
        count = n;
        clock_gettime(CLOCK_MONOTONIC, &start);
    }
    free(bytes);
    return count > 0 ? 0 : 1;
}

float getAudioLevel(void)
{
    if (count == 0) return 0;
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    double t = (now.tv_sec - start.tv_sec) + (now.tv_nsec - start.tv_nsec) / 1e9;
    long pos = (long)(t * RATE) % count;
    int peak = 0;
    for (long i = 0; i < WINDOW; i++) {
        int s = abs(samples[(pos + i) % count]);
        if (s > peak) peak = s;
    }
    return peak / 32768.0f;
}
