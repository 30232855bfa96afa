/*
 * Stand-in for imaqio.dll, the native driver of an image-acquisition board's digital lines, and for
 * the board behind it; no such driver or board is on this machine. It serves the 24 imports of
 * src/CWIMAQIO.cs under the same names and arguments. It keeps the state of two boards, img0 and
 * img1, computes every answer from the calls made before it, and drives no hardware. The build
 * compiles it as libimaqio.dll.so (stubs/imaqio.targets).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* The status codes of CWIMAQIO.ErrorCodes. */
enum
{
    GOOD = 0,
    DEVICE_NOT_FOUND = -1074266112,
    DEVICE_IN_USE = -1074266111,
    BAD_POINTER = -1074266110,
    OUT_OF_MEMORY = -1074266109,
    BITSTREAM_NOT_FOUND = -1074266108,
    ERROR_TEXT_TOO_SHORT = -1074266107,
    INTERNAL_ERROR = -1074266106,
    ERROR_NOT_FOUND = -1074266105,
    BAD_SESSION = -1074266104,
    PARAMETER_OUT_OF_RANGE = -1074266103,
    INSTALLATION_CORRUPT = -1074266102
};

/* The values of the enumerations of CWIMAQIO that the stand-in tells apart. */
enum { RISING, FALLING, HIGH, LOW, HI_Z };
enum { ENCODER_TICKS = 4, MICROSECONDS = 5 };
enum { TYPES = 7, TTL_OUT = 6 };
enum { POLARITY_HIGH_TRUE, POLARITY_LOW_TRUE };
enum { PULSE_MODE_TRAIN = 1, PULSE_MODE_SINGLE_REARM = 3 };
enum { ATTRIBUTES = 5, WATCHDOG_STATUS = 3 };
enum { INDICATOR_ONLY, ASSERT_TTL_OUT_0, SHUTDOWN };
enum { ANY_EDGE, RISING_EDGE, FALLING_EDGE, NOT_CONFIGURED = -1 };

enum { LINES = 8, PULSES = 32 };
enum { PULSE_FREE, PULSE_STOPPED, PULSE_RUNNING };

struct board
{
    const char *name;
    int32_t session;                    /* 0 while the board is closed */
    int32_t level[TYPES][LINES];
    int32_t shutdown_level[TYPES][LINES];
    int32_t detect_mode[TYPES][LINES];
    int32_t changed[TYPES][LINES];
    int32_t attribute[ATTRIBUTES];
    int32_t pulse[PULSES];              /* the state of pulse ID n is pulse[n - 1] */
    int32_t shutdown_enabled;
    int32_t watchdog_timeout;           /* milliseconds */
    int32_t watchdog_action;
    int32_t watchdog_armed;
    int32_t watchdog_expired;
    struct timespec watchdog_from;
};

static struct board boards[] = { { .name = "img0" }, { .name = "img1" } };
static int32_t last_session;

static int in_range(int32_t value, int32_t low, int32_t high)
{
    return value >= low && value <= high;
}

static int line_ok(int32_t type, int32_t line)
{
    return in_range(type, 0, TYPES - 1) && in_range(line, 0, LINES - 1);
}

static int is_level(int32_t level)
{
    return level == HIGH || level == LOW || level == HI_Z;
}

/* Moves a line to a level; an edge that fits the line's change-detect mode sets its flag. */
static void set_level(struct board *b, int32_t type, int32_t line, int32_t level)
{
    int was_high = b->level[type][line] == HIGH;
    int is_high = level == HIGH;
    int32_t mode = b->detect_mode[type][line];
    if (was_high != is_high && (mode == ANY_EDGE || mode == (is_high ? RISING_EDGE : FALLING_EDGE)))
    {
        b->changed[type][line] = 1;
    }
    b->level[type][line] = level;
}

