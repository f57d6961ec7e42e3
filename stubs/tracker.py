#!/usr/bin/env python3
"""Stand-in for the bug tracker that DAModder's error reports are posted to; not the real service.

Usage: python3 stubs/tracker.py PORT FILE
Listens on 127.0.0.1:PORT and takes POST /projects/<id>/tickets.xml with a body of the form
<ticket><body>...</body><title>...</title></ticket>. Each ticket that parses is numbered,
appended to FILE and printed, and answered 201 with the ticket and its number; a body that does
not parse is answered 422. Point DAModder at it with TRACKER_HOST=http://127.0.0.1:PORT."""
import re
import sys
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PATH = re.compile(r"^/projects/(\d+)/tickets\.xml(\?.*)?$")


class Tracker(BaseHTTPRequestHandler):
    lock = threading.Lock()
    count = 0

    def do_POST(self):
        project = PATH.match(self.path)
        if not project:
            return self.answer(404, "<error>Not found</error>")
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            ticket = ET.fromstring(body)
        except ET.ParseError as error:
            return self.answer(422, "<error>%s</error>" % error)
        with Tracker.lock:
            Tracker.count += 1
            number = ET.SubElement(ticket, "number")
            number.text = str(Tracker.count)
            ET.SubElement(ticket, "project").text = project.group(1)
            text = ET.tostring(ticket, encoding="unicode")
            with open(sys.argv[2], "a", encoding="utf-8") as tickets:
                tickets.write(text + "\n")
            print(text, flush=True)
        self.answer(201, text)

    def answer(self, status, text):
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/xml")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Tracker).serve_forever()
