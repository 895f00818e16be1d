#!/usr/bin/env python3
# Stand-in for the error-report web service: an HTTP server on localhost (port given, default 8731)
# that takes ReportSystemException (SOAP 1.1, document/literal), appends each report as one line of
# JSON to the file given (default reports.log), and answers with the empty response.
import http.server, json, sys
import xml.etree.ElementTree as ET

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8731
LOG = sys.argv[2] if len(sys.argv) > 2 else "reports.log"
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"


class ReportError(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"])))
        call = body.find("{%s}Body" % SOAP)[0]
        namespace = call.tag[1:call.tag.index("}")]
        report = dict((field.tag.split("}")[1], field.text or "") for field in call)
        with open(LOG, "a") as log:
            log.write(json.dumps(report) + "\n")
        answer = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>'
                  '<ReportSystemExceptionResponse xmlns="%s" /></soap:Body></soap:Envelope>' % (SOAP, namespace)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)


http.server.ThreadingHTTPServer(("localhost", PORT), ReportError).serve_forever()