static void check_watchdog(struct board *b)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    int64_t elapsed_ns = (int64_t)(now.tv_sec - b->watchdog_from.tv_sec) * 1000000000
        + (now.tv_nsec - b->watchdog_from.tv_nsec);
    if (!b->watchdog_armed || b->watchdog_expired || elapsed_ns <= (int64_t)b->watchdog_timeout * 1000000)
    {
        return;
    }
    b->watchdog_expired = 1;
    if (b->watchdog_action == ASSERT_TTL_OUT_0)
    {
        set_level(b, TTL_OUT, 0, HIGH);
    }
    else if (b->watchdog_action == SHUTDOWN && b->shutdown_enabled)
    {
        for (int32_t type = 0; type < TYPES; type++)
        {
            for (int32_t line = 0; line < LINES; line++)
            {
                set_level(b, type, line, b->shutdown_level[type][line]);
            }
        }
    }
}

/* The board open under sessionID, its watchdog checked first, or NULL. */
static struct board *board_of(int32_t sessionID)
{
    for (size_t i = 0; i < sizeof boards / sizeof boards[0]; i++)
    {
        if (sessionID != 0 && boards[i].session == sessionID)
        {
            check_watchdog(&boards[i]);
            return &boards[i];
        }
    }
    return NULL;
}

/*
 * Finds the board open under sessionID: BAD_SESSION where there is none, else PARAMETER_OUT_OF_RANGE
 * where the line, or another argument that the caller checked (valid), is out of range, else GOOD.
 */
static int32_t find_line(int32_t sessionID, int32_t type, int32_t line, int valid, struct board **b)
{
    *b = board_of(sessionID);
    if (!*b)
    {
        return BAD_SESSION;
    }
    return line_ok(type, line) && valid ? GOOD : PARAMETER_OUT_OF_RANGE;
}

int32_t imaqIOOpen(const char *deviceName, int32_t *sessionID)
{
    if (!deviceName)
    {
        return BAD_POINTER;
    }
    for (size_t i = 0; i < sizeof boards / sizeof boards[0]; i++)
    {
        struct board *b = &boards[i];
        if (strcmp(deviceName, b->name) != 0)
        {
            continue;
        }
        if (b->session)
        {
            return DEVICE_IN_USE;
        }
        const char *name = b->name;
        memset(b, 0, sizeof *b);
        b->name = name;
        for (int32_t type = 0; type < TYPES; type++)
        {
            for (int32_t line = 0; line < LINES; line++)
            {
                b->level[type][line] = LOW;
                b->shutdown_level[type][line] = HI_Z;
                b->detect_mode[type][line] = NOT_CONFIGURED;
            }
        }
        b->session = *sessionID = ++last_session;
        return GOOD;
    }
    return DEVICE_NOT_FOUND;
}

int32_t imaqIOClose(int32_t sessionID)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    b->session = 0;
    return GOOD;
}

int32_t imaqIORead(int32_t sessionID, int32_t signalType, int32_t signalNumber, int32_t *signalValue)
{
    struct board *b;
    int32_t status = find_line(sessionID, signalType, signalNumber, 1, &b);
    if (status == GOOD)
    {
        *signalValue = b->level[signalType][signalNumber];
    }
    return status;
}

int32_t imaqIODrive(int32_t sessionID, int32_t signalType, int32_t signalNumber, int32_t signalValue)
{
    struct board *b;
    int32_t status = find_line(sessionID, signalType, signalNumber, is_level(signalValue), &b);
    if (status == GOOD)
    {
        set_level(b, signalType, signalNumber, signalValue);
    }
    return status;
}

int32_t imaqIOPulseCreate(int32_t sessionID,
    int32_t delayTimebase,
    int32_t delay,
    int32_t widthTimebase,
    int32_t width,
    int32_t triggerSignalType,
    int32_t triggerSignalNumber,
    int32_t triggerSignalPolarity,
    int32_t outputSignalType,
    int32_t outputSignalNumber,
    int32_t outputSignalPolarity,
    int32_t pulseMode,
    int32_t *pulseID)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    if (!in_range(delayTimebase, ENCODER_TICKS, MICROSECONDS) || delay < 0
        || !in_range(widthTimebase, ENCODER_TICKS, MICROSECONDS) || width <= 0
        || !line_ok(triggerSignalType, triggerSignalNumber)
        || !in_range(triggerSignalPolarity, POLARITY_HIGH_TRUE, POLARITY_LOW_TRUE)
        || !line_ok(outputSignalType, outputSignalNumber)
        || !in_range(outputSignalPolarity, POLARITY_HIGH_TRUE, POLARITY_LOW_TRUE)
        || !in_range(pulseMode, PULSE_MODE_TRAIN, PULSE_MODE_SINGLE_REARM))
    {
        return PARAMETER_OUT_OF_RANGE;
    }
    for (int32_t i = 0; i < PULSES; i++)
    {
        if (b->pulse[i] == PULSE_FREE)
        {
            b->pulse[i] = PULSE_STOPPED;
            *pulseID = i + 1;
            return GOOD;
        }
    }
    return OUT_OF_MEMORY;
}

