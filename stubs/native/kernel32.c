/* Stand-in for kernel32.dll's OutputDebugString (used by PPSaveRun), built as libkernel32.so:
   Mono on Linux has no kernel32. The message goes to an attached debugger's output on Windows and
   is dropped when none listens; no such debugger channel exists here, so it is always dropped. */

void OutputDebugString(const char *message)
{
	(void)message;
}
