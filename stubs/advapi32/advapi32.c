/* Stand-in for the three Windows registry calls that BrareRio.Registry.GetKeyValue32 makes through
 * P/Invoke (advapi32.dll). Mono loads it as libadvapi32.so. It reads the store that Mono's
 * Microsoft.Win32.Registry writes: for HKEY_LOCAL_MACHINE,
 * /etc/mono/registry/LocalMachine/<lower-case key path>/values.xml. Only string values are read. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define HKEY_LOCAL_MACHINE 0x80000002UL
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234
#define REG_SZ 1

/* The handle is the key's folder. */
int RegOpenKeyEx(unsigned long hKey, const char *subKey, unsigned int options, int sam, char **phkResult)
{
  const char *root = "/etc/mono/registry/LocalMachine/";
  char *path;
  size_t i, n;
  FILE *f;
  (void)options; (void)sam;
  if (hKey != HKEY_LOCAL_MACHINE || subKey == NULL) return ERROR_FILE_NOT_FOUND;
  n = strlen(root);
  path = malloc(n + strlen(subKey) + sizeof("/values.xml"));
  strcpy(path, root);
  for (i = 0; subKey[i]; i++)
    path[n + i] = subKey[i] == '\\' ? '/' : (char)tolower((unsigned char)subKey[i]);
  strcpy(path + n + i, "/values.xml");
  f = fopen(path, "r");
  if (f == NULL) { free(path); return ERROR_FILE_NOT_FOUND; }
  fclose(f);
  path[n + i] = '\0';
  *phkResult = path;
  return ERROR_SUCCESS;
}

/* Undoes the XML escapes in place. */
static void unescape(char *s)
{
  static const char *names[] = { "&amp;", "&lt;", "&gt;", "&quot;", "&apos;" };
  static const char chars[] = { '&', '<', '>', '"', '\'' };
  char *out = s;
  while (*s)
  {
    int k, done = 0;
    for (k = 0; k < 5 && !done; k++)
      if (strncmp(s, names[k], strlen(names[k])) == 0) { *out++ = chars[k]; s += strlen(names[k]); done = 1; }
    if (!done) *out++ = *s++;
  }
  *out = '\0';
}

/* Finds <value name="NAME" type="string">TEXT</value>; the name ignores case. */
static char *findValue(const char *key, const char *name)
{
  char file[4096], *xml, *p, *result = NULL;
  long size;
  FILE *f;
  snprintf(file, sizeof file, "%s/values.xml", key);
  f = fopen(file, "r");
  if (f == NULL) return NULL;
  fseek(f, 0, SEEK_END);
  size = ftell(f);
  fseek(f, 0, SEEK_SET);
  xml = calloc(size + 1, 1);
  if (fread(xml, 1, size, f) != (size_t)size) size = 0;
  fclose(f);
  for (p = strstr(xml, "<value name=\""); p != NULL && result == NULL; p = strstr(p + 1, "<value name=\""))
  {
    char *start = p + strlen("<value name=\""), *end = strchr(start, '"'), *text, *close;
    if (end == NULL) break;
    *end = '\0';
    unescape(start);
    if (strcasecmp(start, name) != 0) { p = end; continue; }
    text = strstr(end + 1, "type=\"string\">");
    close = text ? strstr(text, "</value>") : NULL;
    if (text == NULL || close == NULL || strchr(end + 1, '>') < text) break;
    text += strlen("type=\"string\">");
    *close = '\0';
    unescape(text);
    result = strdup(text);
  }
  free(xml);
  return result;
}

/* With no buffer, only the size (with the terminating zero) is given back. */
int RegQueryValueEx(const char *hKey, const char *valueName, int reserved, unsigned int *type, char *data, unsigned int *cbData)
{
  char *value = findValue(hKey, valueName ? valueName : "");
  unsigned int needed;
  (void)reserved;
  if (value == NULL) return ERROR_FILE_NOT_FOUND;
  needed = (unsigned int)strlen(value) + 1;
  *type = REG_SZ;
  if (data != NULL)
  {
    if (*cbData < needed) { *cbData = needed; free(value); return ERROR_MORE_DATA; }
    memcpy(data, value, needed);
  }
  *cbData = needed;
  free(value);
  return ERROR_SUCCESS;
}

/* Frees the handle that RegOpenKeyEx gave. */
int RegCloseKey(char *hKey)
{
  free(hKey);
  return ERROR_SUCCESS;
}
