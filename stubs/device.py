#!/usr/bin/python3
"""Stand-in for the embedded devices, not a device: for each device in devices.json it serves
FTP on port 21 of the device's loopback address (user root, the device's password, uploads into
stubs/uploads/<ip>/) through pyftpdlib, and it answers discovery requests on UDP 127.0.0.1:2362
with one reply per device. Run it with Debian's /usr/bin/python3 (python3-pyftpdlib)."""
import json, os, socket, struct, threading
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
DEVICES = json.load(open(os.path.join(HERE, "devices.json")))
GUID = struct.pack(">BBIHH8B", 21, 16, 0xBF6DB409, 0xC83D, 0x44A3, 0xA3, 0x6D, 0x21, 0x79, 0x7D, 0x2F, 0x73, 0xF9)


def reply(device):
    """The reply at the offsets that the configurator reads: version 10 with a serial number, else 1."""
    name, new = device["name"].encode(), "serial" in device
    mac, ip, name_len = (63, 71, 88) if new else (51, 59, 76)
    data = bytearray(name_len + len(name) + 4)
    data[0:12] = b"DVKT" + struct.pack(">HHBBH", 2, len(data) - 8, 0x14, 2, 10 if new else 1)
    if new:
        data[47] = len(device["serial"])
        data[48:48 + data[47]] = device["serial"].encode()
    data[mac:mac + 6] = bytes.fromhex(device["mac"])
    data[ip:ip + 4] = socket.inet_aton(device["ip"])
    data[name_len] = len(name)
    data[name_len + 1:name_len + 1 + len(name)] = name
    data[-1] = 1 if device["dhcp"] else 0
    return bytes(data)


def discovery():
    udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    udp.bind(("127.0.0.1", 2362))
    while True:
        request, sender = udp.recvfrom(4096)
        if len(request) == 36 and request[:8] == b"DVKT\0\1\0\x1c" and request[18:] == GUID:
            for device in DEVICES:
                udp.sendto(reply(device), sender)


class Handler(FTPHandler):
    def on_file_received(self, file):
        print("received", file, os.path.getsize(file), "bytes", flush=True)


for device in DEVICES:
    folder = os.path.join(HERE, "uploads", device["ip"])
    os.makedirs(folder, exist_ok=True)
    authorizer = DummyAuthorizer()
    authorizer.add_user("root", device["password"], folder, perm="elradfmw")
    server = FTPServer((device["ip"], 21), type("Handler", (Handler,), {"authorizer": authorizer}))
threading.Thread(target=discovery, daemon=True).start()
print("devices ready", flush=True)
server.serve_forever()
