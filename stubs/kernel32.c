/*
 * Stand-in for the two kernel32.dll calls of PerformanceTesting (AllocConsole, FreeConsole),
 * which Mono does not have. Under Mono the program already writes to the terminal it was started
 * from, so both only report success. PerformanceTesting's build compiles this file into
 * libkernel32.so beside PerformanceTesting.exe, and the dllmap in PerformanceTesting.exe.config
 * points kernel32.dll at it.
 */
int AllocConsole(void) { return 1; }
int FreeConsole(void) { return 1; }
