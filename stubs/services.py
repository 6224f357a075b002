#!/usr/bin/env python3
"""Stand-in for the outside HTTP services the site calls, on 127.0.0.1:8081.

  POST /pay/orderquery      WeChat Pay's order query (XML in and out). A billing stand-in: every order is
                            NOTPAY until a test's own  POST /paid?out_trade_no=...  marks it SUCCESS.
  POST /api/CardPackage/    the card package service: keeps each {exeId, skey} it is sent and answers
                            {"skey", "exeId", "count"} with the number of packages that card now has;
                            GET /api/CardPackage/?skey=...  lists the packages kept for that card.
  GET /violation?plate=...  the traffic-violation service: the records kept for that plate, a JSON list;
                            POST /violation with a JSON record {"plate", ...} adds one.
"""
import json
import threading
import xml.etree.ElementTree as ElementTree
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

lock = threading.Lock()
paid = set()
packages = []
violations = []


class Services(BaseHTTPRequestHandler):
    def answer(self, body, content_type="application/json", status=200):
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def route(self):
        url = urlparse(self.path)
        return url.path, {k: v[0] for k, v in parse_qs(url.query).items()}

    def do_GET(self):
        path, query = self.route()
        if path == "/api/CardPackage/":
            with lock:
                self.answer(json.dumps([p for p in packages if p.get("skey") == query.get("skey")]))
        elif path == "/violation":
            with lock:
                self.answer(json.dumps([v for v in violations if v.get("plate") == query.get("plate")]))
        else:
            self.answer("{}", status=404)

    def do_POST(self):
        path, query = self.route()
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        with lock:
            if path == "/pay/orderquery":
                order = {e.tag: e.text for e in ElementTree.fromstring(body)}
                state = "SUCCESS" if order.get("out_trade_no") in paid else "NOTPAY"
                self.answer("<xml><return_code>SUCCESS</return_code><result_code>SUCCESS</result_code>"
                            "<appid>%s</appid><out_trade_no>%s</out_trade_no><trade_state>%s</trade_state></xml>"
                            % (order.get("appid"), order.get("out_trade_no"), state), "text/xml")
            elif path == "/paid":
                paid.add(query.get("out_trade_no"))
                self.answer("{}")
            elif path == "/api/CardPackage/":
                package = json.loads(body)
                packages.append(package)
                count = sum(1 for p in packages if p.get("skey") == package.get("skey"))
                self.answer(json.dumps({"skey": package.get("skey"), "exeId": package.get("exeId"), "count": count}))
            elif path == "/violation":
                violations.append(json.loads(body))
                self.answer("{}")
            else:
                self.answer("{}", status=404)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", 8081), Services).serve_forever()
