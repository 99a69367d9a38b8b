#!/bin/sh
# Stand-in for the driver package's set_limit.bat, run by setup_wizarder after the driver setup.
# It notes in the working folder that it ran.
echo "set_limit.bat" >> setup_wizarder.log
