/* Stand-in for the kernel32.dll functions that SSInstaller imports, built as libKernel32.so:
 * UI languages from the POSIX locale, ini files read as UTF-8. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static const char *locales[] = { "ko_KR", "en_US", "en_GB", "es_MX", "es_ES", "pt_BR", "zh_CN" };
static const unsigned short ids[] = { 0x0412, 0x0409, 0x0809, 0x080A, 0x0C0A, 0x0416, 0x0804 };

/* Maps the language_TERRITORY part of a locale such as "ko_KR.UTF-8" to a Windows language id. */
static unsigned short language_id(const char *locale)
{
    size_t i, length = locale ? strcspn(locale, ".@") : 0;
    for (i = 0; i < sizeof ids / sizeof ids[0]; i++)
        if (length == 5 && strncmp(locale, locales[i], 5) == 0)
            return ids[i];
    return 0x0409;
}

unsigned short GetSystemDefaultUILanguage(void)
{
    return language_id(getenv("LANG"));
}

unsigned short GetUserDefaultUILanguage(void)
{
    const char *value = getenv("LC_ALL");
    if (!value || !*value)
        value = getenv("LC_MESSAGES");
    if (!value || !*value)
        value = getenv("LANG");
    return language_id(value);
}

static char *trim(char *text)
{
    char *end = text + strlen(text);
    while (isspace((unsigned char)*text))
        text++;
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal, int size, const char *filePath)
{
    char path[4096], line[4096], *p, *text, *equals;
    const char *value = def ? def : "";
    int in_section = 0, length;
    FILE *file;

    snprintf(path, sizeof path, "%s", filePath);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    file = fopen(path, "r");
    while (file && fgets(line, sizeof line, file))
    {
        text = trim(line);
        if (*text == '[')
        {
            text[strcspn(text, "]")] = '\0';
            in_section = strcasecmp(trim(text + 1), section) == 0;
        }
        else if (in_section && (equals = strchr(text, '=')))
        {
            *equals = '\0';
            if (strcasecmp(trim(text), key) == 0)
            {
                value = trim(equals + 1);
                break;
            }
        }
    }
    length = (int)strlen(value) < size - 1 ? (int)strlen(value) : size - 1;
    memcpy(retVal, value, length);
    retVal[length] = '\0';
    if (file)
        fclose(file);
    return length;
}
