#!/usr/bin/env python3
# Stand-in for the PLC cloud platform (it can't be had here): the login and the device list that
# RemoteTool calls, on 127.0.0.1:8080. Users and devices come from the tables below.
import json
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

USERS = {"demo": "demo123"}
DEVICES = [
    {"devicenum": "1001", "devicename": "PLC-1", "imeiormac": "860000000000001", "onlineflag": 1, "rssi": 28, "transtate": 0},
    {"devicenum": "1002", "devicename": "PLC-2", "imeiormac": "860000000000002", "onlineflag": 1, "rssi": 19, "transtate": 0},
    {"devicenum": "1003", "devicename": "PLC-3", "imeiormac": "A4C138000003", "onlineflag": 0, "rssi": 11, "transtate": 0},
]
TOKENS = set()


class Handler(BaseHTTPRequestHandler):
    def answer(self, body):
        data = json.dumps(body, ensure_ascii=False).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if urlparse(self.path).path != "/api/baselogin/login":
            return self.send_error(404)
        try:
            login = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        except ValueError:
            login = {}
        user = login.get("username")
        if user not in USERS or USERS[user] != login.get("password"):
            return self.answer({"error": "1", "errorInfo": "用户名或密码错误"})
        token = uuid.uuid4().hex
        TOKENS.add(token)
        self.answer({"error": "0", "token": token})

    def do_GET(self):
        url = urlparse(self.path)
        if url.path != "/api/basedevice/plclist":
            return self.send_error(404)
        if self.headers.get("Authorization") not in TOKENS:
            return self.answer({"error": "2", "errorInfo": "登录已失效，请重新登录"})
        num = parse_qs(url.query).get("devicenum", [""])[0]
        self.answer({"error": "0", "result": [d for d in DEVICES if not num or d["devicenum"] == num]})


ThreadingHTTPServer(("127.0.0.1", 8080), Handler).serve_forever()
