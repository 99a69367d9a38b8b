#!/bin/sh
# Stand-in for the driver package's PowerScope_Driver\setup_driver.bat, which installs the USB
# driver on Windows. There is no driver to install here: it notes in the working folder that it ran.
echo "setup_driver.bat" >> setup_wizarder.log
