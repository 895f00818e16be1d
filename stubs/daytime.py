#!/usr/bin/env python3
# Stand-in for a NIST time server: a daytime server (TCP port 13, or the port given) that answers
# each connection with the current UTC time in NIST's format, then closes it.
import datetime, socketserver, sys


class Daytime(socketserver.BaseRequestHandler):
    def handle(self):
        now = datetime.datetime.now(datetime.timezone.utc)
        mjd = (now.date() - datetime.date(1858, 11, 17)).days
        self.request.sendall(("\n%05d %s 00 0 0   0.0 UTC(NIST) * \n" % (mjd, now.strftime("%y-%m-%d %H:%M:%S"))).encode())


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("", int(sys.argv[1]) if len(sys.argv) > 1 else 13), Daytime).serve_forever()
