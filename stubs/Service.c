/*
 * Stand-in for the service that Bootstrapper.exe starts from <InstallFolder>/current/service/
 * Service.exe, a separate program that can't be had here. It is native, so that the launcher's
 * running-service check finds it by name and path. It writes the arguments it got on one line
 * (an argument that holds a space in double quotes), to stdout and appended to Service.log
 * beside it, then stays up about 3 seconds and exits 0.
 */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

int main(int argc, char **argv) {
  char line[8192] = "", path[4096];
  for (int i = 1; i < argc; i++) {
    const char *quote = strchr(argv[i], ' ') ? "\"" : "";
    snprintf(line + strlen(line), sizeof line - strlen(line), "%s%s%s%s",
             i > 1 ? " " : "", quote, argv[i], quote);
  }
  printf("%s\n", line);
  fflush(stdout);
  ssize_t n = readlink("/proc/self/exe", path, sizeof path - 16);
  if (n > 0) {
    path[n] = 0;
    strcpy(strrchr(path, '/') + 1, "Service.log");
    FILE *log = fopen(path, "a");
    if (log) {
      fprintf(log, "%s\n", line);
      fclose(log);
    }
  }
  sleep(3);
  return 0;
}
