/*
 * Stand-in for the system updater's COM server, which can't be had here. Built to libole32.so,
 * it exports CoCreateInstance, which Mono calls to activate a COM class, and hands out native COM
 * objects for the five interfaces in src/GoogleUpdate3Lib: the updater's web object, an app
 * bundle, an app, an app command and an app's current state. Each vtable holds IUnknown's three
 * slots, IDispatch's four (which answer E_NOTIMPL), then the interface's members in the order
 * they are declared there. Strings are BSTRs as Mono lays them out on Linux: a 4-byte byte length,
 * then UTF-16 and a 0, freed by Mono with free(p - 4).
 *
 * It does with what the installer registered what the updater would do: an installed app exists
 * when its key SOFTWARE\WOW6432Node\Google\Update\Clients\{id} is in Mono's registry store
 * (MONO_REGISTRY_PATH, else /etc/mono/registry), and its command {name} is the CommandLine value
 * of the key Commands\{name} under it. Executing a command replaces %1 to %9 with the string
 * arguments, splits the line as Windows does (spaces separate, double quotes group; no shell),
 * and starts it with its output captured. The update steps move an app from Init through
 * UpdateAvailable (or NoUpdate, see CheckForUpdate) and ReadyToInstall to InstallComplete; cancel
 * ends it in Error, canceled.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

typedef int32_t HRESULT;
typedef uint16_t *BSTR;
typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
// A VARIANT as Mono passes it by value: its type, then the value at offset 8.
typedef struct { uint16_t type, reserved[3]; void *value, *extra; } VARIANT;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_UNEXPECTED ((HRESULT)0x8000FFFF)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_FAIL ((HRESULT)0x80004005)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define VT_BSTR 8

// The updater's numbers, as in OmahaEnums.cs.
enum { StateInit = 1, StateUpdateAvailable = 4, StateReadyToInstall = 11,
       StateInstallComplete = 14, StateNoUpdate = 16, StateError = 17 };
enum { CommandInit = 1, CommandRunning = 2, CommandError = 3, CommandComplete = 4 };

typedef struct Object Object;
struct Object { void **vtable; int refs; void (*destroy)(Object *); };
typedef struct { Object base; char *id; int state; } App;
typedef struct { Object base; App *app; } Bundle;
typedef struct { Object base; int state; } State;
typedef struct {
  Object base;
  char *command_line, *output;
  size_t length;
  uint32_t status, exit_code;
  pid_t pid;
  int pipe;
} Command;

static HRESULT QueryInterface(Object *self, const GUID *iid, void **out) {
  __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
  *out = self;
  return S_OK;
}

static uint32_t AddRef(Object *self) {
  return __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t Release(Object *self) {
  int refs = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
  if (refs == 0) {
    if (self->destroy) self->destroy(self);
    free(self);
  }
  return refs;
}

static HRESULT NotImplemented(void) { return E_NOTIMPL; }

#define IDISPATCH_SLOTS (void *)QueryInterface, (void *)AddRef, (void *)Release, \
    (void *)NotImplemented, (void *)NotImplemented, (void *)NotImplemented, (void *)NotImplemented

static void *NewObject(size_t size, void **vtable, void (*destroy)(Object *)) {
  Object *object = calloc(1, size);
  object->vtable = vtable;
  object->refs = 1;
  object->destroy = destroy;
  return object;
}

static BSTR ToBstr(const char *text, size_t length) {
  size_t left = length * 2, in_left = length;
  char *block = malloc(4 + left + 2), *out = block + 4, *in = (char *)text;
  iconv_t to_utf16 = iconv_open("UTF-16LE", "UTF-8");
  // A byte that is not UTF-8 is skipped.
  while (iconv(to_utf16, &in, &in_left, &out, &left) == (size_t)-1 && errno == EILSEQ) {
    in++;
    in_left--;
  }
  iconv_close(to_utf16);
  *(uint32_t *)block = out - (block + 4);
  out[0] = out[1] = 0;
  return (BSTR)(block + 4);
}

static char *FromBstr(BSTR text) {
  size_t in_left = text ? ((uint32_t *)text)[-1] : 0, left = in_left * 2;
  char *result = calloc(1, left + 1), *out = result, *in = (char *)text;
  iconv_t to_utf8 = iconv_open("UTF-8", "UTF-16LE");
  iconv(to_utf8, &in, &in_left, &out, &left);
  iconv_close(to_utf8);
  return result;
}

// The folder of the app's client key, or of one of its commands, in Mono's registry store, which
// keeps every key name lower-cased.
static char *ClientKeyFolder(const char *app_id, const char *command) {
  const char *store = getenv("MONO_REGISTRY_PATH");
  char *folder, *key;
  asprintf(&key, command ? "%s/commands/%s" : "%s", app_id, command);
  for (char *c = key; *c; c++) *c = tolower((unsigned char)*c);
  asprintf(&folder, "%s/LocalMachine/software/wow6432node/google/update/clients/%s",
           store && *store ? store : "/etc/mono/registry", key);
  free(key);
  return folder;
}

// Reads a string value of the app's client key or command, as Mono's store writes it in
// values.xml.
static char *ReadValue(const char *app_id, const char *command, const char *name) {
  char *folder = ClientKeyFolder(app_id, command), *path, *pattern, *xml = NULL, *result = NULL;
  size_t size = 0;
  asprintf(&path, "%s/values.xml", folder);
  FILE *file = fopen(path, "r");
  if (file) {
    getdelim(&xml, &size, 0, file);
    fclose(file);
  }
  asprintf(&pattern, "name=\"%s\"", name);
  char *value = xml ? strstr(xml, pattern) : NULL;
  char *start = value ? strchr(value, '>') : NULL, *end = start ? strstr(start, "</value>") : NULL;
  if (end) {
    static const char *entities[][2] = {
        {"&lt;", "<"}, {"&gt;", ">"}, {"&quot;", "\""}, {"&apos;", "'"}, {"&amp;", "&"}};
    char *out = result = calloc(1, end - start);
    for (char *c = start + 1; c < end;) {
      size_t i = 0;
      while (i < 5 && strncmp(c, entities[i][0], strlen(entities[i][0])) != 0) i++;
      *out++ = i < 5 ? entities[i][1][0] : *c;
      c += i < 5 ? strlen(entities[i][0]) : 1;
    }
  }
  free(xml);
  free(pattern);
  free(path);
  free(folder);
  return result;
}

// ICurrentState: a snapshot of the app's state; its other numbers are 0, its strings empty.
static HRESULT GetStateValue(State *self, int32_t *out) { *out = self->state; return S_OK; }
static HRESULT GetZero(State *self, int32_t *out) { *out = 0; return S_OK; }
static HRESULT GetEmpty(State *self, BSTR *out) { *out = ToBstr("", 0); return S_OK; }
// Only cancel ends an app in Error here.
static HRESULT GetIsCanceled(State *self, int16_t *out) {
  *out = self->state == StateError ? -1 : 0;
  return S_OK;
}
static void *StateVtable[] = {
    IDISPATCH_SLOTS, GetStateValue, GetEmpty, GetZero, GetZero, GetZero, GetZero,
    GetIsCanceled, GetZero, GetZero, GetEmpty, GetZero};

// IAppCommandWeb.
static void DestroyCommand(Object *self) {
  Command *command = (Command *)self;
  if (command->status == CommandRunning) close(command->pipe);
  free(command->command_line);
  free(command->output);
}

// Takes what the running command printed, and its exit code once it has ended.
static void Poll(Command *self) {
  if (self->status != CommandRunning) return;
  int wait_status;
  pid_t ended = waitpid(self->pid, &wait_status, WNOHANG);
  char chunk[4096];
  ssize_t n;
  while ((n = read(self->pipe, chunk, sizeof chunk)) > 0) {
    self->output = realloc(self->output, self->length + n);
    memcpy(self->output + self->length, chunk, n);
    self->length += n;
  }
  if (ended == self->pid) {
    self->exit_code = WIFEXITED(wait_status) ? WEXITSTATUS(wait_status)
                                             : 128 + WTERMSIG(wait_status);
    self->status = CommandComplete;
    close(self->pipe);
  }
}

static HRESULT GetStatus(Command *self, uint32_t *out) {
  Poll(self);
  *out = self->status;
  return S_OK;
}

static HRESULT GetExitCode(Command *self, uint32_t *out) { *out = self->exit_code; return S_OK; }

static HRESULT GetOutput(Command *self, BSTR *out) {
  *out = ToBstr(self->output ? self->output : "", self->length);
  return S_OK;
}

// Splits the line in place into the words that it returns.
static char **SplitCommandLine(char *line) {
  char **argv = calloc(strlen(line) + 2, sizeof *argv), *out = line;
  int argc = 0, quoted = 0, in_word = 0;
  for (char *c = line; *c; c++) {
    if (!quoted && (*c == ' ' || *c == '\t')) {
      if (in_word) *out++ = 0;
      in_word = 0;
      continue;
    }
    if (!in_word) argv[argc++] = out;
    in_word = 1;
    if (*c == '"') quoted = !quoted; else *out++ = *c;
  }
  *out = 0;
  return argv;
}

static HRESULT Execute(Command *self, VARIANT arg1, VARIANT arg2, VARIANT arg3, VARIANT arg4,
                       VARIANT arg5, VARIANT arg6, VARIANT arg7, VARIANT arg8, VARIANT arg9) {
  VARIANT args[] = {arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9};
  char *line = NULL;
  size_t size = 0;
  FILE *text = open_memstream(&line, &size);
  for (const char *c = self->command_line; *c; c++) {
    if (c[0] == '%' && c[1] >= '1' && c[1] <= '9') {
      VARIANT *arg = &args[*++c - '1'];
      char *value = arg->type == VT_BSTR ? FromBstr(arg->value) : calloc(1, 1);
      fputs(value, text);
      free(value);
    } else {
      fputc(*c, text);
    }
  }
  fclose(text);
  char **argv = SplitCommandLine(line);
  int output[2];
  pipe2(output, O_CLOEXEC);
  posix_spawn_file_actions_t actions;
  posix_spawn_file_actions_init(&actions);
  posix_spawn_file_actions_addopen(&actions, 0, "/dev/null", O_RDONLY, 0);
  posix_spawn_file_actions_adddup2(&actions, output[1], 1);
  posix_spawn_file_actions_adddup2(&actions, output[1], 2);
  int failed = !argv[0] || posix_spawnp(&self->pid, argv[0], &actions, NULL, argv, environ);
  posix_spawn_file_actions_destroy(&actions);
  close(output[1]);
  if (failed) {
    close(output[0]);
    self->status = CommandError;
  } else {
    fcntl(output[0], F_SETFL, O_NONBLOCK);
    self->pipe = output[0];
    self->status = CommandRunning;
  }
  free(argv);
  free(line);
  return S_OK;
}

static void *CommandVtable[] = {IDISPATCH_SLOTS, GetStatus, GetExitCode, GetOutput, Execute};

// IAppWeb.
static void DestroyApp(Object *self) { free(((App *)self)->id); }

static HRESULT GetCommand(App *self, BSTR name, Object **out) {
  char *command_name = FromBstr(name);
  char *command_line = ReadValue(self->id, command_name, "CommandLine");
  free(command_name);
  *out = NULL;
  if (command_line) {
    Command *command = NewObject(sizeof(Command), CommandVtable, DestroyCommand);
    command->command_line = command_line;
    command->status = CommandInit;
    *out = &command->base;
  }
  return S_OK;
}

static HRESULT GetCurrentState(App *self, Object **out) {
  State *state = NewObject(sizeof(State), StateVtable, NULL);
  state->state = self->state;
  *out = &state->base;
  return S_OK;
}

static void *AppVtable[] = {IDISPATCH_SLOTS, GetCommand, GetCurrentState};

// IAppBundleWeb, which holds one app.
static void DestroyBundle(Object *self) {
  if (((Bundle *)self)->app) Release(&((Bundle *)self)->app->base);
}

static HRESULT AddApp(Bundle *self, BSTR id) {
  if (self->app) return E_UNEXPECTED;
  self->app = NewObject(sizeof(App), AppVtable, DestroyApp);
  self->app->id = FromBstr(id);
  self->app->state = StateInit;
  return S_OK;
}

static HRESULT CreateApp(Bundle *self, BSTR id, BSTR brand, BSTR language, BSTR ap) {
  return AddApp(self, id);
}

static HRESULT CreateInstalledApp(Bundle *self, BSTR id) {
  char *app_id = FromBstr(id), *folder = ClientKeyFolder(app_id, NULL);
  struct stat info;
  int installed = stat(folder, &info) == 0 && S_ISDIR(info.st_mode);
  free(folder);
  free(app_id);
  return installed ? AddApp(self, id) : E_FAIL;
}

static HRESULT GetAppWeb(Bundle *self, int32_t index, Object **out) {
  if (index != 0 || !self->app) return E_INVALIDARG;
  AddRef(&self->app->base);
  *out = &self->app->base;
  return S_OK;
}

static HRESULT Initialize(Bundle *self) { return S_OK; }

static HRESULT MoveApp(Bundle *self, int state) {
  if (!self->app) return E_UNEXPECTED;
  self->app->state = state;
  return S_OK;
}

// There is no update server: the version on offer is UPDATE_VERSION, and an app whose client key
// holds that version as pv has no update.
static HRESULT CheckForUpdate(Bundle *self) {
  if (!self->app) return E_UNEXPECTED;
  const char *offered = getenv("UPDATE_VERSION");
  char *installed = ReadValue(self->app->id, NULL, "pv");
  int available = offered && *offered && !(installed && strcmp(installed, offered) == 0);
  free(installed);
  return MoveApp(self, available ? StateUpdateAvailable : StateNoUpdate);
}

static HRESULT Download(Bundle *self) { return MoveApp(self, StateReadyToInstall); }
static HRESULT Install(Bundle *self) { return MoveApp(self, StateInstallComplete); }
static HRESULT Cancel(Bundle *self) { return MoveApp(self, StateError); }

static void *BundleVtable[] = {
    IDISPATCH_SLOTS, CreateApp, CreateInstalledApp, GetAppWeb, Initialize, CheckForUpdate,
    Download, Install, Cancel};

// IGoogleUpdate3Web.
static HRESULT CreateAppBundleWeb(Object *self, Object **out) {
  *out = NewObject(sizeof(Bundle), BundleVtable, DestroyBundle);
  return S_OK;
}

static void *WebVtable[] = {IDISPATCH_SLOTS, CreateAppBundleWeb};

HRESULT CoCreateInstance(const GUID *class_id, void *outer, uint32_t context, const GUID *iid,
                         void **out) {
  static const GUID web_class = {
      0x8A1D4361, 0x2C08, 0x4700, {0xA3, 0x51, 0x3E, 0xAA, 0x9C, 0xBF, 0xF5, 0xE4}};
  *out = NULL;
  if (memcmp(class_id, &web_class, sizeof web_class) != 0) return REGDB_E_CLASSNOTREG;
  *out = NewObject(sizeof(Object), WebVtable, NULL);
  return S_OK;
}
