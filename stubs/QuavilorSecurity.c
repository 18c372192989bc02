/* Stand-in for the Quavilor Security client, built as QuavilorSecurity.exe, a native program so
 * that Process.GetProcessesByName finds it. Started plainly it stays up until it is ended, as the
 * client does. With /UNINSTALL_PW it stands for the password window and always refuses: it exits 1
 * at once. */
#include <string.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    if (argc > 1 && strcmp(argv[1], "/UNINSTALL_PW") == 0)
        return 1;
    for (;;)
        pause();
}
