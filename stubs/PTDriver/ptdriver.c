/*
 * Stand-in for PTDriver.dll, the native driver of the USB power meter (VID 0x7BC7, PID 0x59D9).
 * No meter and no driver can be had here, so this library answers the calls that MainForm makes,
 * built as libPTDriver.so beside PowerTracer.exe, where Mono resolves DllImport("PTDriver.dll").
 *
 * The samples come from the text file named by the environment variable PTDRIVER_SAMPLES, one
 * sample a line: the voltage in mV and the current in A. They are played back in a loop at the
 * sample period last set with command 2. When the variable is unset or the file does not exist,
 * no meter is plugged in and every call fails; deleting the file unplugs the meter, which, as a
 * USB device does, then answers again only once PT_Open or Reset_USB has opened it anew.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define FRAME_SAMPLES 10000
#define PACKET_SAMPLES 1000

static const char SERIAL_VERSION[] = "PT0001270105"; /* serial PT000127, version 01.0.5 */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int opened;
static char loaded_path[4096];
static time_t loaded_mtime;
static int16_t *sample_mv;
static uint16_t *sample_code;
static long sample_count;

static long period_us = 100;
static struct timespec last_frame;
static long playback;
static unsigned char frame[FRAME_SAMPLES * 4];
static long frame_new;

/* The packed current of MainForm.Decode: bits 12-15 a decimal exponent E, the low 12 bits
 * (mantissa + 10) * 100, the value being mantissa / 10^E. */
static uint16_t encode_current(double a)
{
    int e = 0;
    if (a > 10) a = 10;
    if (a < -10) a = -10;
    while (e < 10 && fabs(a) < 1.0) {
        a *= 10;
        e++;
    }
    return (uint16_t)((e << 12) + (int)floor((a + 10) * 100 + 0.5));
}

/* Loads the samples file again when it changed; returns 0 when no meter is plugged in. */
static int plugged(void)
{
    const char *path = getenv("PTDRIVER_SAMPLES");
    struct stat st;
    if (path == NULL || stat(path, &st) != 0) {
        opened = 0;
        return 0;
    }
    if (sample_count > 0 && strcmp(path, loaded_path) == 0 && st.st_mtime == loaded_mtime)
        return 1;
    FILE *f = fopen(path, "r");
    if (f == NULL)
        return 0;
    long n = 0, room = 1024;
    int16_t *mv = malloc(room * sizeof *mv);
    uint16_t *code = malloc(room * sizeof *code);
    char line[256];
    while (fgets(line, sizeof line, f)) {
        double v, a;
        if (sscanf(line, "%lf%*[ ,;\t]%lf", &v, &a) != 2)
            continue;
        if (n == room) {
            room *= 2;
            mv = realloc(mv, room * sizeof *mv);
            code = realloc(code, room * sizeof *code);
        }
        mv[n] = (int16_t)lround(v);
        code[n] = encode_current(a);
        n++;
    }
    fclose(f);
    if (n == 0) {
        free(mv);
        free(code);
        return 0;
    }
    free(sample_mv);
    free(sample_code);
    sample_mv = mv;
    sample_code = code;
    sample_count = n;
    playback %= n;
    snprintf(loaded_path, sizeof loaded_path, "%s", path);
    loaded_mtime = st.st_mtime;
    return 1;
}

static long elapsed_us(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    long us = (now.tv_sec - last_frame.tv_sec) * 1000000L + (now.tv_nsec - last_frame.tv_nsec) / 1000;
    return us;
}

/* The next 10000 samples of the playback, and how many of them the time since the previous
 * frame has made new; the playback moves on by that count. */
static void form_frame(void)
{
    long us = elapsed_us();
    frame_new = us / period_us;
    if (frame_new > FRAME_SAMPLES)
        frame_new = FRAME_SAMPLES;
    last_frame.tv_sec += (frame_new * period_us) / 1000000L;
    last_frame.tv_nsec += ((frame_new * period_us) % 1000000L) * 1000;
    if (last_frame.tv_nsec >= 1000000000L) {
        last_frame.tv_sec++;
        last_frame.tv_nsec -= 1000000000L;
    }
    if (frame_new == FRAME_SAMPLES)
        clock_gettime(CLOCK_MONOTONIC, &last_frame);
    for (long i = 0; i < FRAME_SAMPLES; i++) {
        long s = (playback + i) % sample_count;
        frame[i * 4 + 0] = (unsigned char)((uint16_t)sample_mv[s] >> 8);
        frame[i * 4 + 1] = (unsigned char)sample_mv[s];
        frame[i * 4 + 2] = (unsigned char)(sample_code[s] >> 8);
        frame[i * 4 + 3] = (unsigned char)sample_code[s];
    }
    playback = (playback + frame_new) % sample_count;
}

int PT_Open(unsigned int vid, unsigned int pid)
{
    pthread_mutex_lock(&lock);
    opened = vid == 0x7BC7 && pid == 0x59D9 && plugged();
    int ok = opened;
    pthread_mutex_unlock(&lock);
    return ok;
}

int Reset_USB(unsigned int vid, unsigned int pid)
{
    return PT_Open(vid, pid);
}

int Get_PT_Data(unsigned short r_ep, unsigned short w_ep, unsigned char cmd, unsigned char write_length,
                unsigned char *write_char, unsigned char *read_char, unsigned short read_size, unsigned short timeout)
{
    unsigned char reply[PACKET_SAMPLES * 4 + 2];
    int length = 0;
    unsigned char arg = write_length > 0 ? write_char[0] : 0;
    (void)r_ep;
    (void)w_ep;
    (void)timeout;
    pthread_mutex_lock(&lock);
    if (!plugged() || !opened) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    switch (cmd) {
    case 0: /* 0 poll, 1 start, 255 stop */
        if (arg == 1)
            clock_gettime(CLOCK_MONOTONIC, &last_frame);
        reply[0] = arg;
        reply[1] = 0;
        length = 2;
        break;
    case 1: /* packet arg of the frame, then the count of new samples */
        if (arg < FRAME_SAMPLES / PACKET_SAMPLES) {
            if (arg == 0)
                form_frame();
            memcpy(reply, frame + arg * PACKET_SAMPLES * 4, PACKET_SAMPLES * 4);
            reply[PACKET_SAMPLES * 4] = (unsigned char)(frame_new >> 8);
            reply[PACKET_SAMPLES * 4 + 1] = (unsigned char)frame_new;
            length = PACKET_SAMPLES * 4 + 2;
        }
        break;
    case 2: /* sample period in us */
        if (arg > 0)
            period_us = arg;
        reply[0] = arg;
        length = 1;
        break;
    case 3: /* self-calibration */
        reply[0] = 1;
        length = 1;
        break;
    case 6: /* serial and version */
        memcpy(reply, SERIAL_VERSION, 12);
        length = 12;
        break;
    case 7: /* voltage range: coefficient 1.0 */
        reply[0] = 0;
        length = 1;
        break;
    }
    pthread_mutex_unlock(&lock);
    if (length > read_size)
        length = read_size;
    memcpy(read_char, reply, length);
    return length;
}
