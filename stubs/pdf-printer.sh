#!/usr/bin/env bash
# Stand-in for the printer, which is a device: CUPS with Debian's printer-driver-cups-pdf, a queue
# named PDF made the default, which writes each job as a PDF file (root's go to /root/PDF). It
# also installs what the build and tests need besides: Mono with Windows Forms, libgdiplus, xvfb
# and xauth. Run it as root; it only installs, starts or adds what is missing.
set -eu

missing=""
for p in mono-devel libgdiplus xvfb xauth cups printer-driver-cups-pdf; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $missing
fi

running() { [ "$(lpstat -r 2>/dev/null)" = "scheduler is running" ]; }
if ! running; then
    cupsd
    for i in $(seq 50); do running && break; sleep 0.2; done
fi

if ! lpstat -p PDF >/dev/null 2>&1; then
    lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd
fi
lpadmin -d PDF
