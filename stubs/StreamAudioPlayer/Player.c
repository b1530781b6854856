/*
 * Part of the StreamAudioPlayer stand-in: the player functions that 010's SoundPlayer imports.
 * The sound card behind them can't be had: what it would play goes to a WAV file instead, whose
 * path is the setting (environment variable) SoundPlayerWav, SoundPlayer.wav in the working
 * directory when unset. playAudio starts a thread that takes each block the reader has and appends
 * it to the file as soon as it is there (no pacing at the sample rate); stopAudio ends it and
 * completes the file's header.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

void log_text(uint8_t level, const char *text);
int64_t ReadDataBy(void *reader, uint8_t *data, uint32_t size);

static void *reader;
static uint32_t frequency, block, played;
static uint8_t channels, depth;
static FILE *wav;
static volatile int playing;
static pthread_t thread;

static void say(uint8_t level, const char *format, ...)
{
    char text[512];
    va_list args;
    va_start(args, format);
    vsnprintf(text, sizeof text, format, args);
    va_end(args);
    log_text(level, text);
}

static void put(uint32_t value, size_t bytes)
{
    fwrite(&value, bytes, 1, wav); /* little-endian host, as the file format wants */
}

/* The RIFF/WAVE header of integer PCM holding `played` bytes. */
static void header(void)
{
    uint32_t align = channels * depth / 8;
    rewind(wav);
    fwrite("RIFF", 1, 4, wav); put(36 + played, 4); fwrite("WAVEfmt ", 1, 8, wav);
    put(16, 4); put(1, 2); put(channels, 2); put(frequency, 4); put(frequency * align, 4);
    put(align, 2); put(depth, 2); fwrite("data", 1, 4, wav); put(played, 4);
    fseek(wav, 0, SEEK_END);
    fflush(wav);
}

static void *play(void *unused)
{
    uint8_t *data = malloc(block);
    while (playing) {
        int64_t n = ReadDataBy(reader, data, block);
        if (n > 0) {
            fwrite(data, 1, n, wav);
            fflush(wav);
            played += n;
        } else
            usleep(10000);
    }
    free(data);
    return NULL;
}

char initAudioManager(void *bufferReader, uint32_t freq, uint8_t ch, uint8_t bits, uint32_t blockCapacity)
{
    reader = bufferReader; frequency = freq; channels = ch; depth = bits; block = blockCapacity;
    say(2, "StreamAudioPlayer: %u Hz, %u channels, %u bits, blocks of %u bytes", freq, ch, bits, blockCapacity);
    return 1;
}

void setFrequency(uint32_t freq) { frequency = freq; }

uint32_t getFrequency(void) { return frequency; }

char playAudio(void)
{
    const char *path = getenv("SoundPlayerWav") ? getenv("SoundPlayerWav") : "SoundPlayer.wav";
    if (playing || !reader) {
        say(3, "StreamAudioPlayer: %s", playing ? "already playing" : "play before initAudioManager");
        return 0;
    }
    if (!(wav = fopen(path, "wb"))) {
        say(4, "StreamAudioPlayer: cannot write %s", path);
        return 0;
    }
    played = 0;
    header();
    playing = 1;
    pthread_create(&thread, NULL, play, NULL);
    say(2, "StreamAudioPlayer: playing into %s", path);
    return 1;
}

char stopAudio(void)
{
    if (!playing)
        return 0;
    playing = 0;
    pthread_join(thread, NULL);
    header();
    fclose(wav);
    say(2, "StreamAudioPlayer: stopped after %u bytes", played);
    return 1;
}
