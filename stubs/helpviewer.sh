#!/usr/bin/env bash
# Stand-in for the help viewer, which can't be had here: the program's Help.ShowHelp starts the
# program named by MONO_HELP_VIEWER with the page's url, such as .../InstallationMonitor.htm#main.
# This prints the page and the section asked for, and that section's text.
url="$1"
page="${url%%#*}"
section="${url#*#}"
[ "$section" = "$url" ] && section=""
echo "help viewer: page $page, section ${section:-(none)}"
if [ -n "$section" ]; then
    sed -n "/id=\"$section\"/,/<h2/p" "$page" | sed -e '$d' -e 's/<[^>]*>//g'
fi
