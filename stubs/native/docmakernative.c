/* Stand-in for the Windows DLL functions the project's own code imports: oleacc GetRoleText,
   url.dll InetIsOffline and kernel32 GetLongPathName (mapped by <dllmap> in each .dll.config). */
#include <string.h>
#include <sys/stat.h>
#include <ifaddrs.h>
#include <net/if.h>

/* The English role texts of the standard MSAA roles (ROLE_SYSTEM_*), indexed by role. */
static const char *const roles[] = {
	"unknown object", "title bar", "menu bar", "scroll bar", "grip", "sound", "cursor", "caret",
	"alert", "window", "client", "popup menu", "menu item", "tool tip", "application",
	"document", "pane", "chart", "dialog", "border", "grouping", "separator", "tool bar",
	"status bar", "table", "column header", "row header", "column", "row", "cell", "link",
	"help balloon", "character", "list", "list item", "outline", "outline item", "page tab",
	"property page", "indicator", "graphic", "text", "editable text", "push button",
	"check box", "radio button", "combo box", "drop down", "progress bar", "dial",
	"hot key field", "slider", "spin box", "diagram", "animation", "equation",
	"drop down button", "menu button", "grid drop down button", "white space",
	"page tab list", "clock", "split button", "IP address", "outline button"
};

/* Copies the role's text, cut to the buffer and terminated; returns the characters copied
   (the text's length when text is NULL), 0 for a role that has no text. */
unsigned int GetRoleText(unsigned int role, char *text, unsigned int max)
{
	if (role >= sizeof roles / sizeof roles[0])
		return 0;
	size_t n = strlen(roles[role]);
	if (!text)
		return n;
	if (max == 0)
		return 0;
	if (n > max - 1)
		n = max - 1;
	memcpy(text, roles[role], n);
	text[n] = 0;
	return n;
}

/* TRUE when no network interface other than loopback is up and running. */
int InetIsOffline(unsigned int flags)
{
	struct ifaddrs *list, *p;
	int offline = 1;
	if (getifaddrs(&list) != 0)
		return 1;
	for (p = list; p; p = p->ifa_next)
		if ((p->ifa_flags & (IFF_UP | IFF_RUNNING)) == (IFF_UP | IFF_RUNNING) && !(p->ifa_flags & IFF_LOOPBACK))
			offline = 0;
	freeifaddrs(list);
	return offline;
}

/* This file system has no short names: an existing path is its own long form. Returns the
   length copied, the size needed (with the terminator) when the buffer is too small, 0 when
   the path does not exist. */
int GetLongPathName(const char *shortPath, char *longPath, int size)
{
	struct stat st;
	int n = (int)strlen(shortPath);
	if (stat(shortPath, &st) != 0)
		return 0;
	if (n >= size)
		return n + 1;
	memcpy(longPath, shortPath, n + 1);
	return n;
}
