#!/usr/bin/env python3
"""Stand-in for the network sensors (MK-2, MK-3, MK-4): not the real device firmware.

Plays two sensors on 127.0.0.1. A 4-byte PING on UDP port 23 gets one 83-byte reply per
sensor (byte 4 type, 5..8 address, 9..14 MAC, 15..18 firmware, 19..82 title). A 28-byte
reset packet on UDP port 1342 is applied to the sensor whose MAC ends in its first four
bytes (byte 11 DHCP mode, 16..19 IP, 20..23 gateway, 24..27 subnet mask); later PINGs
answer with the new address. Start it as root: python3 stubs/sensors.py
"""
import selectors
import socket

MODES = {0x01: "DHCP on", 0x00: "DHCP off", 0x64: "from EEPROM"}

sensors = [
    {"type": b"3", "address": bytes([10, 0, 0, 31]), "mac": bytes.fromhex("001a2b3c4d31"),
     "firmware": b"1.03", "title": b"Sensor MK-3"},
    {"type": b"4", "address": bytes([10, 0, 0, 41]), "mac": bytes.fromhex("001a2b3c4d41"),
     "firmware": b"2.10", "title": b"Sensor MK-4"},
]


def reply(sensor):
    return (bytes([0xFE, 83, 0x02, 0x00]) + sensor["type"] + sensor["address"] + sensor["mac"]
            + sensor["firmware"] + sensor["title"].ljust(64))


def reset(packet):
    for sensor in sensors:
        if sensor["mac"][2:] == packet[0:4]:
            sensor["address"] = packet[16:20]
            print("reset %s: %s, IP %s, gateway %s, subnet mask %s" % (
                sensor["mac"].hex(":"), MODES.get(packet[11], "mode %d" % packet[11]),
                *(socket.inet_ntoa(packet[i:i + 4]) for i in (16, 20, 24))), flush=True)


def main():
    selector = selectors.DefaultSelector()
    for port in (23, 1342):
        sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        sock.bind(("127.0.0.1", port))
        selector.register(sock, selectors.EVENT_READ, port)
    print("sensors listening on 127.0.0.1 ports 23 and 1342", flush=True)
    while True:
        for key, _ in selector.select():
            packet, sender = key.fileobj.recvfrom(1024)
            if key.data == 23 and packet == bytes([0xFF, 0x04, 0x02, 0xFB]):
                for sensor in sensors:
                    key.fileobj.sendto(reply(sensor), sender)
            elif key.data == 1342 and len(packet) == 28:
                reset(packet)


if __name__ == "__main__":
    main()