/* Puts a live pulse into state; PULSE_FREE disposes of it. */
static int32_t set_pulse(int32_t sessionID, int32_t pulseID, int32_t state)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    if (!in_range(pulseID, 1, PULSES) || b->pulse[pulseID - 1] == PULSE_FREE)
    {
        return PARAMETER_OUT_OF_RANGE;
    }
    b->pulse[pulseID - 1] = state;
    return GOOD;
}

int32_t imaqIOPulseStart(int32_t sessionID, int32_t pulseID)
{
    return set_pulse(sessionID, pulseID, PULSE_RUNNING);
}

int32_t imaqIOPulseStop(int32_t sessionID, int32_t pulseID)
{
    return set_pulse(sessionID, pulseID, PULSE_STOPPED);
}

int32_t imaqIOPulseDispose(int32_t sessionID, int32_t pulseID)
{
    return set_pulse(sessionID, pulseID, PULSE_FREE);
}

int32_t imaqIOGetAttribute(int32_t sessionID, int32_t attribute, int32_t *val)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    if (!in_range(attribute, 0, ATTRIBUTES - 1))
    {
        return PARAMETER_OUT_OF_RANGE;
    }
    *val = attribute == WATCHDOG_STATUS ? b->watchdog_expired : b->attribute[attribute];
    return GOOD;
}

int32_t imaqIOSetAttribute(int32_t sessionID, int32_t attribute, int32_t val)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    if (!in_range(attribute, 0, ATTRIBUTES - 1) || attribute == WATCHDOG_STATUS)
    {
        return PARAMETER_OUT_OF_RANGE;
    }
    b->attribute[attribute] = val;
    return GOOD;
}

int32_t imaqIOWatchdogConfigure(int32_t sessionID, int32_t timeout, int32_t expirationAction)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    if (timeout <= 0 || !in_range(expirationAction, INDICATOR_ONLY, SHUTDOWN))
    {
        return PARAMETER_OUT_OF_RANGE;
    }
    b->watchdog_timeout = timeout;
    b->watchdog_action = expirationAction;
    return GOOD;
}

int32_t imaqIOWatchdogArm(int32_t sessionID)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    b->watchdog_armed = 1;
    clock_gettime(CLOCK_MONOTONIC, &b->watchdog_from);
    return GOOD;
}

int32_t imaqIOWatchdogClear(int32_t sessionID)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    b->watchdog_armed = 0;
    b->watchdog_expired = 0;
    return GOOD;
}

int32_t imaqIOWatchdogWhack(int32_t sessionID)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    clock_gettime(CLOCK_MONOTONIC, &b->watchdog_from);
    return GOOD;
}

static const struct
{
    int32_t code;
    const char *text;
} error_texts[] =
{
    { GOOD, "The call succeeded." },
    { DEVICE_NOT_FOUND, "No board of that name is on this machine." },
    { DEVICE_IN_USE, "The board is already open in another session." },
    { BAD_POINTER, "A pointer argument was null." },
    { OUT_OF_MEMORY, "There was not enough memory to finish the call." },
    { BITSTREAM_NOT_FOUND, "The board's firmware image could not be found." },
    { ERROR_TEXT_TOO_SHORT, "The space given for the error text is too short." },
    { INTERNAL_ERROR, "The driver met an internal fault." },
    { ERROR_NOT_FOUND, "There is no text for that status code." },
    { BAD_SESSION, "The session ID is not that of an open session." },
    { PARAMETER_OUT_OF_RANGE, "An argument lies outside the values it may take." },
    { INSTALLATION_CORRUPT, "The driver's installation is damaged." },
};

