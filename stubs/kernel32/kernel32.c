/* Stand-in for the one system call of the desktop OS that the plug-in imports from kernel32.dll
 * (GetSystemDefaultLCID). Mono maps kernel32.dll to this library through the plug-in's .dll.config.
 * It answers from the machine's locale (LC_ALL, LC_MESSAGES or LANG, as "ll_CC"): the primary
 * language identifier of the language code with the default sublanguage (1), or 0 (neutral) when
 * the locale names no language that this table knows. */
#include <stdlib.h>
#include <string.h>

static const struct { const char *code; int primary; } languages[] = {
    { "ar", 0x01 }, { "bg", 0x02 }, { "ca", 0x03 }, { "zh", 0x04 }, { "cs", 0x05 }, { "da", 0x06 },
    { "de", 0x07 }, { "el", 0x08 }, { "en", 0x09 }, { "es", 0x0a }, { "fi", 0x0b }, { "fr", 0x0c },
    { "he", 0x0d }, { "hu", 0x0e }, { "is", 0x0f }, { "it", 0x10 }, { "ja", 0x11 }, { "ko", 0x12 },
    { "nl", 0x13 }, { "nb", 0x14 }, { "pl", 0x15 }, { "pt", 0x16 }, { "ro", 0x18 }, { "ru", 0x19 },
    { "hr", 0x1a }, { "sk", 0x1b }, { "sv", 0x1d }, { "th", 0x1e }, { "tr", 0x1f }, { "uk", 0x22 },
};

static const char *locale_name(void)
{
    const char *names[] = { "LC_ALL", "LC_MESSAGES", "LANG" };
    for (size_t i = 0; i < sizeof names / sizeof names[0]; i++) {
        const char *value = getenv(names[i]);
        if (value != NULL && value[0] != '\0') {
            return value;
        }
    }
    return "";
}

int GetSystemDefaultLCID(void)
{
    const char *name = locale_name();
    for (size_t i = 0; i < sizeof languages / sizeof languages[0]; i++) {
        if (strncmp(name, languages[i].code, 2) == 0 && (name[2] == '\0' || name[2] == '_' || name[2] == '.')) {
            return (1 << 10) | languages[i].primary;
        }
    }
    return 0;
}
