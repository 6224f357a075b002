#!/usr/bin/env python3
"""Stand-in for the mail server (SMTP) that the site sends through.

Listens on 127.0.0.1:2525, offers AUTH (PLAIN, LOGIN) and accepts any credentials, takes every mail
and writes it, decoded, as one file in stubs/mail/: envelope sender and recipients, Subject, then the body.
"""
import email
import email.policy
import itertools
import os
import socketserver
import time

MAIL_DIR = os.path.join(os.path.dirname(os.path.abspath(__file__)), "mail")
numbers = itertools.count()


def save(sender, recipients, data):
    message = email.message_from_bytes(data, policy=email.policy.default)
    body = message.get_body(("plain", "html"))
    os.makedirs(MAIL_DIR, exist_ok=True)
    path = os.path.join(MAIL_DIR, "%d-%d.txt" % (time.time() * 1000, next(numbers)))
    with open(path, "w", encoding="utf-8") as f:
        f.write("From: %s\nTo: %s\nSubject: %s\n\n%s" % (
            sender, ",".join(recipients), message["Subject"] or "", body.get_content() if body else ""))


class Session(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.reply("220 localhost SMTP stand-in")
        sender, recipients = "", []
        for raw in self.rfile:
            line = raw.decode("utf-8", "replace").strip()
            words = line.split()
            verb = words[0].upper() if words else ""
            if verb in ("EHLO", "HELO"):
                self.reply("250-localhost")
                self.reply("250 AUTH PLAIN LOGIN")
            elif verb == "AUTH":
                if words[1].upper() == "LOGIN":
                    if len(words) < 3:
                        self.reply("334 VXNlcm5hbWU6")
                        self.rfile.readline()
                    self.reply("334 UGFzc3dvcmQ6")
                    self.rfile.readline()
                elif len(words) < 3:
                    self.reply("334 ")
                    self.rfile.readline()
                self.reply("235 accepted")
            elif verb == "MAIL":
                sender, recipients = line[10:].strip(" <>"), []
                self.reply("250 OK")
            elif verb == "RCPT":
                recipients.append(line[8:].strip(" <>"))
                self.reply("250 OK")
            elif verb == "DATA":
                self.reply("354 end with <CRLF>.<CRLF>")
                data = []
                for part in self.rfile:
                    if part.rstrip(b"\r\n") == b".":
                        break
                    data.append(part[1:] if part.startswith(b"..") else part)
                save(sender, recipients, b"".join(data))
                self.reply("250 queued")
            elif verb == "QUIT":
                self.reply("221 bye")
                return
            else:
                self.reply("250 OK")


if __name__ == "__main__":
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer(("127.0.0.1", 2525), Session).serve_forever()
