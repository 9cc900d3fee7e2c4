/* Stand-in for the two functions of Windows' user32.dll that src/EeePlay.cs imports; Mono finds it as
   libuser32.so. SetWindowLong keeps the new procedure for the window and returns the one before it
   (zero at first); CallWindowProc calls the procedure it is given, and returns zero when there is none. */
#include <stdint.h>
#include <stdlib.h>

typedef intptr_t (*WindowProcedure)(intptr_t hWnd, int msg, intptr_t wParam, intptr_t lParam);

static struct Window { intptr_t handle; WindowProcedure procedure; struct Window *next; } *windows;

WindowProcedure SetWindowLong(intptr_t hWnd, int nIndex, WindowProcedure procedure)
{
	struct Window *window = windows;
	while (window && window->handle != hWnd)
		window = window->next;
	if (!window) {
		window = calloc(1, sizeof *window);
		window->handle = hWnd;
		window->next = windows;
		windows = window;
	}
	WindowProcedure before = window->procedure;
	window->procedure = procedure;
	return before;
}

intptr_t CallWindowProc(WindowProcedure procedure, intptr_t hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
	return procedure ? procedure(hWnd, msg, wParam, lParam) : 0;
}