/*
 * The text goes out as a BSTR that .NET frees: UTF-16 ending in a 0, its length in bytes in the 4
 * bytes just before it, in a block from malloc that starts sizeof(void *) before the text.
 */
int32_t imaqIOGetErrorTextVB(int32_t errorCode, uint16_t **errorMessage)
{
    *errorMessage = NULL;
    for (size_t i = 0; i < sizeof error_texts / sizeof error_texts[0]; i++)
    {
        if (error_texts[i].code != errorCode)
        {
            continue;
        }
        const char *text = error_texts[i].text;
        uint32_t bytes = 2 * (uint32_t)strlen(text);
        char *block = malloc(sizeof(void *) + bytes + 2);
        if (!block)
        {
            return OUT_OF_MEMORY;
        }
        memcpy(block + sizeof(void *) - 4, &bytes, 4);
        uint16_t *message = (uint16_t *)(block + sizeof(void *));
        for (uint32_t c = 0; 2 * c <= bytes; c++)
        {
            message[c] = (unsigned char)text[c];
        }
        *errorMessage = message;
        return GOOD;
    }
    return ERROR_NOT_FOUND;
}

int32_t imaqIOSetShutdownState(int32_t sessionID, int32_t signalType, int32_t signalNumber, int32_t value)
{
    struct board *b;
    int32_t status = find_line(sessionID, signalType, signalNumber, is_level(value), &b);
    if (status == GOOD)
    {
        b->shutdown_level[signalType][signalNumber] = value;
    }
    return status;
}

int32_t imaqIOGetShutdownState(int32_t sessionID, int32_t signalType, int32_t signalNumber, int32_t *value)
{
    struct board *b;
    int32_t status = find_line(sessionID, signalType, signalNumber, 1, &b);
    if (status == GOOD)
    {
        *value = b->shutdown_level[signalType][signalNumber];
    }
    return status;
}

int32_t imaqIOEnableShutdown(int32_t sessionID, int32_t enableShutdown)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    b->shutdown_enabled = enableShutdown != 0;
    return GOOD;
}

int32_t imaqIOQueryShutdown(int32_t sessionID, int32_t *shutdownEnabled)
{
    struct board *b = board_of(sessionID);
    if (!b)
    {
        return BAD_SESSION;
    }
    *shutdownEnabled = b->shutdown_enabled;
    return GOOD;
}

int32_t imaqIOChangeDetectConfigure(int32_t sessionID, int32_t triggerType, int32_t triggerNumber, int32_t detectMode, int32_t filter)
{
    struct board *b;
    int32_t status = find_line(sessionID, triggerType, triggerNumber, in_range(detectMode, ANY_EDGE, FALLING_EDGE), &b);
    (void)filter;
    if (status == GOOD)
    {
        b->detect_mode[triggerType][triggerNumber] = detectMode;
        b->changed[triggerType][triggerNumber] = 0;
    }
    return status;
}

/* find_line for a line whose change detection is configured. */
static int32_t find_detect_line(int32_t sessionID, int32_t type, int32_t line, struct board **b)
{
    int32_t status = find_line(sessionID, type, line, 1, b);
    return status == GOOD && (*b)->detect_mode[type][line] == NOT_CONFIGURED ? PARAMETER_OUT_OF_RANGE : status;
}

int32_t imaqIOChangeDetectQuery(int32_t sessionID, int32_t triggerType, int32_t triggerNumber, int32_t *changed)
{
    struct board *b;
    int32_t status = find_detect_line(sessionID, triggerType, triggerNumber, &b);
    if (status == GOOD)
    {
        *changed = b->changed[triggerType][triggerNumber];
    }
    return status;
}

int32_t imaqIOChangeDetectReset(int32_t sessionID, int32_t triggerType, int32_t triggerNumber)
{
    struct board *b;
    int32_t status = find_detect_line(sessionID, triggerType, triggerNumber, &b);
    if (status == GOOD)
    {
        b->changed[triggerType][triggerNumber] = 0;
    }
    return status;
}
