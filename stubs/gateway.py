#!/usr/bin/env python3
"""Plain stand-in for the device gateway (the server that talks to the GPS devices).

  gateway.py                         answers, in a loop, each pending command of src/App_Data/EquipmentCmd.json
                                     once its SendTime has come: IsOK true, Msg naming the command and its param
  gateway.py report MACID LAT LNG    records a device's position report on its GpsUser
  gateway.py alarm MACID TYPE        records a device's alarm as an unread UserAlarm
"""
import datetime
import fcntl
import json
import os
import sys
import time
import uuid

APP_DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "App_Data")


def now():
    return datetime.datetime.now(datetime.timezone.utc).strftime("%Y-%m-%dT%H:%M:%S.%fZ")


def read(table):
    path = os.path.join(APP_DATA, table + ".json")
    if not os.path.exists(path):
        return []
    with open(path, encoding="utf-8-sig") as f:
        return json.load(f)


def locked(work, *args):
    """Runs work under the file lock that the site also takes (App_Data/.lock), so neither overwrites the other."""
    with open(os.path.join(APP_DATA, ".lock"), "a") as lock:
        fcntl.lockf(lock, fcntl.LOCK_EX)
        return work(*args)


def write(table, rows):
    path = os.path.join(APP_DATA, table + ".json")
    with open(path + ".tmp", "w", encoding="utf-8") as f:
        json.dump(rows, f, ensure_ascii=False)
    os.replace(path + ".tmp", path)


def answer_due():
    commands = read("EquipmentCmd")
    due = [c for c in commands if not c["IsOK"] and c["SendTime"][:19] <= now()[:19]]
    for command in due:
        command["IsOK"] = True
        command["Msg"] = "%s(%s) OK" % (command["CmdType"], command.get("Param") or "")
    if due:
        write("EquipmentCmd", commands)


def answer_commands():
    while True:
        try:
            locked(answer_due)
        except ValueError:
            pass  # a file written by hand just now: try again
        time.sleep(0.5)


def report(macid, lat, lng):
    users = read("GpsUser")
    for user in users:
        if user["macid"] == macid:
            user.update(lat=float(lat), lng=float(lng), gpsTime=now())
    write("GpsUser", users)


def alarm(macid, kind):
    alarms = read("UserAlarm")
    alarms.append({"Id": str(uuid.uuid4()), "macid": macid, "alarmType": kind, "alarmTime": now(), "isRead": False})
    write("UserAlarm", alarms)


if __name__ == "__main__":
    if len(sys.argv) > 1:
        locked({"report": report, "alarm": alarm}[sys.argv[1]], *sys.argv[2:])
    else:
        answer_commands()
